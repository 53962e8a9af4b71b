/*
 * Base screen for a race: it loads the track, overlays, background and music, keeps a game clock
 * that skips paused time, and runs a state machine whose changes happen at once or after a delay.
 * Each active Update rebuilds that clock, lets the subclass run UpdateGameLogic, applies any
 * delayed state change that is due, and then updates the overlay, track and trick counter unless
 * paused. Input goes to the current player, and the pause key opens a pause menu whose events call
 * the virtual On* handlers. Vehicle events arrive through OnPlayerEvent and tricks through
 * OnTrick. Draw follows the current vehicle with a camera height that depends on its speed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    class BaseGameScreen : GameScreen,
        TrickCounter.ITrickListener
    {

        /// <summary>
        /// WaitForNextState marks a delayed change in progress; Update moves on to the pending
        /// state once its delay has passed.
        /// </summary>
        public enum GameState
        {
            WaitForNextState,
            Paused,
            PlayerSetup,
            StartCountdown,
            CountdownStarted,
            Running,
            AllPlayersFinished,
            PlayerFinished,
            ShowResult,
            ShowTurnChangeScreen
        }


        // Camera
        float _playerCameraZ = 0f;
        /// <summary>
        /// Height limits for GetCameraPosition: the eased height aims at the near limit plus a
        /// speed term and is capped at the far limit.
        /// </summary>
        float _playerCameraNearLimit = 500f;
        float _playerCameraFarLimit = 800f;

        // Player
        bool _replayMode = false;

        // Time
        GameTime _gameTime = new GameTime();
        /// <summary>
        /// Raw time from the last Update; UnPause reads its total to mark where the pause ended.
        /// </summary>
        GameTime _realGameTime;
        /// <summary>
        /// Corrected total game time when the pause began; while the screen is inactive the
        /// corrected clock is held at this value.
        /// </summary>
        TimeSpan _pauseStartTime = TimeSpan.Zero;
        /// <summary>
        /// Raw total game time at the last unpause; subtracting it and adding _pauseStartTime makes
        /// the corrected clock resume where it stopped.
        /// </summary>
        TimeSpan _pauseEndTime = TimeSpan.Zero;

        // Rendering
        SpriteBatch _spriteBatch;
        Overlay _overlay;
        ResultsTable _resultTable;
        StartCounter _startCounter;
        ContentManager _content;
        BackGround _background;

        // Game state
        GameState _gameState = GameState.PlayerSetup;
        /// <summary>
        /// State before the last ChangeState call; UnPause restores it, which is how a pause
        /// returns to the state it interrupted.
        /// </summary>
        GameState _prevGameState = GameState.PlayerSetup;
        GameState _nextGameState = GameState.PlayerSetup;
        TimeSpan _stateChangeDelay;
        TimeSpan _stateChangeTime;

        /// <summary>
        /// Write-only; while set, the player's live input is handled in any state, not just
        /// Running.
        /// </summary>
        protected bool ForceUpdateInput
        {
            set { _forceUpdateInput = value; }
        }

        bool _forceUpdateInput = false;

        protected bool ReplayMode
        {
            get { return _replayMode; }
            set
            {
                _replayMode = value;
            }
        }

        protected GameState CurrentGameState
        {
            get { return _gameState; }
        }

        /// <summary>
        /// The list belongs to the session singleton, so every screen sees and changes the same
        /// players.
        /// </summary>
        protected List<Player> Players
        {
            get { return GameSession.Instance.Players; }
        }

        protected Player CurrentPlayer
        {
            get { return GameSession.Instance.CurrentPlayer; }
            set { GameSession.Instance.CurrentPlayer = value; }
        }

        protected GameTime CurrentGameTime
        {
            get { return _gameTime; }
        }

        protected StartCounter StartCounter
        {
            get { return _startCounter; }
        }

        protected SpriteBatch SpriteBatch
        {
            get { return _spriteBatch; }
        }

        protected Overlay Overlay
        {
            get { return _overlay; }
        }

        /// <summary>
        /// Makes this screen the trick counter's listener, so OnTrick receives tricks from the
        /// shared counter, and clears counts left over from an earlier screen.
        /// </summary>
        protected BaseGameScreen()
        {
            // Trick listener
            TrickCounter.Instance.TrickListener = this;
            TrickCounter.Instance.Reset();
        }

        /// <summary>
        /// A zero delay switches at once; otherwise the state becomes WaitForNextState and the
        /// switch happens in Update once the delay has passed. The timer uses paused-corrected game
        /// time, and only a delayed change sets it, so a pause keeps the rest of a pending delay.
        /// </summary>
        protected void ChangeState(GameState nextState, TimeSpan delay)
        {
            // Recorded for both kinds of change, so after PauseGame it holds the state the pause
            // interrupted.
            _prevGameState = _gameState;

            if (delay == TimeSpan.Zero)
            {
                _gameState = nextState;
            }
            else
            {
                _stateChangeTime = _gameTime.TotalGameTime;
                _stateChangeDelay = delay;
                _gameState = GameState.WaitForNextState;
                _nextGameState = nextState;
            }
        }

        public override void LoadContent()
        {
            SoundManager.Instance.StopAll();

            // Create a new content manager to load content used just by this screen.
            if (_content == null)
            {
                // Created only once, so a repeated LoadContent reuses the same manager;
                // UnloadContent releases everything loaded through it.
                _content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // Setup render manager
            RenderManager.Instance.LoadContent(ScreenManager.GraphicsDevice, _content);

            // Load track
            string trackName = GameSession.Instance.CurrentTrackName;
            string pathToTrack = Constants.TrackBasePath + trackName + Constants.TrackExtension;
            // The stream is only needed while Track.Load runs and is closed straight after it.
            System.IO.FileStream file = FileHelper.LoadGameContentFile(pathToTrack);
            Track.Instance.Load(file);
            file.Close();
            CollisionManager.Instance.Track = Track.Instance;

            // Sound manager
            SoundManager.Instance.SetNumPlayers(4);

            // Load overlay
            _spriteBatch = new SpriteBatch(ScreenManager.GraphicsDevice);
            _startCounter = new StartCounter();
            _resultTable = new ResultsTable();
            _overlay = new Overlay();

            _startCounter.LoadContent(ScreenManager.GraphicsDevice, _content, _spriteBatch);
            _startCounter.Overlay = _overlay;

            _resultTable.LoadContent(ScreenManager.GraphicsDevice, _content, _spriteBatch);

            _overlay.LoadContent(ScreenManager.GraphicsDevice, _content, _spriteBatch);

            // Background
            _background = new BackGround();
            _background.LoadContent(ScreenManager.GraphicsDevice, _content);
            // Background tiles take their texture and size from the track, and the whole track
            // size is passed too.
            _background.TextureName = Track.Instance.BackgroundTexture;
            _background.TileWidth = Track.Instance.BackgroundTextureWidth;
            _background.TileHeight = Track.Instance.BackgroundTextureHeight;
            _background.TrackWidth = Track.Instance.Width;
            _background.TrackHeight = Track.Instance.Height;

            SoundManager.Instance.PlayMusic(SoundManager.MusicType.GameMusic);

            // Resets elapsed time, so the time spent loading is not reported as one long frame on
            // the next Update.
            ScreenManager.Game.ResetElapsedTime();
        }

        public override void UnloadContent()
        {
            SoundManager.Instance.StopSounds();

            // Delete all players/vehicles
            foreach (Player ply in Players)
            {
                // Each player's vehicle is removed before this screen's content is unloaded.
                ply.Remove();
            }
            _content.Unload();
        }

        /// <summary>
        /// Hook run on each active Update, before the delayed state change is checked; the base
        /// does nothing.
        /// </summary>
        protected virtual void UpdateGameLogic()
        {
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            _realGameTime = gameTime;

            // Save current game times
            if (!IsActive)
            {
                // While inactive, the corrected total stays frozen at _pauseStartTime and no game
                // logic runs.
                _gameTime = new GameTime(gameTime.TotalRealTime,
                    gameTime.ElapsedRealTime,
                    _pauseStartTime,
                    gameTime.ElapsedGameTime);
                return;
            }
            else
            {
                // Example: a pause at corrected 100 s and an unpause at raw 130 s give a corrected
                // total of 131 - 130 + 100 = 101 s at raw 131 s. Before any pause both offsets are
                // zero, so corrected time equals raw time.
                _gameTime = new GameTime(gameTime.TotalRealTime,
                    gameTime.ElapsedRealTime,
                    _realGameTime.TotalGameTime - _pauseEndTime + _pauseStartTime,
                    gameTime.ElapsedGameTime);
            }

            // This runs before the delayed switch below, so a state reached by delay is first seen
            // by UpdateGameLogic on the next Update.
            UpdateGameLogic();

            // Process next state
            if (_gameState == GameState.WaitForNextState)
            {
                // The test is strictly greater: a 3 s delay begun at corrected 10 s switches on
                // the first Update after 13 s.
                if ((_gameState != _nextGameState)
                    && (_gameTime.TotalGameTime - _stateChangeTime > _stateChangeDelay))
                {
                    _gameState = _nextGameState;
                }
            }


            if (_gameState != GameState.Paused)
            {
                _overlay.Update(_gameTime);
                Track.Instance.Update(_gameTime);
                TrickCounter.Instance.Update(_gameTime);
            }
        }

        /// <summary>
        /// The base returns false; the result feeds the pause menu's arguments for a single player.
        /// </summary>
        protected virtual bool NextTrackAllowed()
        {
            return false;
        }

        public override void HandleInput(InputState input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            base.HandleInput(input);
            
 	        //Update player
            if (IsActive)
            {
                // Check for player restart
                CurrentPlayer.CheckPlayerRestart(input);

                // CheckPlayerRestart runs in every state while active. Recorded input is played
                // back only while Running, and live input is handled while Running or while
                // ForceUpdateInput is set, with that flag passed on to the player.
                if (ReplayMode)
                {
                    if (CurrentGameState == GameState.Running)
                    {
                        CurrentPlayer.UpdateReplay(input);
                    }
                }
                else if (CurrentGameState == GameState.Running || _forceUpdateInput)
                {
                    CurrentPlayer.HandleInput(input, _forceUpdateInput);
                    
                }
 
                // Check for game pause
                if (input.PauseGame && _gameState != GameState.Paused)
                {
                    // PauseGame sets the Paused state, so a held pause key does not open a second
                    // menu.
                    PauseGame();

                    // The second argument is true with several players, and the third only for one
                    // player when NextTrackAllowed agrees; menu events are routed to the virtual
                    // handlers.
                    PauseMenuScreen pauseMenuScreen = new PauseMenuScreen("Paused", Players.Count > 1,
                        Players.Count == 1 && NextTrackAllowed(), true, false);
                    pauseMenuScreen.Centered = true;
                    pauseMenuScreen.RestartEvent += OnRestart;
                    pauseMenuScreen.ResumeEvent += OnContinue;
                    pauseMenuScreen.GiveUpEvent += OnGiveUp;
                    pauseMenuScreen.QuitEvent += OnQuit;
                    pauseMenuScreen.NextTrackEvent += OnNextTrack;

                    ScreenManager.AddScreen(pauseMenuScreen);
                }
            }
        }

        /// <summary>
        /// Both base menu handlers save the profile database; overrides call base first and then
        /// add their own work.
        /// </summary>
        protected virtual void OnQuit(object obj, EventArgs args)
        {
            PlayerProfileDB.Instance.Save();
        }

        protected virtual void OnNextTrack(object obj, EventArgs args)
        {
            PlayerProfileDB.Instance.Save();
        }

        /// <summary>
        /// Stops sounds, switches to Paused at once (recording the interrupted state) and stores
        /// the corrected time the clock will resume from.
        /// </summary>
        protected void PauseGame()
        {
            SoundManager.Instance.StopSounds();
            SoundManager.Instance.PauseEngineSounds();
            ChangeState(GameState.Paused, TimeSpan.Zero);
            _pauseStartTime = _gameTime.TotalGameTime;
        }

        /// <summary>
        /// Marks the raw time the pause ended, so the corrected clock continues from
        /// _pauseStartTime, then returns to the pre-pause state. This overwrites _gameState, so a
        /// caller that wants another state must call ChangeState afterwards.
        /// </summary>
        protected void UnPause()
        {
            _pauseEndTime = _realGameTime.TotalGameTime;
            _gameState = _prevGameState;
        }

        protected virtual void OnContinue(object obj, EventArgs args)
        {
            UnPause();
        }

        protected virtual void OnGiveUp(object obj, EventArgs args)
        {
        }

        protected virtual void OnRestart(object sender, EventArgs e)
        {
        }

        #region DrawMethods

        public override void Draw(GameTime gt)
        {
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);

            // With no player or vehicle, only the black clear is shown.
            if (CurrentPlayer == null || CurrentPlayer.Vehicle == null)
            {
                return;
            }

            float playerCameraZ;

            // The background gets the camera position with Y negated, while the render manager
            // gets it unchanged together with the eased height.
            Vector2 playerCameraPosition = GetCameraPosition(out playerCameraZ);

            // Update background and renderManager
            _background.ScreenPosition = new Vector2(playerCameraPosition.X, -playerCameraPosition.Y);
            _background.Draw();

            RenderManager.Instance.CameraPosition = new Vector3(playerCameraPosition.X, playerCameraPosition.Y, playerCameraZ);
            RenderManager.Instance.Draw();

            DrawForegroundSprites();

            // During a screen transition, the finished frame is faded toward black by the
            // complement of TransitionAlpha.
            if (TransitionPosition > 0f)
            {
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }

        protected virtual void DrawForegroundSprites()
        {
        }


        /// <summary>
        /// Each call moves the stored height 1% of the way toward 500 plus 50 times the vehicle
        /// speed and then caps it at 800. Example: height 600 at speed 4 aims at 700 and becomes
        /// 601; at speed 10 it aims at 1000 and climbs until capped at 800. There is no lower
        /// bound, so starting from 0 takes many frames to rise. The vehicle position serves as
        /// camera X and Y.
        /// </summary>
        Vector2 GetCameraPosition(out float cameraZ)
        {
            float playerCameraZ = _playerCameraZ;
            float playerSpeed = CurrentPlayer.Vehicle.Velocity.Length();

            playerCameraZ = MathHelper.Lerp(playerCameraZ, _playerCameraNearLimit + playerSpeed * 50, 0.01f);

            if (playerCameraZ > _playerCameraFarLimit)
            {
                playerCameraZ = _playerCameraFarLimit;
            }

            _playerCameraZ = playerCameraZ;

            cameraZ = playerCameraZ;
            return CurrentPlayer.Vehicle.Position;
        }
        #endregion

        

        #region PlayerEvents
        /// <summary>
        /// Data holds a float for throttle and boost and a Checkpoint for checkpoints; event types
        /// not listed here are ignored.
        /// </summary>
        protected virtual void OnPlayerEvent(Vehicle sender, PlayerEventArgs e)
        {
            // Handle player events
            switch (e.Type)
            {
                case PlayerEventArgs.EventType.OnCheckpoint:
                    OnPlayerCheckpoint(sender, e);
                    break;

                case PlayerEventArgs.EventType.OnDied:
                    OnPlayerDied(sender);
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

                case PlayerEventArgs.EventType.OnWrongCheckpoint:
                    OnWrongCheckpoint(sender, e);
                    break;

                case PlayerEventArgs.EventType.OnWrongDirection:
                    OnWrongDirection(sender);
                    break;
            }
        }

        protected virtual void OnWrongDirection(Vehicle vehicle)
        {

            _overlay.AddText(0, "Wrong direction!", TimeSpan.FromSeconds(2), Color.Red);                       
        }

        protected virtual void OnWrongCheckpoint(Vehicle vehicle, PlayerEventArgs args)
        {
            _overlay.AddText(0, "Wrong checkpoint!", TimeSpan.FromSeconds(2), Color.Red);          
        }

        protected virtual void OnPlayerCheckpoint(Vehicle vehicle, PlayerEventArgs args)
        {
            // A checkpoint index of 0, or one at or past the track's checkpoint count, completes a
            // lap. When the lap counter reaches 1 the player has finished at once, so a run is one
            // lap.
            Checkpoint chp = (Checkpoint)args.Data;
            Player ply = vehicle.Player;
            if ((chp.Index == 0)||(chp.Index >= Track.Instance.NumCheckpoints))
            {
                ply.CurrentLap++;
                if (ply.CurrentLap == 1)
                {
                    ChangeState(GameState.PlayerFinished, TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Plays the crash sound and stops the engine on the vehicle's sound channel, resets its
        /// tricks in the trick counter and shows WIPEOUT for 1.5 s; subclasses decide about
        /// respawning.
        /// </summary>
        protected virtual void OnPlayerDied(Vehicle player)
        {
            SoundManager.Instance.PlaySound(player.Index, "collision");            

            SoundManager.Instance.StopPlayerEngineSound(player.Index);
            TrickCounter.Instance.ResetPlayerTricks(player);
            _overlay.AddText(0, "WIPEOUT!", TimeSpan.FromSeconds(1.5), Color.Red);
        }

        protected virtual void OnPlayerThrottle(Vehicle player, float throttle)
        {
            SoundManager.Instance.UpdatePlayerEngineSound(player.Index, player.Position, throttle);
        }

        protected virtual void OnPlayerBrake(Vehicle player)
        {
            SoundManager.Instance.PlaySound("brake2");
        }

        protected virtual void OnPlayerBoost(Vehicle player, float boost)
        {
            SoundManager.Instance.UpdatePlayerBoostSound(player.Index, player.Position, boost);
        }

        protected virtual void OnPlayerChangeDirection(Vehicle player)
        {
            SoundManager.Instance.PlaySound("changedirection");
        }
        #endregion


        #region TrickListener
        /// <summary>
        /// Boost is score / 5 * multiplier in float arithmetic; for example, score 100 at
        /// multiplier 2 adds 40. The ghost vehicle gets the boost but no sound or text.
        /// </summary>
        public void OnTrick(Vehicle player, TrickCounter.TrickType type, int score, int multiplier, TimeSpan time)
        {
            player.AddBoost(score / 5f * multiplier);

            if (player == CurrentPlayer.GhostVehicle)
            {
                return;
            }

            // Sounds are named by multiplier, so 2 plays trick2, and 4 and above all share trick4.
            if (multiplier >= 4)
            {
                SoundManager.Instance.PlaySound("trick4");
            }
            else
            {
                SoundManager.Instance.PlaySound("trick" + multiplier);
            }

            // A trick type not listed leaves the text empty, so only the " X n" part is shown.
            string trickText = "";
            switch (type)
            {
                case TrickCounter.TrickType.FRONT_FLIP:
                    trickText = "FRONT ROLL";
                    break;

                case TrickCounter.TrickType.BACK_FLIP:
                    trickText = "BACK ROLL";
                    break;

                case TrickCounter.TrickType.REAR_WHEEL_DRIVE:
                    trickText = "REAR WHEEL DRIVE";
                    break;

                case TrickCounter.TrickType.FRONT_WHEEL_DRIVE:
                    trickText = "FRONT WHEEL DRIVE";
                    break;

                case TrickCounter.TrickType.FLIP_X:
                    trickText = "FRONT TO BACK";
                    break;

                case TrickCounter.TrickType.FLIP_Y:
                    trickText = "UPSIDE DOWN";
                    break;
            }

            _overlay.AddText(0, trickText + " X " + multiplier, TimeSpan.FromSeconds(1.5), Color.Yellow);
        }
        #endregion
    }
}
