using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    /// <summary>
    /// The race's texts on screen: the times and boost in the corner, and the short messages, such
    /// as the countdown and tricks, shown in the middle for their duration. The caller begins and
    /// ends the SpriteBatch around the Draw methods.
    /// </summary>
    public class Overlay
    {
        class Message
        {
            public string Text;
            public TimeSpan TimeLeft;
            public Color Color;
        }

        SpriteFont _infoFont;
        SpriteFont _infoFontSmall;
        SpriteFont _counterFont;
        GraphicsDevice _graphicsDevice;
        SpriteBatch _spriteBatch;

        List<Message> _messages = new List<Message>();

        public void LoadContent(GraphicsDevice device, ContentManager content, SpriteBatch spriteBatch)
        {
            _infoFont = content.Load<SpriteFont>(Constants.OverlayInfoFont);
            _infoFontSmall = content.Load<SpriteFont>(Constants.OverlayInfoFontSmall);
            _counterFont = content.Load<SpriteFont>(Constants.CounterFontPath);
            _graphicsDevice = device;
            _spriteBatch = spriteBatch;
        }

        /// <summary>
        /// Counts the shown messages down and drops those whose time is up.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            for (int i = _messages.Count - 1; i >= 0; i--)
            {
                _messages[i].TimeLeft -= gameTime.ElapsedGameTime;
                if (_messages[i].TimeLeft <= TimeSpan.Zero)
                {
                    _messages.RemoveAt(i);
                }
            }
        }

        public void Reset()
        {
            _messages.Clear();
        }

        /// <summary>
        /// Shows text for duration, below the messages already shown.
        /// </summary>
        public void AddText(int slot, string text, TimeSpan duration, Color color)
        {
            Message message = new Message();
            message.Text = text;
            message.TimeLeft = duration;
            message.Color = color;
            _messages.Add(message);
        }

        public void AddTime(int slot, TimeSpan time, TimeSpan duration, Color color)
        {
            AddText(slot, StringHelper.FormatTime(time), duration, color);
        }

        /// <summary>
        /// The running, target and best time and the boost left, top left; a replay is announced
        /// at the top.
        /// </summary>
        public void DrawSoloMode(Player player, GameTime gameTime, bool replay)
        {
            Vector2 position = new Vector2(40 * Constants.XAspect, 30 * Constants.YAspect);

            DrawInfoLine("Time: " + StringHelper.FormatTime(player.TotalTime), ref position, Color.White);
            DrawInfoLine("Target: " + StringHelper.FormatTime(player.TargetTime), ref position, Color.Yellow);
            DrawInfoLine("Best: " + StringHelper.FormatTime(player.BestTime), ref position, Color.LightGreen);
            DrawInfoLine("Boost: " + (int)player.Vehicle.Boost, ref position, Color.LightBlue);

            if (replay)
            {
                DrawCentered(_infoFont, "REPLAY", 30 * Constants.YAspect, Color.Red);
            }

            DrawMessages();
        }

        /// <summary>
        /// Whose turn it is and who leads at the top, then every player's best time and time left,
        /// the current player marked, and the current player's running time.
        /// </summary>
        public void DrawHotseatMode(List<Player> players, Player current, GameTime gameTime, Player leader)
        {
            DrawCentered(_infoFont, current.Profile.Name + "'s turn", 30 * Constants.YAspect, Color.White);
            if (leader != null && leader.BestTime != TimeSpan.MaxValue)
            {
                DrawCentered(_infoFontSmall, "Leader: " + leader.Profile.Name,
                             30 * Constants.YAspect + _infoFont.LineSpacing, Color.Yellow);
            }

            Vector2 position = new Vector2(40 * Constants.XAspect, 30 * Constants.YAspect);
            DrawInfoLine("Time: " + StringHelper.FormatTime(current.TotalTime), ref position, Color.White);
            DrawInfoLine("Target: " + StringHelper.FormatTime(current.TargetTime), ref position, Color.Yellow);
            DrawInfoLine("Boost: " + (int)current.Vehicle.Boost, ref position, Color.LightBlue);

            position.Y += _infoFontSmall.LineSpacing;
            foreach (Player player in players)
            {
                string line = (player == current ? "> " : "  ") + player.Profile.Name +
                    "  Best: " + StringHelper.FormatTime(player.BestTime) +
                    "  Left: " + StringHelper.FormatTime(player.TimeLeft);
                Color color = player.TimeLeft <= TimeSpan.Zero ? Color.Red : Color.White;
                _spriteBatch.DrawString(_infoFontSmall, line, position, color);
                position.Y += _infoFontSmall.LineSpacing;
            }

            DrawMessages();
        }

        void DrawInfoLine(string text, ref Vector2 position, Color color)
        {
            _spriteBatch.DrawString(_infoFont, text, position, color);
            position.Y += _infoFont.LineSpacing;
        }

        void DrawCentered(SpriteFont font, string text, float y, Color color)
        {
            float width = font.MeasureString(text).X;
            _spriteBatch.DrawString(font, text, new Vector2((_graphicsDevice.Viewport.Width - width) / 2, y), color);
        }

        /// <summary>
        /// The messages in the order they came, from a third of the way down the screen.
        /// </summary>
        void DrawMessages()
        {
            float y = _graphicsDevice.Viewport.Height / 3f;
            foreach (Message message in _messages)
            {
                DrawCentered(_counterFont, message.Text, y, message.Color);
                y += _counterFont.LineSpacing;
            }
        }
    }
}
