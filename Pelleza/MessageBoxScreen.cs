/*
 * Shows a message with key help appended over the dimmed screens below it; Enter raises Accepted
 * and then exits, Escape only exits, and both leave through the 0.2-second off transition.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    /// <summary>
    /// Popup question. Enter accepts it and closes it, Escape only closes it.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        const string Usage = "\nEnter = ok, Esc = cancel";

        string _message;

        public event EventHandler<EventArgs> Accepted;

        public MessageBoxScreen(string message)
        {
            // The help text starts on its own line and is part of the measured block, so Draw
            // centres message and help together.
            _message = message + Usage;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void HandleInput(InputState input)
        {
            if (input.MenuSelect)
            {
                if (Accepted != null)
                {
                    // Accepted runs before ExitScreen, while the box is still on the manager's
                    // stack.
                    Accepted(this, EventArgs.Empty);
                }
                ExitScreen();
            }
            else if (input.MenuCancel)
            {
                ExitScreen();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Dims in step with the transition, reaching 255 * 2 / 3 = 170 of full black when
            // fully on, so the screens below stay faintly visible.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            Vector2 textSize = font.MeasureString(_message);
            Vector2 textPosition = (new Vector2(viewport.Width, viewport.Height) - textSize) / 2;
            Color color = new Color(255, 255, 255, TransitionAlpha);

            spriteBatch.Begin();
            spriteBatch.DrawString(font, _message, textPosition, color);
            spriteBatch.End();
        }
    }
}
