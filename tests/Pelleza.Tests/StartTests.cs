/*
 * Checks how the game starts: Program.Main with its setup dialog answered OK or Cancel, and the
 * path from the splash screen to the main menu and its Exit. RunProgram runs the real entry point
 * while a WinForms timer on the same thread watches the open forms, pressing the dialog's button
 * or closing any other visible form.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Pelleza.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Runs Program.Main, answering the setup dialog with OK or Cancel; true when the game's
        /// window came up (it is closed at once).
        /// </summary>
        static bool RunProgram(bool ok)
        {
            GameDriver.ResetData();
            bool gameWindowShown = false;
            // A Windows Forms timer ticks on the thread that runs the message loop, here every 50
            // ms, so its handler can touch forms while the entry point is running.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                // Copied to an array because closing a form changes Application.OpenForms during
                // the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    UniSetup.Form1 setup = form as UniSetup.Form1;
                    if (setup != null)
                    {
                        ((Button)(ok ? setup.AcceptButton : setup.CancelButton)).PerformClick();
                    }
                    else if (form.Visible)
                    {
                        // Any visible form other than the setup dialog counts as the game window.
                        gameWindowShown = true;
                        form.Close();
                    }
                }
            };
            timer.Start();
            // Blocks until Main returns, which happens once the dialog is cancelled or the game
            // window is closed by the timer.
            typeof(Game1).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            timer.Stop();
            timer.Dispose();
            return gameWindowShown;
        }

        [Fact]
        public void SetupDialogOkStartsTheGameAndCancelDoesNot()
        {
            Assert.False(RunProgram(false));
            Assert.True(RunProgram(true));
        }

        [Fact]
        public void SplashGoesOnToTheMainMenuWhoseExitEndsTheGame()
        {
            using (GameDriver game = new GameDriver())
            {
                game.Tick();
                Assert.IsType<SplashScreen>(game.Top);

                game.StartToMainMenu();

                Assert.IsType<BackgroundScreen>(game.Screens[0]);
                // The splash screen is gone, leaving just the background and the main menu.
                Assert.Equal(2, game.Screens.Length);
                Assert.True(game.Shows("Single Player"));

                game.Choose("Exit");
                Assert.True(game.Game.ExitRequested);
            }
        }
    }
}
