/*
 * Single-player timed run built on the base state machine. Setup resets the player or the replay,
 * waits, and starts a countdown with a start time in the future; the state becomes Running when
 * the counter says go. Reaching the finish line saves the results and, after a delay, opens a
 * results menu through PauseGame. A death sends the player back to setup after a delay, and replay
 * or restart from the menu unpause and return to setup. The results compare the run with the
 * profile's record and the track's medal times.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    class SoloGameScreen : BaseGameScreen
    {
        string _resultText;
        /// <summary>
        /// Delay before the first countdown; after the first setup it drops to 1 s for every
        /// respawn, restart or replay.
        /// </summary>
        TimeSpan _countdownDelay = TimeSpan.FromSeconds(3);

        public SoloGameScreen() : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(.5);
        }


        public override void LoadContent()
        {
            base.LoadContent();

            // Subscribes only when no handler is attached, so reloading the screen does not add a
            // second one.
            if (CurrentPlayer.PlayerRestart == null)
            {
                CurrentPlayer.PlayerRestart += OnPlayerRestart;
            }

            CurrentPlayer.LoadGhostFromFile();            
            ChangeState(GameState.PlayerSetup, TimeSpan.Zero);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        protected override void UpdateGameLogic()
        {
            switch (CurrentGameState)
            {
                case GameState.PlayerSetup:
                    // Setup runs once each time it is entered, because the delayed ChangeState
                    // below leaves the state in WaitForNextState; clearing the flag ends the
                    // forced input started by a death.
                    ForceUpdateInput = false;

                    if (ReplayMode)
                    {
                        CurrentPlayer.ResetForReplay();
                    }
                    else
                    {
                        CurrentPlayer.Reset(OnPlayerEvent);
                    }

                    Overlay.Reset();
                    StartCounter.Reset();

                    UpdatePlayerTargetTime();

                    ChangeState(GameState.StartCountdown, _countdownDelay);
                    _countdownDelay = TimeSpan.FromSeconds(1);
                    break;

                case GameState.StartCountdown:
                    // The start time lies CountdownTime ahead, so TotalTime is negative during the
                    // countdown and counts up toward zero.
                    CurrentPlayer.StartTime = CurrentGameTime.TotalGameTime + Constants.CountdownTime;

                    SoundManager.Instance.PlaySound("countdown");

                    ChangeState(GameState.CountdownStarted, TimeSpan.Zero);
                    break;

                case GameState.CountdownStarted:
                    UpdatePlayerTime();

                    StartCounter.Update(CurrentGameTime);

                    if (StartCounter.Go())
                    {
                        // Reset to the moment the counter says go, so the run is timed from there.
                        CurrentPlayer.StartTime = CurrentGameTime.TotalGameTime;
                        ChangeState(GameState.Running, TimeSpan.Zero);
                    }
                    break;

                case GameState.Running:
                    StartCounter.Update(CurrentGameTime);
                    UpdatePlayerTime();
                    TrickCounter.Instance.Update(CurrentGameTime);

                    break;

                // Runs once, since the delayed change to ShowResult leaves WaitForNextState;
                // replays skip saving and the finish feedback.
                case GameState.PlayerFinished:
                    if (!ReplayMode)
                    {
                        SaveResults();

                        Overlay.Reset();

                        SoundManager.Instance.PlaySound("winner");
                        TrickCounter.Instance.ResetPlayerTricks(CurrentPlayer.Vehicle);
                        Overlay.AddText(0, "Finish!", TimeSpan.FromSeconds(2), Color.White);
                    }

                    ChangeState(GameState.ShowResult, TimeSpan.FromSeconds(1));
                    break;

                case GameState.ShowResult:
                    // A replay restarts setup after 1 s. Otherwise ShowResults calls PauseGame,
                    // and the Paused state keeps this case from running again.
                    if (ReplayMode)
                    {
                        ChangeState(GameState.PlayerSetup, TimeSpan.FromSeconds(1));
                        return;
                    }
                    else
                    {
                        ShowResults();
                    }
                    break;
            }

            base.UpdateGameLogic();
        }

        /// <summary>
        /// Grades index the medals (0 gold, 1 silver, 2 bronze) and 3 means none, so a stored
        /// record that earned any medal allows the next track.
        /// </summary>
        protected override bool NextTrackAllowed()
        {
            //Check if a medal is won
            PlayerTrackRecord rec = CurrentPlayer.Profile.GetTrackRecord(GameSession.Instance.CurrentTrackName);
            if (rec == null)
            {
                return false;
            }
            int grade = TrackDB.Instance.GetGrade(GameSession.Instance.CurrentTrackName, rec.GetTime());
            return grade < 3;
        }

        void SaveResults()
        {
            string[] medals = new string[] { "gold", "silver", "bronze" };

            //Update Results
            _resultText = "";

            //Store the track record, if any
            PlayerTrackRecord rec = CurrentPlayer.Profile.GetTrackRecord(GameSession.Instance.CurrentTrackName);

            //Get current medal
            int currentGrade = 3;

            // The stored record is read before SetTrackRecord below overwrites it, so currentGrade
            // reflects the previous best; with no record it stays 3.
            if (rec != null)
            {
                currentGrade = TrackDB.Instance.GetGrade(GameSession.Instance.CurrentTrackName, rec.GetTime());
            }

            //Get achieved medal
            int thisGrade = TrackDB.Instance.GetGrade(GameSession.Instance.CurrentTrackName, CurrentPlayer.TotalTime);

            //See if this is a new record
            bool newRecord = false;

            // BestTime is TimeSpan.MaxValue when no record exists, so a first finish always counts
            // as a new record.
            if (CurrentPlayer.TotalTime < CurrentPlayer.BestTime)
            {
                newRecord = true;
                _resultText += "New record!";

                CurrentPlayer.Profile.SetTrackRecord(GameSession.Instance.CurrentTrackName, CurrentPlayer.TotalTime);

                if (!ReplayMode)
                {
                    CurrentPlayer.SaveGhost();
                }                
            }
            else
            {
                _resultText += "No new record.";
            }

            // For a 65.042 s run this adds "Your time: 1.05:042."
            _resultText += "\nYour time: " + StringHelper.FormatTime(CurrentPlayer.TotalTime) + ".";

            // A better grade names the medal: going from bronze (2) to silver (1) adds "You win
            // silver medal!". An equal grade other than gold adds a no-medal line, and a worse
            // grade adds nothing.
            if (thisGrade < currentGrade)
            {
                _resultText += "\nYou win " + medals[thisGrade] + " medal!";

            }
            else if ((thisGrade == currentGrade) && (thisGrade != 0))
            {
                if (newRecord)
                {
                    _resultText += "\nBut you didn't win a medal.";
                }
                else
                {
                    _resultText += "\nYou didn't win a medal.";
                }
            }
        }

        void ShowResults()
        {
            PauseMenuScreen pauseMenuScreen =
                new PauseMenuScreen(_resultText, false, NextTrackAllowed(), false, true);

            pauseMenuScreen.IsInfoScreen = true;
            pauseMenuScreen.ReplayEvent += OnReplay;
            pauseMenuScreen.RestartEvent += OnRestart;
            pauseMenuScreen.NextTrackEvent += OnNextTrack;
            pauseMenuScreen.QuitEvent += OnQuit;

            // Pausing freezes the clock and sound behind the results menu; replay and restart
            // resume through UnPause.
            PauseGame();

            ScreenManager.AddScreen(pauseMenuScreen);
        }

        /// <summary>
        /// Saves the profile (in base), then the ghost, before the session moves to the next track.
        /// </summary>
        protected override void OnNextTrack(object obj, EventArgs args)
        {
            base.OnNextTrack(obj, args);

            CurrentPlayer.SaveGhostToFile();
            GameSession.Instance.NextSinglePlayerTrack();
        }

        protected override void OnQuit(object obj, EventArgs args)
        {
            base.OnQuit(obj, args);
            CurrentPlayer.SaveGhostToFile();
        }

        void OnPlayerRestart(object obj, EventArgs args)
        {
            ReplayMode = false;
            SoundManager.Instance.StopSounds();
            ChangeState(GameState.PlayerSetup, TimeSpan.Zero);
        }

        /// <summary>
        /// UnPause must come first: it restores _gameState from before the pause, and the
        /// ChangeState that follows replaces it.
        /// </summary>
        void OnReplay(object obj, EventArgs args)
        {
            UnPause();
            ReplayMode = true;
            ChangeState(GameState.PlayerSetup, TimeSpan.Zero);
        }

        /// <summary>
        /// Same order as OnReplay; OnPlayerRestart then switches back to live play and setup.
        /// </summary>
        protected override void OnRestart(object obj, EventArgs args)
        {
            UnPause();
            ReplayMode = false;
            SoundManager.Instance.StopSounds();
            OnPlayerRestart(obj, args);
        }
        
        /// <summary>
        /// Takes the record as both best and target time, then walks the medal times in order and
        /// keeps the last one faster than the record. Example: medals of 60, 70 and 80 s with a
        /// record of 75 s give 60 and then 70, so the target is 70 s; a 55 s record stays the
        /// target. Without a record, the best time is MaxValue and the target is the last medal
        /// time.
        /// </summary>
        void UpdatePlayerTargetTime()
        {
            PlayerProfile profile = CurrentPlayer.Profile;            
            string currentTrack = GameSession.Instance.CurrentTrackName;

            PlayerTrackRecord bestRecord = profile.GetTrackRecord(currentTrack);
            TrackDB.TrackInfo info = TrackDB.Instance.GetTrackInfo(currentTrack);            

            if (bestRecord != null)
            {                
                CurrentPlayer.BestTime = bestRecord.GetTime();
                CurrentPlayer.TargetTime = bestRecord.GetTime();

                TimeSpan oldTime;
                oldTime = CurrentPlayer.TargetTime;

                for (int n = 0; n < (info.MedalTimes.Count); n++)
                {
                    if (  oldTime > info.GetMedalTime(n))
                    {
                        CurrentPlayer.TargetTime = info.GetMedalTime(n);
                    }
                }
            }
            else
            {
                CurrentPlayer.BestTime = TimeSpan.MaxValue;
                CurrentPlayer.TargetTime = info.GetMedalTime(info.MedalTimes.Count - 1);
            }
        }

        bool UpdatePlayerTime()
        {
            CurrentPlayer.TotalTime = CurrentGameTime.TotalGameTime - CurrentPlayer.StartTime;

            return false;
        }

        protected override void OnPlayerCheckpoint(Vehicle vehicle, PlayerEventArgs args)
        {
            Checkpoint chp = (Checkpoint)args.Data;
            Player ply = vehicle.Player;
            // Unlike the base handler, only checkpoint 0 completes a lap.
            if (chp.Index == 0)
            {
                ply.CurrentLap++;

                if (ply.CurrentLap == 1)
                {
                    ChangeState(GameState.PlayerFinished, TimeSpan.Zero);
                }
            }
        }

        protected override void OnPlayerDied(Vehicle player)
        {
            base.OnPlayerDied(player);

            // No respawn once finished or while a change is already pending, so a second death
            // during the respawn delay does not restart it. Live play keeps handling input during
            // that wait.
            if ((CurrentGameState != GameState.PlayerFinished) &&
                (CurrentGameState != GameState.ShowResult) &&
                (CurrentGameState != GameState.WaitForNextState))
            {
                if (!ReplayMode)
                {
                    ForceUpdateInput = true;
                }
                ChangeState(GameState.PlayerSetup, Constants.PlayerSetupDelay);
            }            
        }


        protected override void DrawForegroundSprites()
        {
            SpriteBatch.Begin();

            // The start counter is drawn only during the countdown and the run, while the overlay
            // is drawn every frame.
            if ((CurrentGameState == GameState.CountdownStarted) ||
                (CurrentGameState == GameState.Running))
            {
                StartCounter.Draw();
            }

            Overlay.DrawSoloMode(CurrentPlayer, CurrentGameTime, ReplayMode);

            SpriteBatch.End();
        }        
    }

}
