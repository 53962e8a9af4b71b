// Stand-in for Microsoft XNA Framework 3.1: Game, its components, services, time and window (Microsoft.Xna.Framework).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public GameTime() { }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime { get; internal set; }
        public TimeSpan ElapsedRealTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
        public TimeSpan ElapsedGameTime { get; internal set; }
    }

    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider) { _services.Add(type, provider); }

        public object GetService(Type type)
        {
            object provider;
            return _services.TryGetValue(type, out provider) ? provider : null;
        }
    }

    public class GameComponent
    {
        public GameComponent(Game game) { Game = game; Enabled = true; }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        private bool _contentLoaded;

        public DrawableGameComponent(Game game) : base(game) { Visible = true; }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }
        public bool Visible { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            if (!_contentLoaded)
            {
                _contentLoaded = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public class GameComponentCollection : Collection<GameComponent>
    {
        private readonly Game _game;

        internal GameComponentCollection(Game game) { _game = game; }

        protected override void InsertItem(int index, GameComponent item)
        {
            base.InsertItem(index, item);
            if (_game.ComponentsInitialized)
                item.Initialize();
        }
    }

    public class Game : IDisposable
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private readonly GameTime _gameTime = new GameTime();
        private TimeSpan _lastRealTime;
        private TimeSpan _nextFrame;
        private bool _initialized;
        internal GraphicsDeviceManager GraphicsManager;
        internal bool ComponentsInitialized;
        internal GameForm Form;

        /// <summary>Set by Exit(); Run() returns when it is true.</summary>
        internal bool ExitRequested;

        public Game()
        {
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            Components = new GameComponentCollection(this);
            TargetElapsedTime = TimeSpan.FromTicks(166667);
        }

        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; set; }
        public GameComponentCollection Components { get; private set; }
        public TimeSpan TargetElapsedTime { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return GraphicsManager == null ? null : GraphicsManager.GraphicsDevice; }
        }

        protected virtual void Initialize()
        {
            for (int i = 0; i < Components.Count; i++)
                Components[i].Initialize();
            ComponentsInitialized = true;
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in new List<GameComponent>(Components))
                if (component.Enabled)
                    component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (GameComponent component in new List<GameComponent>(Components))
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null && drawable.Visible)
                    drawable.Draw(gameTime);
            }
        }

        private void EnsureInitialized()
        {
            if (_initialized)
                return;
            _initialized = true;
            Form = new GameForm(this);
            if (GraphicsManager != null)
                GraphicsManager.CreateDevice();
            _clock.Start();
            Initialize();
            ResetElapsedTime();
        }

        /// <summary>Runs exactly one Update and one Draw, then presents; game time advances by TargetElapsedTime.</summary>
        public void Tick()
        {
            EnsureInitialized();
            TimeSpan now = _clock.Elapsed;
            _gameTime.ElapsedRealTime = now - _lastRealTime;
            _gameTime.TotalRealTime = now;
            _lastRealTime = now;
            _gameTime.ElapsedGameTime = TargetElapsedTime;
            _gameTime.TotalGameTime += TargetElapsedTime;

            Update(_gameTime);
            SpriteBatch.DrawnText.Clear();
            Draw(_gameTime);
            if (Form != null && !Form.IsDisposed && Form.Visible)
                Form.Invalidate();
        }

        public void Run()
        {
            EnsureInitialized();
            if (!ExitRequested)
            {
                Form.Show();
                _nextFrame = _clock.Elapsed;
            }
            while (!ExitRequested && !Form.IsDisposed && Form.Visible)
            {
                Application.DoEvents();
                if (ExitRequested || Form.IsDisposed || !Form.Visible)
                    break;
                TimeSpan now = _clock.Elapsed;
                if (now >= _nextFrame)
                {
                    Tick();
                    _nextFrame += TargetElapsedTime;
                    if (now - _nextFrame > TimeSpan.FromTicks(TargetElapsedTime.Ticks * 5))
                        _nextFrame = now;
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
            UnloadContent();
            if (!Form.IsDisposed)
                Form.Close();
        }

        public void Exit()
        {
            ExitRequested = true;
            if (Form != null && !Form.IsDisposed && Form.Visible)
                Form.Close();
        }

        public void ResetElapsedTime()
        {
            _lastRealTime = _clock.Elapsed;
            _nextFrame = _lastRealTime;
        }

        public void Dispose()
        {
            if (GraphicsDevice != null)
                GraphicsDevice.Dispose();
            if (Form != null && !Form.IsDisposed)
                Form.Dispose();
        }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        private readonly Game _game;

        public GraphicsDeviceManager(Game game)
        {
            _game = game;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            game.GraphicsManager = this;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            game.Services.AddService(typeof(GraphicsDeviceManager), this);
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
            _game.Form.ApplySize(PreferredBackBufferWidth, PreferredBackBufferHeight, IsFullScreen);
        }
    }

    /// <summary>The game window: paints the back buffer scaled to its client area and feeds Keyboard.HeldKeys.</summary>
    internal class GameForm : Form
    {
        private readonly Game _game;

        public GameForm(Game game)
        {
            _game = game;
            Text = Application.ProductName;
            BackColor = System.Drawing.Color.Black;
            KeyPreview = true;
            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            ClientSize = new System.Drawing.Size(800, 600);
        }

        public void ApplySize(int width, int height, bool fullScreen)
        {
            if (fullScreen)
            {
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }
            else
            {
                WindowState = FormWindowState.Normal;
                FormBorderStyle = FormBorderStyle.FixedSingle;
                ClientSize = new System.Drawing.Size(width, height);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            GraphicsDevice device = _game.GraphicsDevice;
            if (device == null)
            {
                e.Graphics.Clear(System.Drawing.Color.Black);
                return;
            }
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            e.Graphics.DrawImage(device.BackBuffer, ClientRectangle);
        }

        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            Keyboard.HeldKeys.Add(Map(e.KeyCode));
            e.Handled = true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            XnaKeys key = Map(e.KeyCode);
            Keyboard.HeldKeys.Remove(key);
            // A generic ShiftKey/ControlKey release may stand for either side.
            if (key == XnaKeys.LeftShift) Keyboard.HeldKeys.Remove(XnaKeys.RightShift);
            if (key == XnaKeys.LeftControl) Keyboard.HeldKeys.Remove(XnaKeys.RightControl);
            e.Handled = true;
        }

        /// <summary>Arrow keys, Tab and Enter go to OnKeyDown instead of moving focus.</summary>
        protected override bool IsInputKey(System.Windows.Forms.Keys keyData) { return true; }

        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData) { return false; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            _game.ExitRequested = true;
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            Keyboard.HeldKeys.Clear();
        }

        private static XnaKeys Map(System.Windows.Forms.Keys key)
        {
            switch (key)
            {
                case System.Windows.Forms.Keys.ShiftKey:
                case System.Windows.Forms.Keys.LShiftKey: return XnaKeys.LeftShift;
                case System.Windows.Forms.Keys.RShiftKey: return XnaKeys.RightShift;
                case System.Windows.Forms.Keys.ControlKey:
                case System.Windows.Forms.Keys.LControlKey: return XnaKeys.LeftControl;
                case System.Windows.Forms.Keys.RControlKey: return XnaKeys.RightControl;
                case System.Windows.Forms.Keys.Menu:
                case System.Windows.Forms.Keys.LMenu: return XnaKeys.LeftAlt;
                default: return (XnaKeys)(int)key;
            }
        }
    }
}
