using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    /// <summary>
    /// One line of a MenuScreen. Choosing it raises Selected.
    /// </summary>
    public class MenuEntry
    {
        string _text;

        public event EventHandler<EventArgs> Selected;

        public MenuEntry(string text)
        {
            _text = text;
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        protected internal virtual void OnSelectEntry()
        {
            if (Selected != null)
            {
                Selected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The position is the left end of the line, halfway down it. The selected entry is
        /// highlighted, and the text fades with the screen's transition.
        /// </summary>
        public virtual void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
        {
            Color color = isSelected ? MenuScreen.SelectedColor : screen.BaseColor;
            color = new Color(color.R, color.G, color.B, screen.TransitionAlpha);

            SpriteFont font = screen.ScreenManager.Font;
            Vector2 origin = new Vector2(0, font.LineSpacing / 2);

            screen.ScreenManager.SpriteBatch.DrawString(font, _text, position, color, 0,
                                                         origin, 1, SpriteEffects.None, 0);
        }
    }
}
