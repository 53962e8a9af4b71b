/*
 * Drives menu flows from the main menu through GameDriver: the two Help pages, Credits, choosing a
 * profile, and the sound options. Each test's driver restores the shipped data files, so a saved
 * profile or sound settings file never carries into another test.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Pelleza.Tests
{
    public class MenuTests
    {
        [Fact]
        public void HelpShowsTheControlsThenTheRaceHelpThenGoesBack()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.Choose("Help");
                game.TickUntilTop<HelpScreen>();
                Assert.True(game.Shows("How to play"));
                Assert.True(game.Shows("Next"));

                game.Choose("Next");
                // One more frame is needed so that Drawn holds the text of the new page.
                game.Tick();
                Assert.False(game.Shows("Next"));
                Assert.True(game.Shows("Back to Menu"));

                game.Choose("Back to Menu");
                game.TickUntilTop<MainMenuScreen>();
            }
        }

        [Fact]
        public void CreditsGoBackToTheMainMenu()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.Choose("Credits");
                game.TickUntilTop<CreditsScreen>();
                Assert.True(game.Shows("Credits"));

                game.Press(Keys.Escape);
                game.TickUntilTop<MainMenuScreen>();
            }
        }

        [Fact]
        public void ProfileChosenBecomesCurrentAndIsSaved()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.Choose("Profile");
                game.TickUntilTop<ListMenuScreen>();
                Assert.True(game.Shows("Player 4"));

                game.Choose("Player 3");
                game.TickUntilTop<MainMenuScreen>();

                Assert.Equal("Player 3", PlayerProfileDB.Instance.GetCurrentProfile().Name);
                // Reloading from disk shows that the choice was saved, and Single checks that
                // exactly one profile is marked current.
                PlayerProfileDB.Instance.Load();
                Assert.Equal("Player 3", PlayerProfileDB.Instance.GetCurrentProfile().Name);
                Assert.Single(PlayerProfileDB.Instance.Profiles, profile => profile.IsCurrent);
            }
        }

        [Fact]
        public void SoundOptionsAreSavedAndCancelRestoresTheSavedLevels()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                // The starting levels are read after start-up, and no saved settings file exists
                // because ResetData deleted it.
                int music = SoundManager.Instance.MusicVolumeLevel;
                int sound = SoundManager.Instance.SoundVolumeLevel;

                // Enter starts adjusting, the pad's left (the Left arrow) lowers, A (Enter) keeps it.
                game.Choose("Options");
                game.TickUntilTop<SoundOptionsMenuScreen>();
                game.Choose("Sound Volume");
                game.Press(Keys.Left);
                game.Press(Keys.Enter);
                // One press of Left lowers the level by 10.
                Assert.Equal(sound - 10, SoundManager.Instance.SoundVolumeLevel);
                game.Choose("Save");
                game.TickUntilTop<MainMenuScreen>();
                Assert.True(File.Exists(Path.Combine(GameDriver.ContentFolder, "sound_settings.xml")));

                // B (Escape) while adjusting restores the level; Cancel reloads what was saved.
                game.Choose("Options");
                game.TickUntilTop<SoundOptionsMenuScreen>();
                game.Choose("Music Volume");
                game.Press(Keys.Right);
                // Right changes the level at once, before it is confirmed.
                Assert.Equal(music + 10, SoundManager.Instance.MusicVolumeLevel);
                game.Press(Keys.Escape);
                // Escape while adjusting puts back the level that was set before adjusting began.
                Assert.Equal(music, SoundManager.Instance.MusicVolumeLevel);
                game.Choose("Music Volume");
                game.Press(Keys.Left);
                game.Press(Keys.Enter);
                Assert.Equal(music - 10, SoundManager.Instance.MusicVolumeLevel);
                game.Choose("Cancel");
                game.TickUntilTop<MainMenuScreen>();

                // Cancel restores the saved levels: music returns to its start value, and sound
                // keeps the lowered level saved earlier.
                Assert.Equal(music, SoundManager.Instance.MusicVolumeLevel);
                Assert.Equal(sound - 10, SoundManager.Instance.SoundVolumeLevel);
            }
        }
    }
}
