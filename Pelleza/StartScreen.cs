using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    class StartScreen : GameScreen
    {
        #region Fields

        public enum GameState
        {
            ShowRRLogo,
            ShowNone
        }


        /// <summary>
        /// Logo texture
        /// </summary>
        Texture2D _rrLogo;


        /// <summary>
        /// Button to press at the beginning of the game.
        /// </summary>
        Texture2D _button;

        /// <summary>
        /// Game state
        /// </summary>
        GameState _state;

        /// <summary>
        /// Content manager
        /// </summary>
        ContentManager _content;

        /// <summary>
        /// Title moves on the screen
        /// </summary>
        BackgroundScreen _bgScreen;

        public BackgroundScreen BackgroundScreen
        {
            set { _bgScreen = value; }
        }

        #endregion Fields

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public StartScreen()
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
            _rrLogo = _content.Load<Texture2D>("rr_big");
            _button = _content.Load<Texture2D>("press_a_to_start");
           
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

            // set the title position of the background screen
            if (_bgScreen != null)
            {
                // The title offset shrinks from 100 to 0 as the screen transitions on; for
                // example, a TransitionPosition of 0.25 gives 75. Nothing is set until a
                // background screen is assigned through BackgroundScreen.
                _bgScreen.SetTitlePosition(100f - TransitionPosition * 100);  
            }

        }

        /// <summary>
        /// Handle user input
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            base.HandleInput(input);

            // Enter opens the main menu before this screen starts to exit, so the main menu is
            // already on the screen stack when the exit begins.
            if (input.IsNewKeyPress(Keys.Enter))
            {
                // open the main menu
                ScreenManager.AddScreen(new MainMenuScreen());
                // exit this screen
                ExitScreen();
            }
        }


        /// <summary>
        /// Draws the game
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            float screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            float screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();


            // This point is centred horizontally and sits one logo height above the vertical
            // centre. Only the button is drawn from it.
            Vector2 spritePos = new Vector2(screenWidth / 2, screenHeight / 2  - _rrLogo.Height);
            Vector2 spriteOrigin = new Vector2(_rrLogo.Width / 2f, _rrLogo.Height / 2f);
            float spriteAngle = 0;
            // Both the button and its fade follow the screen's transition alpha, so the prompt
            // fades in and out with the screen.
            Color spriteColor = new Color(1, 1, 1, (TransitionAlpha / 255f));         
            
            
            // The bottom-centre origin, combined with the added logo height, places the bottom
            // edge of the button's centre exactly at the screen centre.
            spriteOrigin = new Vector2(_button.Width / 2f, _button.Height);
            spriteBatch.Draw(_button, spritePos + new Vector2(0, _rrLogo.Height), null, spriteColor, spriteAngle, spriteOrigin,
                1, SpriteEffects.None, 0);

            spriteBatch.End();
        }

        #endregion
    }
}
