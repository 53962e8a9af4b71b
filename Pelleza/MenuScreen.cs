using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    /// <summary>
    /// A title over a list of entries. Up and Down move the selection, Enter or Space chooses the
    /// selected entry and Escape cancels the menu unless DisableCancel is set.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        public static readonly Color SelectedColor = Color.Yellow;

        List<MenuEntry> _menuEntries = new List<MenuEntry>();
        int _selectedEntry = 0;
        string _title;

        bool _centered;
        bool _disableCancel;
        bool _isInfoScreen;
        Color _titleColor = Color.Orange;
        Color _baseColor = Color.White;
        Vector2 _position = new Vector2(100, 150);

        /// <summary>
        /// What the last Draw covered: the bounds of the title and the entries, and the height of
        /// the custom entries. Centering and the background panel use them.
        /// </summary>
        Rectangle _bounds;
        float _customHeight;

        public MenuScreen(string title)
        {
            _title = title;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        protected List<MenuEntry> MenuEntries
        {
            get { return _menuEntries; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// Lays out the title and the entries around the centre of the screen.
        /// </summary>
        public bool Centered
        {
            get { return _centered; }
            set { _centered = value; }
        }

        public bool DisableCancel
        {
            get { return _disableCancel; }
            set { _disableCancel = value; }
        }

        /// <summary>
        /// The title is a message of one or more lines, drawn in the base colour.
        /// </summary>
        public bool IsInfoScreen
        {
            get { return _isInfoScreen; }
            set { _isInfoScreen = value; }
        }

        public Color TitleColor
        {
            get { return _titleColor; }
            set { _titleColor = value; }
        }

        public Color BaseColor
        {
            get { return _baseColor; }
            set { _baseColor = value; }
        }

        /// <summary>
        /// Top left of the title when the menu is not centred.
        /// </summary>
        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// Position moved by the transition: the menu slides in from the left and out to the right.
        /// </summary>
        public Vector2 TranslatedPosition
        {
            get { return _position + new Vector2(TransitionOffset, 0); }
        }

        public Vector2 TranslatedCenter
        {
            get
            {
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                return new Vector2(viewport.Width / 2f + TransitionOffset, viewport.Height / 2f);
            }
        }

        float TransitionOffset
        {
            get
            {
                float amount = (float)Math.Pow(TransitionPosition, 2);
                if (ScreenState == ScreenState.TransitionOn)
                {
                    return -amount * 256;
                }
                return amount * 512;
            }
        }

        public override void HandleInput(InputState input)
        {
            if (input.MenuUp && _menuEntries.Count > 0)
            {
                SoundManager.Instance.PlaySound("menuselect");
                _selectedEntry--;
                if (_selectedEntry < 0)
                {
                    _selectedEntry = _menuEntries.Count - 1;
                }
            }

            if (input.MenuDown && _menuEntries.Count > 0)
            {
                SoundManager.Instance.PlaySound("menuselect");
                _selectedEntry++;
                if (_selectedEntry >= _menuEntries.Count)
                {
                    _selectedEntry = 0;
                }
            }

            // Entries can be rebuilt by their handlers, so the selection is kept in range.
            if (_selectedEntry >= _menuEntries.Count)
            {
                _selectedEntry = Math.Max(0, _menuEntries.Count - 1);
            }

            if (input.MenuSelect && _menuEntries.Count > 0)
            {
                SoundManager.Instance.PlaySound("menuchoose");
                _menuEntries[_selectedEntry].OnSelectEntry();
            }
            else if (input.MenuCancel && !_disableCancel)
            {
                SoundManager.Instance.PlaySound("menuback");
                OnCancel();
            }
        }

        protected virtual void OnCancel()
        {
            ExitScreen();
        }

        /// <summary>
        /// For entries: backEntry.Selected += OnCancel.
        /// </summary>
        protected void OnCancel(object sender, EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// Lets a screen draw its own content between the title and the entries. position is where
        /// it starts; rect is set to what it covers, and the entries follow below it. Returns true
        /// when something was drawn.
        /// </summary>
        protected virtual bool DrawCustomEntries(Vector2 position, ref Rectangle rect)
        {
            return false;
        }

        /// <summary>
        /// Draws a panel behind the title and the entries.
        /// </summary>
        protected void DrawBackground(Texture2D texture)
        {
            Rectangle panel = _bounds;
            panel.X -= 32;
            panel.Y -= 32;
            panel.Width += 64;
            panel.Height += 64;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            spriteBatch.Draw(texture, panel, new Color(255, 255, 255, TransitionAlpha));
            spriteBatch.End();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            float lineHeight = font.LineSpacing;
            float offset = TransitionOffset;
            string[] titleLines = _title.Split('\n');

            Vector2 position = _position;
            if (_centered)
            {
                float height = (titleLines.Length + 0.5f + _menuEntries.Count) * lineHeight + _customHeight;
                position.Y = (viewport.Height - height) / 2;
            }

            float left = float.MaxValue;
            float right = float.MinValue;
            float top = position.Y;

            spriteBatch.Begin();

            Color titleColor = _isInfoScreen ? _baseColor : _titleColor;
            titleColor = new Color(titleColor.R, titleColor.G, titleColor.B, TransitionAlpha);
            foreach (string line in titleLines)
            {
                float width = font.MeasureString(line).X;
                float x = _centered ? (viewport.Width - width) / 2 : position.X;
                spriteBatch.DrawString(font, line, new Vector2(x + offset, position.Y), titleColor);
                left = Math.Min(left, x);
                right = Math.Max(right, x + width);
                position.Y += lineHeight;
            }
            position.Y += lineHeight / 2;

            Rectangle custom = new Rectangle();
            _customHeight = 0;
            if (DrawCustomEntries(new Vector2(position.X + offset, position.Y), ref custom))
            {
                left = Math.Min(left, custom.X);
                right = Math.Max(right, custom.X + custom.Width);
                _customHeight = custom.Y + custom.Height - position.Y;
                position.Y = custom.Y + custom.Height;
            }

            // Entries are drawn from the middle of their line.
            position.Y += lineHeight / 2;
            for (int i = 0; i < _menuEntries.Count; i++)
            {
                MenuEntry entry = _menuEntries[i];
                float width = font.MeasureString(entry.Text).X;
                float x = _centered ? (viewport.Width - width) / 2 : position.X;
                entry.Draw(this, new Vector2(x + offset, position.Y), i == _selectedEntry, gameTime);
                left = Math.Min(left, x);
                right = Math.Max(right, x + width);
                position.Y += lineHeight;
            }

            spriteBatch.End();

            _bounds = new Rectangle((int)(left + offset), (int)top, (int)(right - left),
                                    (int)(position.Y - lineHeight / 2 - top));
        }
    }
}
