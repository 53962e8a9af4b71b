/*
 * Runs a hot-seat contest on one track, where players take turns trying to beat the current
 * leader's best time within a time budget per player. UpdateGameLogic is a state machine.
 * PlayerSetup prepares the next player and their ghost, then shows a turn-change popup or goes to
 * the countdown, which leads to Running; a finish, death or restart leads back to PlayerSetup. The
 * finish, elimination and give-up handlers call GetNextPlayer, which re-sorts the players, picks
 * the leader and the next challenger. When no challenger is left, OnEndTrack computes results and
 * shows the results screen. _nextPlayer, _leader and _currentPlayerIndex are shared by these
 * handlers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
	class HotseatGameScreen : BaseGameScreen
	{
        Player _leader;
        List<Player> _sortedPlayers;
        Player _prevPlayer;
        Player _nextPlayer;
        int _currentPlayerIndex = 0;
        TimeSpan _countdownDelay = TimeSpan.FromSeconds(3);
        TimeSpan _maxTime = TimeSpan.FromSeconds(25);

        // Saved recording of the winning player
        GhostData _bestRecording = new GhostData();

		public HotseatGameScreen()
		{
			TransitionOnTime = TimeSpan.FromSeconds(1.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);

            TrackDB.TrackInfo info = TrackDB.Instance.GetTrackInfo(GameSession.Instance.CurrentTrackName);
            // The budget is three times the medal time at index 2: a 00:00:40 medal gives 120
            // seconds, spent across all of a player's attempts on this track. The current track
            // must be present in TrackDB, because GetTrackInfo returns null otherwise.
            _maxTime = TimeSpan.FromSeconds(info.GetMedalTime(2).TotalSeconds * 3);
		}
        public override void LoadContent()
        {
            base.LoadContent();

            // Assigned, not added: the players stay from track to track, and the screen of an
            // earlier track must not charge a restart as well.
            foreach (Player p in Players)
            {
                p.PlayerRestart = OnPlayerRestart;
            }
            // Players[0] starts both as the first to play and as the leader; with no best times
            // yet, the sort orders players by profile index.
            CurrentPlayer = Players[0];
            _leader = Players[0];
            _nextPlayer = CurrentPlayer;
            // Fills _sortedPlayers before anything reads it.
            SortPlayers();


            ChangeState(GameState.PlayerSetup, TimeSpan.Zero);
        }
        public override void UnloadContent()
        {
            base.UnloadContent();
            SoundManager.Instance.StopAll();
        }

        protected override void UpdateGameLogic()
        {
            switch (CurrentGameState)
            {
                case GameState.PlayerSetup:
                    // _nextPlayer is only changed by the finish, elimination and give-up handlers,
                    // so after a death or a restart it still equals CurrentPlayer and the same
                    // player goes again.
                    CurrentPlayer = _nextPlayer;
                    Overlay.Reset();
                    StartCounter.Reset();

                    // Copy the leaders recording, so this player can compete against him
                    if (_leader != null && _leader != CurrentPlayer && _leader.GhostRecording != null)
                    {
                        // The challenger races against the leader's recording as a ghost;
                        // Player.Reset creates the ghost vehicle once a recording is set.
                        CurrentPlayer.GhostRecording = _leader.GhostRecording;
                    }

                    CurrentPlayer.Reset(OnPlayerEvent);
                    UpdatePlayerTargetTime();

                    // See if we need to show a popup that the player has changed
                    if (CurrentPlayer != _prevPlayer)
                    {
                        // Remove the previous player
                        if (_prevPlayer != null)
                            _prevPlayer.Remove();
                        // _prevPlayer marks whose vehicles are on the track; on a switch, the old
                        // player's vehicle and ghost are removed before the new player's are used.
                        _prevPlayer = CurrentPlayer;

                        // A new player first sees a popup; the same player retrying goes straight
                        // to the countdown after 2 seconds.
                        ChangeState(GameState.ShowTurnChangeScreen, TimeSpan.FromSeconds(2));
                    }
                    else
                    {
                        ChangeState(GameState.StartCountdown, TimeSpan.FromSeconds(2));
                    }
                    break;

                case GameState.ShowTurnChangeScreen:
                    PopupScreen popup = new PopupScreen("It's " + CurrentPlayer.Profile.Name + " turn to play!", "OK");
                    popup.Centered = true;
                    popup.ButtonEvent += OnAfterTurnChangeScreen;

                    // Show popup
                    PauseGame();
                    // The game stays paused until the popup's button calls
                    // OnAfterTurnChangeScreen, which unpauses and schedules the countdown.
                    this.ScreenManager.AddScreen(popup);
                    break;

                case GameState.StartCountdown:
                    // StartTime is set one countdown length ahead, so TotalTime starts negative
                    // and climbs toward zero during the countdown.
                    CurrentPlayer.StartTime = CurrentGameTime.TotalGameTime + Constants.CountdownTime;
                    SoundManager.Instance.PlaySound("countdown");
                    ChangeState(GameState.CountdownStarted, TimeSpan.Zero);
                    break;

                case GameState.CountdownStarted:
                    UpdatePlayerTime();
                    StartCounter.Update(CurrentGameTime);

                    if (StartCounter.Go())
                    {
                        // Rebased to the moment the counter says go, so the run time is measured
                        // from that instant and not from the planned countdown end.
                        CurrentPlayer.StartTime = CurrentGameTime.TotalGameTime;
                        ChangeState(GameState.Running, TimeSpan.Zero);
                    }
                    break;

                case GameState.Running:
                    StartCounter.Update(CurrentGameTime);
                    UpdatePlayerTime();
                    TrickCounter.Instance.Update(CurrentGameTime);
                    break;

                case GameState.PlayerFinished:
                    {
                        OnPlayerFinishline();
                    }
                    break;
            }

            base.UpdateGameLogic();
        }

        private void OnAfterTurnChangeScreen(object obj, EventArgs args)
        {
            UnPause();
            ChangeState(GameState.StartCountdown, TimeSpan.FromSeconds(2));
        }

        protected void OnPlayerFinishline()
        {
            SoundManager.Instance.PlaySound("winner");

            TrickCounter.Instance.ResetPlayerTricks(CurrentPlayer.Vehicle);
            Overlay.Reset();

            // Player was not disqualified, calculate best time

            // Calculate now, to take into account the extra time gained by not breaking the record
            CurrentPlayer.TimeUsed += CurrentPlayer.TotalTime;

            // With no leader time yet, BestTime is MaxValue, so any finish beats it and the
            // overlay shows the raw time in light blue.
            TimeSpan time = CurrentPlayer.TotalTime;
            if (time < _leader.BestTime)
            {
                if (_leader.BestTime == TimeSpan.MaxValue)
                {
                    Overlay.AddText(0, StringHelper.FormatTime(time), TimeSpan.FromSeconds(2), Color.LightBlue);
                }
                else
                {
                    // Shown as a difference, a negative span: 20 s against a 22 s lead gives −2 s,
                    // drawn in light green.
                    time -= _leader.BestTime;
                    Overlay.AddText(0, StringHelper.FormatTime(time), TimeSpan.FromSeconds(2), Color.LightGreen);
                }

                // Save the player replay
                CurrentPlayer.SaveGhost();

                if (CurrentPlayer.TotalTime < CurrentPlayer.BestTime)
                    CurrentPlayer.BestTime = CurrentPlayer.TotalTime;

                // Only a run that beats the leader passes the turn on; after a slower run
                // _nextPlayer is left unchanged, so the same player tries again while their time
                // lasts.
                _nextPlayer = GetNextPlayer();
                if (_nextPlayer == null)
                    OnEndTrack();
            }
            else
            {
                // For a slower run the positive gap is shown with a plus sign in red: 25 s against
                // 22 s shows + 3 s.
                time -= _leader.BestTime;
                Overlay.AddText(0, "+ " + StringHelper.FormatTime(time), TimeSpan.FromSeconds(2), Color.Red);

                if (CurrentPlayer.TotalTime < CurrentPlayer.BestTime)
                    CurrentPlayer.BestTime = CurrentPlayer.TotalTime;
            }

            ChangeState(GameState.PlayerSetup, Constants.PlayerSetupDelay);
        }

        protected void UpdatePlayerTime()
        {
            // Player not finished, update time
            CurrentPlayer.TotalTime = CurrentGameTime.TotalGameTime - CurrentPlayer.StartTime;

			// TimeUsed holds the time of earlier attempts: with a 120 s budget, 70 s used and 30 s
			// into this run, 20 s are left.
			CurrentPlayer.TimeLeft = _maxTime - (CurrentPlayer.TotalTime + CurrentPlayer.TimeUsed);
            // When the budget runs out, the run's time is charged and the game pauses behind an
            // elimination popup that can only be closed with its button; OnAfterElimination then
            // picks the next player.
            if (CurrentPlayer.TimeLeft < TimeSpan.Zero)
            {
                CurrentPlayer.TimeLeft = TimeSpan.Zero;

                // Account for the exceeded time limit
                CurrentPlayer.TimeUsed += CurrentPlayer.TotalTime;
                string text = "";
                text += CurrentPlayer.Profile.Name + " has been eliminated!\n";

                PopupScreen popup = new PopupScreen(text, "OK");
                popup.Centered = true;
                popup.DisableCancel = true;
                popup.ButtonEvent += OnAfterElimination;

                // Show popup
                PauseGame();
                this.ScreenManager.AddScreen(popup);
            }
        }

        /// <summary>
        /// Re-sorts so the leader has the lowest best time, then walks once around Players starting
        /// after _currentPlayerIndex. It skips players out of time, the leader, and anyone at or
        /// ahead of the leader's time, and returns the first player with a slower time or no time.
        /// Example: current index 0, player 1 out of time, player 2 the leader at 30 s, player 3 at
        /// 35 s; player 3 is returned and becomes the current index. The loop itself never examines
        /// the player at the starting index.
        /// </summary>
        private Player GetNextPlayer()
        {
            SortPlayers();
            _leader = _sortedPlayers[0];

            Player next = null;
            int i = _currentPlayerIndex;
            i = (i + 1) % Players.Count;
            while (i != _currentPlayerIndex)
            {
                if (Players[i].TimeLeft <= TimeSpan.Zero || _leader == Players[i])
                {
                    i = (i + 1) % Players.Count;
                }
                else if (Players[i].BestTime > _leader.BestTime || Players[i].BestTime == TimeSpan.MaxValue)
                {
                    next = Players[i];
                    _currentPlayerIndex = i;
                    return next;
                }
                else
                {
                    i = (i + 1) % Players.Count;
                }
            }
            // The walk ended back at the start. The leader is returned only when nobody has
            // finished yet and the leader still has time left; otherwise null ends the track.
            _currentPlayerIndex = i;

            // Leader has not completed the track yet
            if (next == null && _leader.BestTime == TimeSpan.MaxValue && _leader.TimeLeft > TimeSpan.Zero)
                return _leader;

            return null;
        }

        private void OnAfterElimination(object obj, EventArgs args)
        {
            UnPause();

            _nextPlayer = GetNextPlayer();
            if (_nextPlayer == null)
                OnEndTrack();

            ChangeState(GameState.PlayerSetup, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Results are calculated before the results screen is shown; the game stays paused until
        /// its button moves the session to the next track.
        /// </summary>
        private void OnEndTrack()
        {
            // Calculate tournament scores
            GameSession.Instance.CalculateResults();

            MultiplayerResultsScreen resultsScreen = new MultiplayerResultsScreen(MultiplayerResultsScreen.Mode.ShowTrackResults);
            resultsScreen.DisableCancel = true;
            resultsScreen.ButtonEvent += OnAfterResultScreen;

            // Show popup
            PauseGame();
            this.ScreenManager.AddScreen(resultsScreen);
        }

        private void OnAfterResultScreen(object obj, EventArgs args)
        {
            GameSession.Instance.NextMultiplayerGameTrack();
        }

        /// <summary>
        /// Sorts by ascending best time, with profile index breaking ties, so while every time is
        /// MaxValue the lowest index leads.
        /// </summary>
        private static int SortFunc(Player a, Player b)
        {
            if (a.BestTime == b.BestTime)
            {
                return a.Profile.Index.CompareTo(b.Profile.Index);
            }
            else
            {
                return a.BestTime.CompareTo(b.BestTime);
            }
        }
        private void SortPlayers()
        {
            _sortedPlayers = new List<Player>(Players);
            _sortedPlayers.Sort(SortFunc);
        }
        /// <summary>
        /// The restart key charges the aborted run's time against the budget and sets up the same
        /// player again at once.
        /// </summary>
        private void OnPlayerRestart(object obj, EventArgs args)
        {
            ReplayMode = false;
            CurrentPlayer.TimeUsed += CurrentPlayer.TotalTime;
            ChangeState(GameState.PlayerSetup, TimeSpan.Zero);
        }

        private void UpdatePlayerTargetTime()
        {
            CurrentPlayer.TargetTime = _leader.BestTime;
        }

        protected override void OnPlayerDied(Vehicle player)
        {
            base.OnPlayerDied(player);

            // Calculate now, to take into account the extra time gained by not breaking the record
            if (CurrentGameState != GameState.PlayerFinished)
            {
                // Skipped once the player has finished, because OnPlayerFinishline has already
                // added this run's time to TimeUsed.
                CurrentPlayer.TimeUsed += CurrentPlayer.TotalTime;
                ChangeState(GameState.PlayerSetup, Constants.PlayerSetupDelay);
            }
        }

        protected override void OnGiveUp(Object obj, EventArgs args)
        {
            // With TimeLeft at zero, GetNextPlayer skips this player from now on; if no other
            // candidate remains, the track ends.
            CurrentPlayer.TimeLeft = TimeSpan.Zero;

            _nextPlayer = GetNextPlayer();
            if (_nextPlayer == null)
            {
                OnEndTrack();
            }
            else
            {
                ChangeState(GameState.PlayerSetup, TimeSpan.Zero);
            }
        }

        protected override void DrawForegroundSprites()
        {
            SpriteBatch.Begin();

            // Start counter
            if (CurrentGameState == GameState.CountdownStarted || CurrentGameState == GameState.Running)
                StartCounter.Draw();

            // The overlay is drawn in every state, with the leader passed in, while the start
            // counter appears only during the countdown and the run.
            Overlay.DrawHotseatMode(Players, CurrentPlayer, CurrentGameTime, _leader);

            SpriteBatch.End();
        }
	}
}
