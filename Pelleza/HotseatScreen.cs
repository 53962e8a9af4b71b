/*
 * Runs a hotseat race in which players take single-lap turns on one track, each drawing on their
 * own 30-second time budget until at most one player has time left. Update drives a state machine.
 * PlayerSetup picks the next player and shows a turn popup, and the popup's button starts the
 * countdown. Running tracks the clock until time runs out, and a completed lap reported through
 * OnPlayerEvent moves to ShowResult and then back to PlayerSetup. Every popup is preceded by
 * PauseGame, and the popups' button handlers call UnPause, which restores the saved state;
 * handlers that call ChangeState afterwards override it. Game time is rebuilt each frame from the
 * real clock minus paused spans, and the timers, countdown, overlay and track all read that
 * adjusted time.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Pelleza
{
    /// <summary>
    /// This screen implements the game logic of the hotseat mode.
    /// </summary>
    class HotseatScreen : GameScreen
    {
        /// <summary>
        /// WaitForNextState holds a pending state chosen by ChangeState until its delay has passed;
        /// Paused is entered by PauseGame and left by UnPause, which restores the previous state.
        /// </summary>
        public enum GameState
        {
            PlayerSetup = 0,
            CountdownStarted = 1,
            Running = 2,
            AllPlayersFinished = 3,
            WaitForNextState = 4,
            Paused = 5,
            ShowResult = 6,
        }

        /// <summary>
        /// Holds one Player per session profile, in profile order; this order is never changed, and
        /// both the turn choice and the elimination count scan it.
        /// </summary>
        private List<Player> _players = new List<Player>();
        private string _trackName;
        /// <summary>
        /// A copy of _players sorted by TimeSorter, rebuilt at every PlayerSetup; its first entry
        /// becomes _leader.
        /// </summary>
        private List<Player> _sortedPlayers;

        /// <summary>
        /// The current camera height starts at 0 and eases toward a speed-based target in
        /// GetCameraPosition, so it climbs over the first frames.
        /// </summary>
        private float _playerCameraZ;
        private float _playerCameraNearLimit = 500;
        private float _playerCameraFarLimit = 800;

        /// <summary>
        /// This is the game time with paused spans removed. It is rebuilt every Update and read by
        /// the turn clock, countdown, overlay and track.
        /// </summary>
        private GameTime _gameTime = new GameTime();
        /// <summary>
        /// The unadjusted time of the latest Update, kept so that UnPause can stamp the pause end
        /// on the real clock.
        /// </summary>
        private GameTime _realGameTime;
        /// <summary>
        /// _pauseStartTime is stamped on adjusted time and _pauseEndTime on real time; only the
        /// latest pair is kept, and Update combines them.
        /// </summary>
        private TimeSpan _pauseStartTime = TimeSpan.Zero;
        private TimeSpan _pauseEndTime = TimeSpan.Zero;
        /// <summary>
        /// This is each player's whole time budget of 30 seconds, spread across all their turns;
        /// each completed lap is charged to it through TimeUsed.
        /// </summary>
        private TimeSpan _maxTime = TimeSpan.FromMinutes(.5);
        private TimeSpan _targetTime = TimeSpan.Zero;

        /// <summary>
        /// The track file path is TrackBasePath + name + TrackExtension; for example, a track named
        /// X loads Content\Tracks\X.xml.
        /// </summary>
        const string TrackBasePath = "Content\\Tracks\\";
        const string TrackExtension = ".xml";

        SpriteBatch _spriteBatch;
        Overlay _overlay;
        ResultsTable _resultTable;
        StartCounter _startCounter;

        ContentManager _content;
        BackGround _background;

        /// <summary>
        /// _gameState is the live state; _prevGameState is the state that the last ChangeState
        /// replaced, and UnPause returns to it.
        /// </summary>
        GameState _gameState;
        GameState _prevGameState;

        /// <summary>
        /// The pending state and delay used by WaitForNextState; _stateChangeTime is when
        /// ChangeState was called, measured on adjusted time.
        /// </summary>
        GameState _nextGameState;
        TimeSpan _stateChangeDelay;

        TimeSpan _stateChangeTime;

        /// <summary>
        /// _currentPlayer stays null until the first PlayerSetup, and Draw skips the scene until
        /// then; _leader is the first entry of _sortedPlayers.
        /// </summary>
        Player _currentPlayer;
        Player _leader;

        List<PlayerProfile> _setupPlayers;


        /// <summary>
        /// Builds a Player for each session profile and reads the track name; no content or
        /// vehicles exist until LoadContent runs.
        /// </summary>
        public HotseatScreen()
        {
            _trackName = GameSession.Instance.CurrentTrackName;
            _setupPlayers = GameSession.Instance.PlayerProfiles;
            foreach (PlayerProfile profile in _setupPlayers)
            {
                Player p = new Player(profile);
                _players.Add(p);
            }

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Every call records the outgoing state in _prevGameState, so calling it while Paused
        /// would overwrite the saved state with Paused, which is why HandleInput checks first. A
        /// zero delay switches at once; otherwise Update switches once more than the delay has
        /// passed. Example: a 2s delay set at 10s switches on the first frame after 12s.
        /// </summary>
        public void ChangeState(GameState nextState, TimeSpan delay)
        {
            _stateChangeTime = _gameTime.TotalGameTime;
            _stateChangeDelay = delay;
            _nextGameState = nextState;

            _prevGameState = _gameState;

            if (delay == TimeSpan.Zero)
                _gameState = _nextGameState;
            else
                _gameState = GameState.WaitForNextState;
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // Silences sounds left over from earlier screens before the game music starts at the
            // end of loading.
            SoundManager.Instance.StopAll();

            // The manager is created only once and reused if content is loaded again;
            // UnloadContent releases everything loaded through it.
            if (_content == null)
                _content = new ContentManager(ScreenManager.Game.Services, "Content");

            // Pre-load graphics
            RenderManager.Instance.LoadContent(ScreenManager.GraphicsDevice, _content);

            // Load the selected track and add it to the CollisionManager
            string trackPath = TrackBasePath + _trackName + TrackExtension;

            // The track must be loaded before the vehicles are created, because each vehicle
            // starts at Track.Instance.PlayerStartPoint.
            FileStream trackFile = FileHelper.LoadGameContentFile(trackPath);
            Track.Instance.Load(trackFile);
            trackFile.Close();
            CollisionManager.Instance.Track = Track.Instance;

            // Create new vehicle and add it to the track.
            foreach (Player p in _players)
            {
                // All vehicles share one start point; only the current player's vehicle is added
                // to the track, and that happens in PlayerSetup.
                p.Vehicle = new Vehicle(p, Track.Instance.PlayerStartPoint);
                // Checkpoints, crashes, retirements and sound cues from the vehicle all come back
                // through OnPlayerEvent.
                p.Vehicle.PlayerEventHandler += OnPlayerEvent;
                // Each player starts with the full budget; TimeLeft reaching zero is what marks a
                // player as eliminated.
                p.TimeLeft = _maxTime;
            }

            SoundManager.Instance.SetNumPlayers(4); // Always set num players to 4


            _spriteBatch = new SpriteBatch(ScreenManager.GraphicsDevice);
            _startCounter = new StartCounter();
            _resultTable = new ResultsTable();

            _overlay = new Overlay();
            _startCounter.LoadContent(ScreenManager.GraphicsDevice, _content, _spriteBatch);
            _resultTable.LoadContent(ScreenManager.GraphicsDevice, _content, _spriteBatch);

            _overlay.LoadContent(ScreenManager.GraphicsDevice, _content, _spriteBatch);

            _background = new BackGround();
            _background.LoadContent(ScreenManager.GraphicsDevice, _content);

            // These background settings come from the loaded track, so they must follow
            // Track.Instance.Load.
            _background.TextureName = Track.Instance.BackgroundTexture;
            _background.TileWidth = Track.Instance.BackgroundTextureWidth;
            _background.TileHeight = Track.Instance.BackgroundTextureHeight;
            _background.TrackWidth = Track.Instance.Width;
            _background.TrackHeight = Track.Instance.Height;

            SoundManager.Instance.PlayMusic(SoundManager.MusicType.GameMusic);

            // Once the load has finished, we use ResetElapsedTime to tell the game's
            // timing mechanism that we have just finished a very long frame, and that
            // it should not try to catch up.
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Stops the sounds and releases everything that was loaded through _content.
            SoundManager.Instance.StopSounds();
            _content.Unload();
        }


        #region Update and Draw

        /// <summary>
        /// Runs once per frame. It rebuilds adjusted time, advances the state machine only while
        /// the screen is active, and then always updates the overlay and the track.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Kept for UnPause, which stamps the pause end on this real clock.
            _realGameTime = gameTime;

            if (!IsActive)
            {
                // While another screen has focus, total game time is frozen at the pause start, so
                // the track and overlay see no time pass.
                _gameTime = new GameTime(gameTime.TotalRealTime, gameTime.ElapsedRealTime,
                    _pauseStartTime, gameTime.ElapsedGameTime);
            }
            else
            {
                // Removes the pauses from the total: game time = real game total - pause end +
                // pause start. For example, a pause from 10s to 14s makes the real time 20s read
                // as 16s. The pause start is itself game time, so earlier pauses stay out.
                _gameTime = new GameTime(gameTime.TotalRealTime, gameTime.ElapsedRealTime,
                    _realGameTime.TotalGameTime - _pauseEndTime + _pauseStartTime, gameTime.ElapsedGameTime);

                switch (_gameState)
                {
                    case GameState.PlayerSetup:

                        // Refreshes the ranking so that _leader and the checkpoint splits reflect
                        // every lap finished so far.
                        SortPlayers();

                        Player nextPlayer = _players[0];
                        // Picks the next player. Eliminated players (TimeLeft zero) are skipped. A
                        // player with no lap yet (BestTime zero) goes first; otherwise the player
                        // with the slowest best time goes next; an eliminated _players[0] gives way
                        // to any other. If every player is eliminated, the choice falls back to
                        // _players[0].
                        for (int i = 0; i < _players.Count; i++)
                        {
                            if (_players[i].TimeLeft == TimeSpan.Zero)
                            {
                                continue;
                            }

                            if (_players[i].BestTime == TimeSpan.Zero)
                            {
                                nextPlayer = _players[i];
                                break;
                            }
                            else if (nextPlayer.TimeLeft == TimeSpan.Zero || _players[i].BestTime > nextPlayer.BestTime)
                            {
                                nextPlayer = _players[i];
                            }
                        }

                        // The previous player's vehicle leaves the track, so only one vehicle
                        // races at a time.
                        if (_currentPlayer != null)
                            Track.Instance.RemoveObject(_currentPlayer.Vehicle);

                        _currentPlayer = nextPlayer;
                        _currentPlayer.Vehicle.Reset();
                        // Setting the lap to -1 makes the first start-line crossing lap 0 and the
                        // second crossing lap 1, which ends the turn in OnPlayerCheckpoint.
                        // Clearing the times keeps their indexes aligned with this turn's
                        // crossings.
                        _currentPlayer.CurrentLap = -1;
                        _currentPlayer.CheckpointTimes.Clear();
                        Track.Instance.AddObject(_currentPlayer.Vehicle);
                        _startCounter.Reset();

                        // Show Player-Turn Popup
                        PopupScreen p = new PopupScreen("It's " + _currentPlayer.Profile.Name + "\nturn to play.", "Continue");
                        p.Centered = true;
                        p.ButtonEvent += OnStartRace;
                        // PauseGame leaves the state as Paused, so this case does not run again
                        // next frame; the popup's Continue button calls OnStartRace, which moves
                        // on to the countdown.
                        PauseGame();
                        ScreenManager.AddScreen(p);

                        break;

                    case GameState.CountdownStarted:

                        // Count down start number
                        _startCounter.Update(_gameTime);

                        // Once Go reports true, the turn clock starts from this frame's adjusted
                        // time.
                        if (_startCounter.Go())
                        {
                            ChangeState(GameState.Running, TimeSpan.Zero);

                            // Start counting!
                            _currentPlayer.StartTime = _gameTime.TotalGameTime;
                        }
                        break;

                    case GameState.Running:
                        // The counter keeps updating after the start, and Draw still shows it
                        // while the state is Running.
                        _startCounter.Update(_gameTime);

                        UpdatePlayerTargetTime();

                        // Returns true only on the frame the budget runs out; the elimination
                        // popup pauses the game, so this branch is not reached again.
                        if (UpdatePlayerTime())
                        {
                            EliminatePlayer();
                        }
                        break;

                    case GameState.ShowResult:

                        // Shows this turn's lap time; the popup pauses the game, and
                        // OnAfterResults then moves on to the next PlayerSetup.
                        string msg = _currentPlayer.TotalTime.ToString();
                        string button = "Continue";
                        PopupScreen pop = new PopupScreen(msg, button);
                        pop.ButtonEvent += OnAfterResults;
                        pop.Centered = true;
                        PauseGame();
                        ScreenManager.AddScreen(pop);
                        break;

                    case GameState.AllPlayersFinished:

                        // Sort Players by best time and show ranking

                        ResultScreen result = new ResultScreen(_sortedPlayers);
                        // The final ranking uses _sortedPlayers as built at the last PlayerSetup.
                        result.ButtonEvent += OnAfterFinalResults;
                        result.Centered = true;
                        PauseGame();
                        ScreenManager.AddScreen(result);

                        break;

                    case GameState.WaitForNextState:
                        if (_gameState != _nextGameState)
                        {
                            // Switches once strictly more than the delay has passed since
                            // ChangeState, measured on adjusted time.
                            if (_gameTime.TotalGameTime - _stateChangeTime > _stateChangeDelay)
                            {
                                _gameState = _nextGameState;
                            }
                        }
                        break;
                }
            }

            // These run in every state, whether or not the screen is active, and always on
            // adjusted time.
            _overlay.Update(_gameTime);
            Track.Instance.Update(_gameTime);
        }

        /// <summary>
        /// Only restores the state that was saved when the final ranking was shown.
        /// </summary>
        public void OnAfterFinalResults(object sender, EventArgs args)
        {
            UnPause();
        }

        /// <summary>
        /// UnPause must come first, because it stamps the pause end for the time calculation; the
        /// ChangeState after it then replaces the restored ShowResult with PlayerSetup.
        /// </summary>
        public void OnAfterResults(object sender, EventArgs args)
        {
            UnPause();
            ChangeState(GameState.PlayerSetup, TimeSpan.Zero);
            return;        
        }

        /// <summary>
        /// A comparison for List.Sort: players with a best time come first, fastest first, and
        /// players without one follow in profile-index order. Example: best times of none, 25s and
        /// 20s for indexes 0, 1 and 2 sort as 20s, 25s, and then index 0.
        /// </summary>
        public static int TimeSorter(Player a, Player b)
        {
            if ((a.BestTime == TimeSpan.Zero) && (b.BestTime == TimeSpan.Zero))
            {
                return a.Profile.Index.CompareTo(b.Profile.Index);
            }
            else if ((a.BestTime == TimeSpan.Zero) && (b.BestTime != TimeSpan.Zero))
            {
                return 1;
            }
            else if ((a.BestTime != TimeSpan.Zero) && (b.BestTime == TimeSpan.Zero))
            {
                return -1;
            }

            return a.BestTime.CompareTo(b.BestTime);
        }

        private void SortPlayers()
        {
            // Sorts a copy so that _players, which the turn choice scans, keeps its built order.
            // At least one player is needed, or reading the first entry throws.
            _sortedPlayers = new List<Player>(_players);
            _sortedPlayers.Sort(TimeSorter);
            _leader = _sortedPlayers[0];
        }

        private bool UpdatePlayerTime()
        {
            // The remaining budget is the full budget, minus the time charged by earlier laps,
            // minus the time spent in this turn. Example: with a 30s budget, 12s already used and
            // 5s into the turn, 13s are left.
            _currentPlayer.TimeLeft = (_maxTime - _currentPlayer.TimeUsed) - (_gameTime.TotalGameTime - _currentPlayer.StartTime);
            // TotalTime is the elapsed time of this turn; when a lap completes, OnPlayerCheckpoint
            // reads it as the lap time.
            _currentPlayer.TotalTime = _gameTime.TotalGameTime - _currentPlayer.StartTime;

            // Clamped to exactly zero, which is the value that the turn choice and the elimination
            // count test for.
            if (_currentPlayer.TimeLeft < TimeSpan.Zero)
            {
                _currentPlayer.TimeLeft = TimeSpan.Zero;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets _targetTime to the TotalTime of the first player in best-time order whose last
        /// elapsed time is greater than the current player's. Nothing changes with a single player
        /// or when no such player exists.
        /// </summary>
        private void UpdatePlayerTargetTime()
        {
            if (_players.Count <= 1)
            {
                return;
            }

            for (int i = 0; i < _sortedPlayers.Count; i++)
            {
                if (_currentPlayer.TotalTime < _sortedPlayers[i].TotalTime)
                {
                    _targetTime = _sortedPlayers[i].TotalTime;
                    break;
                }
            }
        }


        /// <summary>
        /// Pauses the game behind an elimination popup; OnAfterElimination runs when the popup is
        /// dismissed.
        /// </summary>
        private void EliminatePlayer()
        {
            // Show Elimination notification
            PopupScreen p = new PopupScreen(_currentPlayer.Profile.Name + "\nhas been eliminated!", "Continue");
            p.ButtonEvent += OnAfterElimination;
            p.Centered = true;
            PauseGame();
            ScreenManager.AddScreen(p);
        }

        public void OnAfterElimination(object obj, EventArgs args)
        {
            UnPause();

            // Counts the players with budget left; with two or more, the turns go on, and
            // otherwise the final ranking is shown.
            int CountNonEliminated = 0;
            for (int i = 0; i < _players.Count; i++)
            {
                if (_players[i].TimeLeft > TimeSpan.Zero)
                {
                    CountNonEliminated++;
                }
            }

            if (CountNonEliminated > 1)
            {
                ChangeState(GameState.PlayerSetup, TimeSpan.Zero);
            }
            else
            {
                ChangeState(GameState.AllPlayersFinished, TimeSpan.Zero);
            }
        }

        public void OnStartRace(object obj, EventArgs args)
        {
            UnPause();

            ChangeState(GameState.CountdownStarted, TimeSpan.Zero);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Handle input
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(InputState input)
        {
            // A null input is rejected before the base class reads it.
            if (input == null)
                throw new ArgumentNullException("input");

            base.HandleInput(input);

            // Pause?
            if ((input.PauseGame) && (_gameState != GameState.Paused))
            {
                // PauseGame saves the current state, and OnContinue later restores it.
                PauseGame();

                // Show pause menu screen
                PauseMenuScreen pauseScreen = new PauseMenuScreen("Paused", _players.Count > 1 ? true : false, false, true, false);
                pauseScreen.Centered = true;
                // Restart starts a new multiplayer session, Resume restores the saved state, and
                // Give Up eliminates the current player.
                pauseScreen.RestartEvent += OnRestart;
                pauseScreen.ResumeEvent += OnContinue;
                pauseScreen.GiveUpEvent += OnGiveUp;
                ScreenManager.AddScreen(pauseScreen);
            }

            // Driving input reaches the player only while the turn clock runs, not during the
            // countdown or while paused.
            if (_gameState == GameState.Running)
            {
                _currentPlayer.HandleInput(input, false);
            }
        }

        /// <summary>
        /// The pause start is taken on adjusted time after ChangeState, so the time already
        /// excludes earlier pauses.
        /// </summary>
        public void PauseGame()
        {
            ChangeState(GameState.Paused, TimeSpan.Zero);

            // Save time when game was paused
            _pauseStartTime = _gameTime.TotalGameTime;
        }

        public void OnContinue(object obj, EventArgs args)
        {
            UnPause();
        }

        private void UnPause()
        {
            // The pause end is taken on the real clock; Update subtracts it and adds the pause
            // start to get adjusted time.
            _pauseEndTime = _realGameTime.TotalGameTime;
            // Restores the state saved by the last ChangeState, which is normally the state that
            // was active when PauseGame ran.
            _gameState = _prevGameState;
        }

        private void OnGiveUp(object obj, EventArgs args)
        {
            // Giving up counts as elimination, and ends the race as one does.
            _currentPlayer.TimeLeft = TimeSpan.Zero;
            OnAfterElimination(obj, args);
        }

        /// <summary>
        /// Hands the restart to GameSession; no state of this screen is reset here.
        /// </summary>
        protected void OnRestart(object sender, EventArgs e)
        {
            GameSession.Instance.StartMultiplayerGame();
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gt)
        {
           ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);

            // Only the cleared screen is shown until PlayerSetup has chosen a player.
            if (_currentPlayer == null)
                return;

            float cameraZ = 0;
            Vector2 cameraPosition = GetCameraPosition(out cameraZ);

            // The background takes the camera's Y with its sign flipped.
            _background.ScreenPosition = new Vector2(cameraPosition.X, -cameraPosition.Y);
            _background.Draw();

            RenderManager.Instance.CameraPosition = new Vector3(cameraPosition.X, cameraPosition.Y, cameraZ);
            RenderManager.Instance.Draw();

            _spriteBatch.Begin();
            // The countdown is shown during the countdown and while Running; after the last turn,
            // the result table is drawn in the same sprite batch as the overlay.
            if (_gameState == GameState.CountdownStarted || _gameState == GameState.Running)
            {
                _startCounter.Draw();
            }

            _overlay.DrawHotseatMode(_players, _currentPlayer, _gameTime, _leader);

            if (_gameState == GameState.AllPlayersFinished)
            {
                _resultTable.DrawResults(_sortedPlayers);
            }
            _spriteBatch.End();

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// The camera follows the current vehicle, and its height eases 1% per frame toward 500 +
        /// 50 × speed, capped at 800. Example: from 500 at speed 4 the target is 700 and the next
        /// height is 502; no speed can push it past the cap. There is no lower limit, so it climbs
        /// from its initial 0.
        /// </summary>
        private Vector2 GetCameraPosition(out float cameraZ)
        {
            float newCameraZ = _playerCameraZ;

            // Set Zoom/ camera distance depending on Player velocity
            float v = _currentPlayer.Vehicle.Velocity.Length();
            newCameraZ = MathHelper.Lerp(newCameraZ, _playerCameraNearLimit + v * 50, 0.01f);

            if (newCameraZ > _playerCameraFarLimit)
                newCameraZ = _playerCameraFarLimit;

            _playerCameraZ = newCameraZ;
            cameraZ = newCameraZ;
            return _currentPlayer.Vehicle.Position;
        }

        #endregion

        #region Player Event Handling

        /// <summary>
        /// Routes vehicle events: checkpoint data is cast to Checkpoint, throttle and boost data
        /// are cast to float, and any other event type is ignored.
        /// </summary>
        protected virtual void OnPlayerEvent(Vehicle sender, PlayerEventArgs e)
        {
            switch (e.Type)
            {
                case PlayerEventArgs.EventType.OnDied:
                    OnPlayerDied(sender);
                    break;

                case PlayerEventArgs.EventType.OnCheckpoint:
                    OnPlayerCheckpoint(sender, e);
                    break;

                case PlayerEventArgs.EventType.OnUpdateThrottle:
                    OnPlayerThrottle(sender, (float)e.Data);
                    break;

                case PlayerEventArgs.EventType.OnUpdateBoost:
                    OnPlayerBoost(sender, (float)e.Data);
                    break;

                case PlayerEventArgs.EventType.OnChangeDirection:
                    OnPlayerChangeDirection(sender);
                    break;

                case PlayerEventArgs.EventType.OnBrake:
                    OnPlayerBrake(sender);
                    break;

                case PlayerEventArgs.EventType.OnRetire:
                    OnPlayerRetired(sender);
                    break;
            }
        }

        /// <summary>
        /// Records each crossing and shows a split. The split compares against the leader's same
        /// crossing when the leader has a full turn recorded, and otherwise shows the raw elapsed
        /// time.
        /// </summary>
        protected virtual void OnPlayerCheckpoint(Vehicle vehicle, PlayerEventArgs args)
        {
            Checkpoint checkpoint = (Checkpoint)args.Data;
            Player p = vehicle.Player;
            // The time at this checkpoint is stored for later comparison with the leader. The
            // list holds one turn: the start line, every checkpoint, then the start line again.
            p.CheckpointTimes.Add(p.TotalTime);

            // Place of this crossing in the turn.
            int cpIndex = p.CheckpointTimes.Count - 1;
            //Check if there is a leading player
            List<TimeSpan> leadCpTimes = null;       
            // With one player, there is no one to compare against.
            if (_players.Count != 1) 
            {
                leadCpTimes = _leader.CheckpointTimes;
            }

            // Only a full leader list is used, because it has an entry for every crossing index of
            // a turn.
            if (leadCpTimes != null && leadCpTimes.Count == Track.Instance.Checkpoints.Count + 1)
            {
                // A negative difference means the player is ahead of the leader at this point and
                // is shown in green; a zero or positive difference is shown in red. Example: 12s
                // here against the leader's 13s gives -1s in green.
                TimeSpan diff = p.TotalTime - leadCpTimes[cpIndex];

                if (diff < TimeSpan.Zero)
                {
                    _overlay.AddTime(0, diff, TimeSpan.FromSeconds(2), Color.Green);
                }
                else
                {
                    _overlay.AddTime(0, diff, TimeSpan.FromSeconds(2), Color.Red);
                }
            }
            else // No leading player
            {
                _overlay.AddTime(0, p.TotalTime, TimeSpan.FromSeconds(2), Color.Blue);
            }

            // Index 0 is the start line: the first crossing opens lap 0, and the second crossing
            // completes lap 1 and ends the turn.
            if (checkpoint.Index == 0)
            {
                p.CurrentLap++;
                if (p.CurrentLap == 1)
                {
                    // Set new BestTime
                    if (p.BestTime == TimeSpan.Zero || p.TotalTime < p.BestTime)
                    {
                        // The best time is the fastest single turn; a best time of zero means no
                        // lap has been completed yet.
                        p.BestTime = p.TotalTime;
                    }

                    // The lap time is charged to the budget, so later turns start with less time
                    // left.
                    p.TimeUsed += p.TotalTime;

                    // Lap Complete
                    ChangeState(GameState.ShowResult, TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Removes only the vehicle from the track; the turn clock and TimeLeft are not touched
        /// here.
        /// </summary>
        public void OnPlayerRetired(Vehicle player)
        {
            SoundManager.Instance.PlaySound(player.Index, "collision");
            _overlay.AddText(0, "RETIRED!", TimeSpan.FromSeconds(3), Color.Red);


            // Retire: Remove player from track
            Track.Instance.RemoveObject(player);

        }

        /// <summary>
        /// Plays the crash sound and stops the engine sound; the turn clock keeps running.
        /// </summary>
        public void OnPlayerDied(Vehicle player)
        {
            SoundManager.Instance.PlaySound(player.Index, "collision");

            SoundManager.Instance.StopPlayerEngineSound(player.Index);

            _overlay.AddText(0, "WIPEOUT!", TimeSpan.FromSeconds(1.5), Color.Red);


        }

        public void OnPlayerThrottle(Vehicle player, float throttle)
        {
            // The engine sound follows the vehicle's position and current throttle.
            SoundManager.Instance.UpdatePlayerEngineSound(player.Index, player.Position, throttle);
        }

        public void OnPlayerBrake(Vehicle player)
        {
            SoundManager.Instance.PlaySound("brake2");
        }

        public void OnPlayerBoost(Vehicle player, float boost)
        {
            SoundManager.Instance.UpdatePlayerBoostSound(player.Index, player.Position, boost);
        }

        public void OnPlayerChangeDirection(Vehicle player)
        {
            SoundManager.Instance.PlaySound("changedirection");
        }

        /// <summary>
        /// The multiplier is truncated to choose the sound, so 2.7 plays trick2 and 4 or more plays
        /// trick4. The overlay shows the untruncated value, as in BACK FLIP X 2.7, and an unlisted
        /// trick type shows only the " X " part.
        /// </summary>
        public void OnTrick(Vehicle player, TrickCounter.TrickType type, float multiplier, TimeSpan time)
        {
            int imul = (int)multiplier;
            if (imul >= 4)
            {
                SoundManager.Instance.PlaySound("trick4");
            }
            else
            {
                SoundManager.Instance.PlaySound("trick" + imul);
            }

            string text = "";
            switch (type)
            {
                case TrickCounter.TrickType.FRONT_FLIP:
                    text = "FRONT FLIP";
                    break;

                case TrickCounter.TrickType.BACK_FLIP:
                    text = "BACK FLIP";
                    break;

                case TrickCounter.TrickType.REAR_WHEEL_DRIVE:
                    text = "REAR WHEEL DRIVE";
                    break;

                case TrickCounter.TrickType.FRONT_WHEEL_DRIVE:
                    text = "FRONT WHEEL DRIVE";
                    break;

                case TrickCounter.TrickType.FLIP_X:
                    text = "FRONT TO BACK";
                    break;

                case TrickCounter.TrickType.FLIP_Y:
                    text = "UPSIDE DOWN";
                    break;
            }

            _overlay.AddText(0, text + " X " + multiplier, TimeSpan.FromSeconds(1.5), Color.Yellow);
        }
        #endregion
    }
}
