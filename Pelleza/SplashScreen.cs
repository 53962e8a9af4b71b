using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    class SplashScreen : GameScreen
    {
        #region Fields

        public enum GameState
        {
            ShowUniqueLogo,
            ShowNone
        }

        /// <summary>
        /// When to end the unique info logo
        /// </summary>
        readonly TimeSpan UniqueLogoEndTime = TimeSpan.FromSeconds(3); 

        /// <summary>
        /// Logo texture
        /// </summary>
        Texture2D _uniqueLogo;

        /// <summary>
        /// Game state
        /// </summary>
        GameState _state;

        /// <summary>
        /// When game starts
        /// </summary>
        TimeSpan _startTime = TimeSpan.Zero;

        /// <summary>
        /// Content manager
        /// </summary>
        ContentManager _content;

        /// <summary>
        /// Is button pressed?
        /// </summary>
        bool _buttonPressed;
        #endregion Fields

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public SplashScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            
        }


        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            _content = new ContentManager(ScreenManager.Game.Services, "Content");
            _uniqueLogo = _content.Load<Texture2D>("unique_logo");
            SoundManager.Instance.PlayMusic(SoundManager.MusicType.MenuMusic);
        }


        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            _content.Unload();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the state of the game.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);


            // change game state according to the current time
            if (_startTime == TimeSpan.Zero)
            {
                // set start time
                _startTime = gameTime.TotalGameTime;

            }

            // Elapsed time is measured from the first update rather than from game start, so time
            // spent loading earlier does not shorten the logo.
            TimeSpan timeSinceStart = gameTime.TotalGameTime - _startTime;
            switch (_state)
            {           
                case GameState.ShowUniqueLogo:
                    // The logo ends on whichever comes first: more than three seconds since the
                    // first update, or an Enter press recorded by HandleInput.
                    if (timeSinceStart > UniqueLogoEndTime || _buttonPressed)
                    {
                        
                        // The state changes first so that later updates during the exit transition
                        // cannot add the background and menu screens again.
                        _state = GameState.ShowNone;
                        BackgroundScreen backgroundScreen = new BackgroundScreen(true);
                        MainMenuScreen mainMenuScreen = new MainMenuScreen();
                        ScreenManager.AddScreen(backgroundScreen);
                        ScreenManager.AddScreen(mainMenuScreen);
                        // The new screens are added before this one starts to exit, so the screen
                        // manager is never left without a screen to show.
                        ExitScreen();
                    }
                                      
                    break;
            }

            
        }

        public override void HandleInput(InputState input)
        {
            // A null input state is rejected before the base class handles it.
            if (input == null)
                throw new ArgumentNullException("input");

            base.HandleInput(input);

            if (input.IsNewKeyPress(Keys.Enter))
            {
                // The press is only recorded here. The state change and the screen switch happen
                // in Update, so both exits share one path.
                _buttonPressed = true;
            }
        }


        /// <summary>
        /// Draws the game
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // in seconds since the first update, as the exit timer counts
            float time = (float)(gameTime.TotalGameTime - _startTime).TotalSeconds;

            // The whole target and depth buffer are cleared to black, so nothing drawn beneath
            // this screen shows through the logo.
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target |
                   ClearOptions.DepthBuffer, Color.Black, 1, 0);

            float screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            float screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();

            switch (_state)
            {                
                case GameState.ShowUniqueLogo:

                    Vector2 pos = new Vector2(screenWidth / 2, screenHeight / 2);
                    // The origin is the texture centre, so the logo grows outward from the middle
                    // of the screen.
                    Vector2 origin = new Vector2(_uniqueLogo.Width / 2f, _uniqueLogo.Height / 2f);
                    float angle = 0;
                    // Scale grows linearly with that time over the three-second span: at 1.5
                    // seconds the scale is 0.5, and at 3 seconds it is 1.
                    float scale = time / (float)UniqueLogoEndTime.TotalSeconds;
                    
                    // The alpha follows a half sine wave over that span. At a scale of 0.5 it is
                    // sin(π/2) = 1, fully opaque, and at 0 or 1 it is 0. The logo fades in and
                    // then back out.
                    Color color = new Color(1, 1, 1, (float)(Math.Sin(
                        scale * Math.PI)));
                    spriteBatch.Draw(_uniqueLogo, pos, null, color, angle, origin, scale, SpriteEffects.None, 0);
                    break;
            }



            spriteBatch.End();


            
        }

        #endregion
    }
}
