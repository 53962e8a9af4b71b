/*
 * Plays whole hotseat sessions through GameDriver, going through the hotseat menus, the turn
 * popups, the pause menu's Give Up and the results screens. One test checks how a restarted run is
 * charged to the time budget. The other checks points across two tracks and the return to the main
 * menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Pelleza.Tests
{
    public class HotseatTests
    {
        /// <summary>
        /// Waits up to 900 frames for the popup naming the player, dismisses it with Enter, waits
        /// until the race is Running, then checks that the session's current player is the one
        /// named.
        /// </summary>
        static void TakeTurn(GameDriver game, string name)
        {
            game.TickUntil(() => game.Top is PopupScreen && game.Shows("It's " + name + " turn to play!"), 900, name + "'s turn");
            game.Press(Keys.Enter);
            game.TickUntilRaceState(BaseGameScreen.GameState.Running, 600);
            Assert.Equal(name, game.Player.Profile.Name);
        }

        /// <summary>
        /// Escape opens the pause menu, and Give Up is chosen there with the arrow keys and Enter.
        /// </summary>
        static void GiveUp(GameDriver game)
        {
            game.Press(Keys.Escape);
            game.TickUntilTop<PauseMenuScreen>();
            game.Choose("Give Up");
        }

        [Fact]
        public void ARestartChargesTheAbortedRunToTheBudgetOnce()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.Choose("Hotseat");
                game.TickUntilTop<HotseatMenuScreen>();
                game.Choose("Next");
                game.TickUntilTop<HotseatTrackSelectMenuScreen>();
                // Choosing the entry that reads 1 steps the count to 2, so this session has two
                // tracks. The added slot is filled as MenuRulesTests describes.
                game.Choose("Number of Tracks: 1");
                game.Choose("Next");

                // Both give up the first track; the second track's screen is a new one.
                TakeTurn(game, "Player 1");
                GiveUp(game);
                TakeTurn(game, "Player 2");
                GiveUp(game);
                game.TickUntilTop<MultiplayerResultsScreen>();
                // The first Enter leaves the track's results and the second leaves the totals
                // page, as the other test shows step by step.
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);

                TakeTurn(game, "Player 1");
                // After 60 frames of racing, the time of the run is read before Enter restarts it.
                game.Tick(60);
                TimeSpan run = game.Player.TotalTime;
                game.Press(Keys.Enter);

                // A single charge puts TimeUsed at the run time plus the few frames Press ticks. A
                // second charge would put it near twice run, outside the 0.1 s margin.
                Assert.InRange(game.Player.TimeUsed, run, run + TimeSpan.FromSeconds(0.1));
            }
        }

        [Fact]
        public void TwoPlayersOverTwoTracksScorePointsAndEndInTheMainMenu()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.Choose("Hotseat");
                game.TickUntilTop<HotseatMenuScreen>();
                // Two players is the default, taken from the shipped profiles.
                Assert.True(game.Shows("Players: 2"));
                Assert.True(game.Shows("2. Player 2"));
                game.Choose("Next");
                game.TickUntilTop<HotseatTrackSelectMenuScreen>();
                game.Choose("Number of Tracks: 1");
                // Choosing slot 2 opens the track list. Choosing Jumps there returns to this menu
                // with the slot replaced.
                game.Choose("2. Simple");
                game.TickUntilTop<ListMenuScreen>();
                game.Choose("Jumps");
                game.TickUntilTop<HotseatTrackSelectMenuScreen>();
                Assert.Equal(new List<string> { "Simple", "Jumps" }, GameSession.Instance.TrackNames);
                game.Choose("Next");

                // Simple: Player 1 finishes, Player 2 waits until the time budget runs out.
                TakeTurn(game, "Player 1");
                Player first = game.Player;
                // Holding Up accelerates until Player 1 crosses the finish and BestTime leaves
                // MaxValue.
                game.Hold(Keys.Up);
                game.TickUntil(() => first.BestTime != TimeSpan.MaxValue, 900, "Player 1's finish");
                game.Release(Keys.Up);

                TakeTurn(game, "Player 2");
                Player second = game.Player;
                // Player 2 races against the same ghost object that Player 1's run produced.
                Assert.Same(first.GhostRecording, second.GhostRecording);
                // No key is held, so Player 2 never finishes, and the popup appears once the time
                // budget reaches zero.
                game.TickUntil(() => game.Top is PopupScreen && game.Shows("Player 2 has been eliminated!"), 1800, "the elimination");
                Assert.Equal(TimeSpan.Zero, second.TimeLeft);
                game.Press(Keys.Enter);

                game.TickUntilTop<MultiplayerResultsScreen>();
                Assert.True(game.Shows("Best time"));
                // The finisher scores 6 and the eliminated player 0.
                Assert.Equal(6, first.Points);
                Assert.Equal(0, second.Points);
                game.Press(Keys.Enter);
                game.Tick();
                Assert.True(game.Shows("Total Points"));
                game.Press(Keys.Enter);

                // Jumps: Player 1 gives up, Player 2 finishes.
                TakeTurn(game, "Player 1");
                Assert.Equal("Jumps", GameSession.Instance.CurrentTrackName);
                GiveUp(game);

                TakeTurn(game, "Player 2");
                game.Hold(Keys.Up);
                game.TickUntilTop<MultiplayerResultsScreen>(1200);
                game.Release(Keys.Up);
                // Player 1 gave up on Jumps and gains nothing, so both players end the session on
                // 6 points.
                Assert.Equal(6, first.Points);
                Assert.Equal(6, second.Points);
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);

                // After the last track, the totals once more, then the main menu.
                game.TickUntilTop<MultiplayerResultsScreen>();
                Assert.True(game.Shows("Total Points"));
                game.Press(Keys.Enter);
                game.TickUntilTop<MainMenuScreen>();
                // The BackgroundScreen is still at the bottom of the screen stack.
                Assert.IsType<BackgroundScreen>(game.Screens[0]);
            }
        }
    }
}
