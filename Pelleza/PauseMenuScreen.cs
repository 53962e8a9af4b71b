/*
 * Pause or end-of-race popup whose entries depend on the constructor flags. Every entry except
 * Quit raises its matching event with this screen as sender and then exits. Quit raises QuitEvent
 * and opens a confirmation box, leaving this menu open beneath it. Accepting the box stops sound
 * and loads the background and main menu screens. Draw darkens the screens below, draws a
 * background panel, then the menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Pelleza
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        #region Events and Delegates
        /// <summary>
        /// Same signature as EventHandler; each handler receives this screen as sender and
        /// EventArgs.Empty.
        /// </summary>
        public delegate void OnMenuEntryDelegate(object sender, EventArgs e);
        public event OnMenuEntryDelegate RestartEvent;
        public event OnMenuEntryDelegate ResumeEvent;
        public event OnMenuEntryDelegate GiveUpEvent;
        public event OnMenuEntryDelegate QuitEvent;
        public event OnMenuEntryDelegate ReplayEvent;
        public event OnMenuEntryDelegate NextTrackEvent;
        #endregion

        #region Private Variables
        /// <summary>
        /// Loaded from the shared Game.Content, so this screen does not unload it.
        /// </summary>
        Texture2D _backgroundTexture;
        #endregion

        #region Constructor
        ///<summary>
        ///Interface to the available game options.
        /// </summary>
        /// <param name="text">Label that shows if this is a pauses request or a forced game over</param>
        /// <param name="allowGiveUp">Flag that indicates if the give up entry should be added to the list</param>
        /// <param name="allowNextTrack">Flag that indicates if the next track entry should be added to the list</param>
        public PauseMenuScreen(string text, bool allowGiveUp, bool allowNextTrack, bool allowResume, bool allowReplay)
            : base(text)
        {
            // A centred popup with cancel disabled.
            IsPopup = true;
            DisableCancel = true;
            Centered = true;

            // Create our menu entries.
            if (allowResume)
            {
                // Entries are added in a fixed list order: Resume, Next Track, Restart, Give Up,
                // Replay, Quit; Restart and Quit are added whatever the flags.
                MenuEntry resumeGameMenuEntry = new MenuEntry("Resume");
                resumeGameMenuEntry.Selected += OnResume;
                MenuEntries.Add(resumeGameMenuEntry);
            }

            if (allowNextTrack)
            {
                MenuEntry nextTrackMenuEntry = new MenuEntry("Next Track");
                nextTrackMenuEntry.Selected += OnNextTrack;
                MenuEntries.Add(nextTrackMenuEntry);
            }

            MenuEntry restartGameMenuEntry = new MenuEntry("Restart");
            restartGameMenuEntry.Selected += OnRestart;
            MenuEntries.Add(restartGameMenuEntry);

            if (allowGiveUp)
            {
                MenuEntry giveUpGameMenuEntry = new MenuEntry("Give Up");
                giveUpGameMenuEntry.Selected += OnGiveUp;
                MenuEntries.Add(giveUpGameMenuEntry);
            }

            if (allowReplay)
            {
                MenuEntry replayGameMenuEntry = new MenuEntry("Replay");
                replayGameMenuEntry.Selected += OnReplay;
                MenuEntries.Add(replayGameMenuEntry);
            }

            MenuEntry quitGameMenuEntry = new MenuEntry("Quit");
            quitGameMenuEntry.Selected += OnQuit;
            // Two handlers on one entry run in subscription order: QuitEvent is raised first, then
            // the confirmation box is added.
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
            MenuEntries.Add(quitGameMenuEntry);
        }
        #endregion

        #region Public functions
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            _backgroundTexture = content.Load<Texture2D>("result_background");

            base.LoadContent();
        }
        #endregion

        #region Private functions

        void OnNextTrack(object sender, EventArgs e)
        {
            // The event field is null when nothing subscribed, hence the check; the screen exits
            // either way.
            if (NextTrackEvent != null)
                NextTrackEvent(this, EventArgs.Empty);
            ExitScreen();
        }

        void OnReplay(object sender, EventArgs e)
        {
            if (ReplayEvent != null)
                ReplayEvent(this, EventArgs.Empty);
            ExitScreen();
        }

        void OnQuit(object sender, EventArgs e)
        {
            // Unlike the other handlers, this one does not call ExitScreen.
            if (QuitEvent != null)
                QuitEvent(this, EventArgs.Empty);
        }

        void OnResume(object sender, EventArgs e)
        {
            if (ResumeEvent != null)
                ResumeEvent(this, EventArgs.Empty);
            ExitScreen();
        }

        void OnRestart(object sender, EventArgs e)
        {
            if (RestartEvent != null)
                RestartEvent(this, EventArgs.Empty);
            ExitScreen();
        }

        void OnGiveUp(object sender, EventArgs e)
        {
            if (GiveUpEvent != null)
                GiveUpEvent(this, EventArgs.Empty);
            ExitScreen();
        }

        void QuitGameMenuEntrySelected(object sender, EventArgs e)
        {
            const string message = "Are you sure you want to quit?";

            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(message);

            // Only Accepted is handled, so declining the box leaves the pause menu as it was.
            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox);
        }


        void ConfirmQuitMessageBoxAccepted(object sender, EventArgs e)
        {
            // Sound is stopped before LoadingScreen.Load swaps in the background and main menu
            // screens.
            SoundManager.Instance.StopAll();
            LoadingScreen.Load(ScreenManager, false, new BackgroundScreen(), new MainMenuScreen());
        }


        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            this.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // Drawn after the fade and before base.Draw, so the panel sits over the darkened game
            // and under the menu text.
            DrawBackground(_backgroundTexture);

            // Draw the menu
            base.Draw(gameTime);            
        }
        #endregion
    }
}
