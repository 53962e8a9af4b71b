/*
 * Plays whole solo races through a GameDriver, pressing, holding and releasing keys and ticking
 * frames until a screen, a race state or a piece of text appears, with a frame limit on each wait.
 * DriveToTheFinish is the step most tests share: it holds the throttle until the result menu
 * covers the race. The tests cover the stored record and ghost, the replay, three ways to restart,
 * the next-track offer, a wipeout, trick boosts, and pausing and quitting. Each test builds its
 * own driver in a using block, and a record saved by one race is read back later with
 * PlayerProfileDB.Load.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Pelleza.Tests
{
    public class SoloRaceTests
    {
        /// <summary>
        /// Frame limit for waits that cover a full run on a track.
        /// </summary>
        const int LapFrames = 900;

        /// <summary>
        /// Holds the throttle until the result menu comes up over the race.
        /// </summary>
        static PauseMenuScreen DriveToTheFinish(GameDriver game)
        {
            // A held key stays down through every following tick until it is released, so the
            // throttle is applied on each frame of the run.
            game.Hold(Keys.Up);
            // The result comes up as a PauseMenuScreen, the same type as the pause menu, so the
            // wait is on that type topping the stack.
            game.TickUntil(() => game.Top is PauseMenuScreen, LapFrames, "the result");
            // Released before returning, so that later menu choices are not made with the throttle
            // still down.
            game.Release(Keys.Up);
            return (PauseMenuScreen)game.Top;
        }

        [Fact]
        public void ThrottleToTheFinishStoresTheRecordAndTheGhost()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.Choose("Single Player");
                game.TickUntilTop<ListMenuScreen>();
                game.Choose("Simple");
                // Loading the chosen track comes before the countdown, hence the larger limit;
                // after that "3" and then "GO!" show before the race runs.
                game.TickUntilRaceState(BaseGameScreen.GameState.CountdownStarted, 600);
                game.TickUntil(() => game.Shows("3"), 60, "the countdown");
                game.TickUntil(() => game.Shows("GO!"), 240, "Go");
                Assert.Equal(BaseGameScreen.GameState.Running, game.RaceState);

                PauseMenuScreen result = DriveToTheFinish(game);

                // TotalTime at the result is the run's time, used both in the title and in the
                // stored record.
                TimeSpan time = game.Player.TotalTime;
                Assert.True(result.IsInfoScreen);
                // The title has three lines; the silver medal means this throttle-only run on
                // Simple takes at least 5.4 s and less than 6 s, from the medal times checked in
                // the race-rules tests.
                Assert.Equal("New record!\nYour time: " + StringHelper.FormatTime(time) + ".\nYou win silver medal!", result.Title);
                // The record is already in the in-memory profile while the result is shown.
                Assert.Equal(time, game.Player.Profile.GetTrackRecord("Simple").GetTime());

                // Quit first asks for confirmation, which Enter accepts.
                game.Choose("Quit");
                game.TickUntilTop<MessageBoxScreen>();
                game.Press(Keys.Enter);
                game.TickUntilTop<MainMenuScreen>();

                // Reloading the profile database shows the record was saved to disk and not just
                // held in memory; the ghost run is saved as Recordings/Simple_0.rec.
                PlayerProfileDB.Instance.Load();
                Assert.Equal(time, PlayerProfileDB.Instance.GetCurrentProfile().GetTrackRecord("Simple").GetTime());
                Assert.True(File.Exists(Path.Combine(GameDriver.ContentFolder, "Recordings", "Simple_0.rec")));

                // The next run on the track races the saved ghost, aiming at gold now.
                game.StartSoloRace("Simple");
                // With a record on the track, the next run carries a ghost recording and a ghost
                // vehicle, aims at the gold time (medal index 0) and shows the best time.
                Assert.NotNull(game.Player.GhostRecording);
                Assert.NotNull(game.Player.GhostVehicle);
                Assert.True(game.Player.GhostVehicle.IsGhost);
                Assert.Equal(TrackDB.Instance.GetTrackInfo("Simple").GetMedalTime(0), game.Player.TargetTime);
                Assert.True(game.Shows("Best: " + StringHelper.FormatTime(time)));
            }
        }

        [Fact]
        public void ReplayDrivesTheRecordedRunWithoutInput()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.StartSoloRace("Simple");
                DriveToTheFinish(game);

                game.Choose("Replay");
                game.TickUntilRaceState(BaseGameScreen.GameState.Running, 600);
                Assert.True(game.Shows("REPLAY"));
                // A replay starts with CurrentLap at -1, and reaching 1 below marks the end of the
                // recorded run.
                Assert.Equal(-1, game.Player.CurrentLap);

                game.TickUntil(() => game.Player.CurrentLap == 1, LapFrames, "the replay's finish");
                // No key is held while the replay drives, so the car is moved by the recording and
                // not by simulated input.
                Assert.Empty(Keyboard.HeldKeys);
                // The replay plays again and again, and sets no new record.
                game.TickUntilRaceState(BaseGameScreen.GameState.Running, 600);
                Assert.True(game.Shows("REPLAY"));
                // Still a single record, so the replay's finish stored nothing.
                Assert.Single(game.Player.Profile.TrackRecords);
            }
        }

        [Fact]
        public void RestartFromThePauseMenuTheRestartKeyOrTheResultStartsTheRunAgain()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.StartSoloRace("Simple");
                // Read once, so that each restart can be checked as putting the car back within 5
                // units of this point.
                Vector2 start = Track.Instance.PlayerStartPoint;

                game.Hold(Keys.Up);
                game.Tick(90);
                game.Release(Keys.Up);
                // 90 frames of throttle take the car more than 100 units to the right, so the
                // later checks against the start can tell a restart apart from a car that never
                // moved.
                Assert.True(game.Player.Vehicle.Position.X > start.X + 100);

                game.Press(Keys.Escape);
                game.TickUntilTop<PauseMenuScreen>();
                // A plain pause does not offer the next track; only a medal result does.
                Assert.False(game.Shows("Next Track"));
                game.Choose("Restart");
                game.TickUntilRaceState(BaseGameScreen.GameState.CountdownStarted, 300);
                // After a restart the clock is negative, because the countdown runs before the
                // start.
                Assert.True(game.Player.TotalTime < TimeSpan.Zero);
                Assert.True(Math.Abs(game.Player.Vehicle.Position.X - start.X) < 5);

                game.TickUntilRaceState(BaseGameScreen.GameState.Running, 300);
                game.Hold(Keys.Up);
                game.Tick(90);
                game.Release(Keys.Up);
                // Enter pressed during the race restarts the run without opening a menu.
                game.Press(Keys.Enter);
                game.TickUntilRaceState(BaseGameScreen.GameState.CountdownStarted, 300);
                Assert.True(Math.Abs(game.Player.Vehicle.Position.X - start.X) < 5);

                // From the result menu the race clock goes on from where the finish paused it:
                // the second to the result, one to the countdown and its three.
                game.TickUntilRaceState(BaseGameScreen.GameState.Running, 300);
                DriveToTheFinish(game);
                // The absolute moment of the finish: the run's start plus its time.
                TimeSpan finish = game.Player.StartTime + game.Player.TotalTime;
                // Ticked on the result screen before choosing Restart; this wait and the countdown
                // together must put the new start 5 to 6 seconds after the finish.
                game.Tick(300);
                game.Choose("Restart");
                game.TickUntilRaceState(BaseGameScreen.GameState.Running, 600);
                Assert.InRange(game.Player.StartTime - finish, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(6));
            }
        }

        [Fact]
        public void AMedalOffersTheNextTrack()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.StartSoloRace("Simple");
                DriveToTheFinish(game);
                // The silver medal from the throttle-only run on Simple is enough for the offer.
                Assert.True(game.Shows("Next Track"));

                game.Choose("Next Track");
                game.TickUntilRaceState(BaseGameScreen.GameState.Running, 900);

                // Jumps follows Simple in TrackDB's track list; reloading the profiles shows the
                // Simple record was saved on the way.
                Assert.Equal("Jumps", GameSession.Instance.CurrentTrackName);
                PlayerProfileDB.Instance.Load();
                Assert.NotNull(PlayerProfileDB.Instance.GetCurrentProfile().GetTrackRecord("Simple"));
            }
        }

        [Fact]
        public void AWipeoutStartsTheRunAgainFromTheStart()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.StartSoloRace("Jumps");

                // Turned round, the car drives off the far edge of the jump into the pit.
                game.Press(Keys.Down);
                // Held until the car is no longer alive, which the Jumps pit brings about.
                game.Hold(Keys.Up);
                game.TickUntil(() => !game.Player.Vehicle.IsAlive, LapFrames, "the wipeout");
                game.Release(Keys.Up);
                // One more frame after the release before checking that the wipeout message is
                // shown.
                game.Tick();
                Assert.True(game.Shows("WIPEOUT!"));

                // The wipeout goes back to the countdown with a live car near the start, facing
                // right again (DirX 1) though it was turned round, and with the clock negative.
                game.TickUntilRaceState(BaseGameScreen.GameState.CountdownStarted, 300);
                Assert.True(game.Player.Vehicle.IsAlive);
                Assert.Equal(1, game.Player.Vehicle.DirX);
                Assert.True(Vector2.Distance(Track.Instance.PlayerStartPoint, game.Player.Vehicle.Position) < 5);
                Assert.True(game.Player.TotalTime < TimeSpan.Zero);
            }
        }

        [Fact]
        public void TricksChainedInTheAirRaiseTheMultiplierAndEarnBoost()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.StartSoloRace("Jumps");
                Vehicle vehicle = game.Player.Vehicle;
                // Boost is read before the jump so that each gain is measured from it.
                float boost = vehicle.Boost;

                game.Hold(Keys.Up);
                // Waits until the car is past x = 300 with both wheels off the ground, so it is in
                // the air over the jump.
                game.TickUntil(() => vehicle.Position.X > 300 && !vehicle.FrontWheelOnGround && !vehicle.RearWheelOnGround,
                    LapFrames, "the jump");
                game.Hold(Keys.Left);
                game.TickUntil(() => game.Shows("BACK ROLL X 1"), 120, "a roll");
                game.Release(Keys.Left);
                // The roll, a trick worth 100 at multiplier 1, adds 100 / 5 = 20 boost.
                Assert.Equal(boost + 100 / 5, vehicle.Boost);

                // The second trick in the same jump raises the multiplier to 2, so the 25-point
                // trick adds 25 / 5 * 2 = 10 more in integer steps.
                game.Press(Keys.Down);
                Assert.True(game.Shows("FRONT TO BACK X 2"));
                Assert.Equal(boost + 100 / 5 + 25 / 5 * 2, vehicle.Boost);
            }
        }

        [Fact]
        public void PauseFreezesTheClockAndQuitAsksFirst()
        {
            using (GameDriver game = new GameDriver())
            {
                game.StartToMainMenu();
                game.StartSoloRace("Simple");
                game.Tick(30);

                game.Press(Keys.Escape);
                game.TickUntilTop<PauseMenuScreen>();
                // The clock when the menu opens; after 120 frames in the menu and the resume, less
                // than a second has been added, so the clock stands still while paused.
                TimeSpan paused = game.Player.TotalTime;
                game.Tick(120);
                game.Choose("Resume");
                game.TickUntil(() => game.Top is SoloGameScreen, 60, "the race");
                // One more tick so that the race screen updates its state after resuming.
                game.Tick();
                Assert.Equal(BaseGameScreen.GameState.Running, game.RaceState);
                Assert.True(game.Player.TotalTime - paused < TimeSpan.FromSeconds(1));

                game.Press(Keys.Escape);
                game.TickUntilTop<PauseMenuScreen>();
                game.Choose("Quit");
                game.TickUntilTop<MessageBoxScreen>();
                Assert.True(game.Shows("Are you sure you want to quit?"));
                // Escape on the confirmation cancels the quit and returns to the pause menu.
                game.Press(Keys.Escape);
                game.TickUntil(() => game.Top is PauseMenuScreen, 60, "the pause menu");

                game.Choose("Quit");
                game.TickUntilTop<MessageBoxScreen>();
                game.Press(Keys.Enter);
                game.TickUntilTop<MainMenuScreen>();
                // After quitting, the background screen is back at the bottom of the stack, under
                // the main menu.
                Assert.IsType<BackgroundScreen>(game.Screens[0]);
            }
        }
    }
}
