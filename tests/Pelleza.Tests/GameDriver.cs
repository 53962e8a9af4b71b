using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelleza.Tests
{
    /// <summary>
    /// Runs Game1 as Program starts it after the setup dialog's OK, one frame per Tick, with the
    /// keys that the test holds down. Each driver starts from the shipped data files.
    /// </summary>
    sealed class GameDriver : IDisposable
    {
        public readonly Game1 Game;

        public GameDriver()
        {
            ResetData();
            Keyboard.HeldKeys.Clear();
            Game = new Game1();
        }

        public void Dispose()
        {
            Keyboard.HeldKeys.Clear();
            Game.Dispose();
        }

        public static string ContentFolder
        {
            get { return Path.Combine(StorageContainer.TitleLocation, "Content"); }
        }

        /// <summary>
        /// Puts the shipped profiles back and deletes the saved ghosts and sound settings.
        /// </summary>
        public static void ResetData()
        {
            string players = Path.Combine(ContentFolder, "players.xml");
            string shipped = players + ".shipped";
            if (!File.Exists(shipped))
                File.Copy(players, shipped);
            File.Copy(shipped, players, true);
            foreach (string file in Directory.GetFiles(Path.Combine(ContentFolder, "Recordings"), "*.rec"))
                File.Delete(file);
            File.Delete(Path.Combine(ContentFolder, "sound_settings.xml"));
        }

        public ScreenManager ScreenManager
        {
            get { return (ScreenManager)Game.Components[0]; }
        }

        public GameScreen[] Screens
        {
            get { return ScreenManager.GetScreens(); }
        }

        public GameScreen Top
        {
            get { return Screens.LastOrDefault(); }
        }

        /// <summary>
        /// The texts the last frame drew.
        /// </summary>
        public string[] Drawn
        {
            get { return SpriteBatch.DrawnText.ToArray(); }
        }

        public bool Shows(string text)
        {
            return Drawn.Any(line => line.Contains(text));
        }

        public void Tick(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                Game.Tick();
        }

        /// <summary>
        /// Ticks until the condition holds; fails after maxFrames.
        /// </summary>
        public void TickUntil(Func<bool> condition, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return;
                Game.Tick();
            }
            Assert.True(condition(), "Not reached in " + maxFrames + " frames: " + what);
        }

        public void TickUntilTop<T>(int maxFrames = 600) where T : GameScreen
        {
            TickUntil(() => Top is T && Top.ScreenState == ScreenState.Active, maxFrames, typeof(T).Name);
        }

        public void Hold(Keys key)
        {
            Keyboard.HeldKeys.Add(key);
        }

        public void Release(Keys key)
        {
            Keyboard.HeldKeys.Remove(key);
        }

        /// <summary>
        /// Down for one frame, up for the next.
        /// </summary>
        public void Press(Keys key)
        {
            Hold(key);
            Tick();
            Release(key);
            Tick();
        }

        /// <summary>
        /// Moves the topmost menu's selection to the entry that reads text, with the Up and Down
        /// keys, and chooses it with Enter.
        /// </summary>
        public void Choose(string text)
        {
            MenuScreen menu = (MenuScreen)Top;
            List<MenuEntry> entries = (List<MenuEntry>)typeof(MenuScreen)
                .GetProperty("MenuEntries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu, null);
            FieldInfo selected = typeof(MenuScreen).GetField("_selectedEntry", BindingFlags.NonPublic | BindingFlags.Instance);
            int index = entries.FindIndex(entry => entry.Text == text);
            Assert.True(index >= 0, "No entry " + text + " in " + menu.Title);
            while ((int)selected.GetValue(menu) != index)
                Press((int)selected.GetValue(menu) < index ? Keys.Down : Keys.Up);
            Press(Keys.Enter);
        }

        /// <summary>
        /// The state of the race screen at the bottom of the screens.
        /// </summary>
        public BaseGameScreen.GameState RaceState
        {
            get
            {
                BaseGameScreen race = Screens.OfType<BaseGameScreen>().First();
                return (BaseGameScreen.GameState)typeof(BaseGameScreen)
                    .GetProperty("CurrentGameState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(race, null);
            }
        }

        public void TickUntilRaceState(BaseGameScreen.GameState state, int maxFrames)
        {
            TickUntil(() => Screens.OfType<BaseGameScreen>().Any() && RaceState == state, maxFrames, state.ToString());
        }

        /// <summary>
        /// From the main menu: Single Player, the track, then the countdown until Go.
        /// </summary>
        public SoloGameScreen StartSoloRace(string track)
        {
            Choose("Single Player");
            TickUntilTop<ListMenuScreen>();
            Choose(track);
            TickUntilRaceState(BaseGameScreen.GameState.Running, 900);
            return (SoloGameScreen)Top;
        }

        public Player Player
        {
            get { return GameSession.Instance.CurrentPlayer; }
        }

        /// <summary>
        /// From start-up: the splash, then the main menu.
        /// </summary>
        public void StartToMainMenu()
        {
            TickUntilTop<MainMenuScreen>(400);
        }
    }
}
