using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    /// <summary>
    /// The game: applies the display chosen in the setup dialog, loads the profiles and the sound
    /// settings, and runs the screens, starting with the splash screen.
    /// </summary>
    public class Game1 : Game
    {
        /// <summary>
        /// The size the menus and tables are laid out for; Constants.XAspect and YAspect scale
        /// from it.
        /// </summary>
        public const int LayoutWidth = 1280;
        public const int LayoutHeight = 720;

        GraphicsDeviceManager _graphics;
        ScreenManager _screenManager;

        public Game1()
        {
            _graphics = new GraphicsDeviceManager(this);
            _graphics.PreferredBackBufferWidth = UniSetup.Form1.ScreenWidth;
            _graphics.PreferredBackBufferHeight = UniSetup.Form1.ScreenHeight;
            _graphics.IsFullScreen = UniSetup.Form1.FullScreen;

            Constants.XAspect = (float)UniSetup.Form1.ScreenWidth / LayoutWidth;
            Constants.YAspect = (float)UniSetup.Form1.ScreenHeight / LayoutHeight;

            Content.RootDirectory = "Content";

            _screenManager = new ScreenManager(this);
            Components.Add(_screenManager);
            GameSession.Instance.ScreenManager = _screenManager;

            _screenManager.AddScreen(new SplashScreen());
        }

        /// <summary>
        /// Profiles and sounds are ready before the screens load, since the splash screen starts
        /// the menu music.
        /// </summary>
        protected override void Initialize()
        {
            PlayerProfileDB.Instance.Load();
            SoundManager.Instance.LoadContent(Content);
            SoundManager.Instance.LoadSettings();

            base.Initialize();
        }

        protected override void Draw(GameTime gameTime)
        {
            _graphics.GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }
    }
}
