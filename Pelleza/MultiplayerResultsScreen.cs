/*
 * Popup results table for a multiplayer session. It shows either the track results (best time and
 * points awarded, ordered by time) or the running totals (ordered by points). OK on the track
 * table switches to totals; OK on totals raises ButtonEvent and closes. Update also switches to
 * totals three seconds after the first update. DrawCustomEntries picks the player list and draws a
 * header row and one row per player through DrawLine, which places each row and dispatches to
 * DrawLineResults or DrawLineTotal by the current table.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework.Content;

namespace Pelleza
{
    class MultiplayerResultsScreen : MenuScreen
    {
        public enum Mode
        {
            ShowTrackResults,
            ShowTotalResults
        }
        Mode _mode;
        /// <summary>
        /// Decides which table is drawn; it starts at the constructor's mode and only ever moves to
        /// ShowTotalResults.
        /// </summary>
        Mode _state;

        const float TextScale = 0.6f;

        Texture2D _backgroundTexture;

        private List<Player> _players;
        private List<Player> _playersByTime;
        /// <summary>
        /// Both orderings are read from GameSession.Instance once, in the constructor; _players is
        /// reassigned to one of them on each draw.
        /// </summary>
        private List<Player> _playersByPoints;

        /// <summary>
        /// _width stays 600, fixing the table's width and column spacing; _height is recomputed on
        /// every draw from the row count.
        /// </summary>
        float _width;
        float _height;

        /// <summary>
        /// A public delegate field rather than an event, so any code can replace or invoke it; OnOK
        /// null-checks it before calling.
        /// </summary>
        public EventHandler<EventArgs> ButtonEvent;
        TimeSpan _startTime;
        /// <summary>
        /// The first Update records _startTime; each later Update compares elapsed game time
        /// against _updateInterval.
        /// </summary>
        bool _firstUpdate = true;
        TimeSpan _updateInterval = TimeSpan.FromSeconds(3);

        public MultiplayerResultsScreen(Mode mode)
            : base("Results")
        {
            _mode = mode;
            _state = mode;
            IsPopup = true;
            Centered = true;
            _width = 600;
            _height = 600;

            _playersByTime = GameSession.Instance.PlayersByTime;
            _playersByPoints = GameSession.Instance.PlayersByPoints;

            MenuEntry button = new MenuEntry("OK");
            button.Selected += OnOK;
            MenuEntries.Add(button);
        }

        void OnOK(object obj, EventArgs args)
        {
            // On the track table, OK only switches to totals and the screen stays open; a second
            // OK closes it.
            if (_state == Mode.ShowTrackResults)
            {
                _state = Mode.ShowTotalResults;
            }
            else
            {
                if (ButtonEvent != null)
                {
                    // Forwards the OK entry's own sender and arguments, not this screen.
                    ButtonEvent(obj, args);
                }
                ExitScreen();
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Uses the game's shared ContentManager, which is why this screen has no
            // UnloadContent.
            ContentManager content = ScreenManager.Game.Content;
            _backgroundTexture = content.Load<Texture2D>("result_background");
        }

        public override void Draw(GameTime gameTime)
        {
            // At full alpha 255, 255 * 2 / 5 = 102, a lighter darkening than the pause and popup
            // screens use.
            this.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 5);


            // background
                        
            if (_backgroundTexture != null)
            {
                DrawBackground(_backgroundTexture);
            }



            base.Draw(gameTime);

        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (_firstUpdate)
            {
                _firstUpdate = false;
                _startTime = gameTime.TotalGameTime;
            }
            else
            {
                // After more than 3 seconds of game time, the table switches to totals even
                // without OK; from then on OK closes the screen directly.
                if (gameTime.TotalGameTime - _startTime > _updateInterval)
                {
                    _state = Mode.ShowTotalResults;
                }
            }
        }

        protected override bool DrawCustomEntries(Vector2 position, ref Rectangle rect)
        {
            if (_state == Mode.ShowTotalResults)
            {
                _players = _playersByPoints;
            }
            else
            {
                _players = _playersByTime;
            }
            SpriteFont font = ScreenManager.Font;            
            // Row height is LineSpacing * YAspect * 0.6; with LineSpacing 40, YAspect 1 and 4
            // players, _height = 40 * 0.6 * 7 = 168.
            float scale = Constants.YAspect * TextScale;
            _height = font.LineSpacing * scale * (_players.Count + 3);

            // Row 0 is the column header and takes a null player; player rows use indices 1 to
            // Count.
            DrawLine(0, null, position, ref rect);
            for (int i = 0; i < _players.Count; i++)
            {
                Player player = _players[i];
                DrawLine(i + 1, player, position, ref rect);
           }

            // Returns the table's footprint to the base menu through rect: X and Y come from
            // DrawLine, width and height from this screen.
            rect.Width = (int)_width;
            rect.Height = (int)_height;

            return true;
        }

        private void DrawLine(int index, Player player, Vector2 position, ref Rectangle rect)
        {
            SpriteFont font = ScreenManager.Font;            
            float scale = Constants.YAspect * TextScale;

            float width = ScreenManager.GraphicsDevice.Viewport.Width;
            float centerX = width / 2;
            // Centres the 600-wide table: in a 1280-wide viewport the left edge is 640 - 300 =
            // 340.
            float x = centerX - _width / 2;
            float y = position.Y;

            rect.X = (int)x;
            // Each row sits index line-heights below position; only the header row sets rect.Y, so
            // rect's top is the header.
            y += index * font.LineSpacing * scale;
            if (index == 0)
            {
                rect.Y = (int)y;
            }

            // Same eased slide as the help screen: up to 256 pixels left while transitioning on,
            // up to 512 right otherwise.
            float amount = (float)Math.Pow(TransitionPosition, 2);

            if (ScreenState == ScreenState.TransitionOn)
            {
                x = x - amount * 256;
            }
            else
            {
                x = x + amount * 512;
            }

            if (_state == Mode.ShowTrackResults)
            {
                DrawLineResults(index, x, y, scale, player);
            }
            else
            {
                DrawLineTotal(index, x, y, scale, player);
            }
        }

        private void DrawLineResults(int index, float x, float y, float scale, Player player)
        {
            string strNum = "";
            string strName = "";
            string strTime = "";
            string strPoints = "";

            Color colorNum = TitleColor;
            Color colorName = TitleColor;
            Color colorTime = TitleColor;
            Color colorPoints = TitleColor;

            if (index == 0)
            {
                strNum = "#";
                strName = "Name";
                strTime = "Best time";
                strPoints = "Points";
            }
            else
            {
                colorNum = BaseColor;
                colorName = BaseColor;
                colorTime = BaseColor;
                colorPoints = BaseColor;
                // The row index is 1-based, so index - 1 gives the zero-based place passed with
                // the player; any positive award is drawn in green.
                int points = GameSession.Instance.GetPointsAwarded(index - 1,player);
                if (points > 0)
                {
                    colorPoints = Color.Green;
                }
                strNum = "" + index + ". ";
                strName = player.Profile.Name;
                strTime = StringHelper.FormatTime(player.BestTime);
                strPoints = "+" + points;
            }

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
                        
            spriteBatch.DrawString(font, strNum, new Vector2(x, y), colorNum,
                                   0, Vector2.Zero, scale, SpriteEffects.None, 0);
            // Columns start at 0, 1/10, 4/10 and 8/10 of _width, which is 0, 60, 240 and 480
            // pixels for the 600 width.
            x += (_width / 10) * 1;

            spriteBatch.DrawString(font, strName, new Vector2(x, y), colorName,
                                   0, Vector2.Zero, scale, SpriteEffects.None, 0);
            x += (_width / 10) * 3;

            spriteBatch.DrawString(font, strTime, new Vector2(x, y), colorTime,
                                   0, Vector2.Zero, scale, SpriteEffects.None, 0);
            x += (_width / 10) * 4;

            spriteBatch.DrawString(font, strPoints, new Vector2(x, y), colorPoints,
                                   0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }

        private void DrawLineTotal(int index, float x, float y, float scale, Player player)
        {
            string strNum = "";
            string strName = "";
            string strPoints = "";

            Color colorNum = TitleColor;
            Color colorName = TitleColor;
            Color colorPoints = TitleColor;

            if (index == 0)
            {
                strNum = "#";
                strName = "Name";
                strPoints = "Total Points";
            }
            else
            {
                colorNum = BaseColor;
                colorName = BaseColor;
                colorPoints = BaseColor;
                strNum = "" + index + ". ";
                strName = player.Profile.Name;
                strPoints = "" + player.Points;
            }

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            spriteBatch.DrawString(font, strNum, new Vector2(x, y), colorNum,
                                   0, Vector2.Zero, scale, SpriteEffects.None, 0);
            // The totals table has three columns, using only the first two offsets: 0, 60 and 240
            // pixels.
            x += (_width / 10) * 1;

            spriteBatch.DrawString(font, strName, new Vector2(x, y), colorName,
                                   0, Vector2.Zero, scale, SpriteEffects.None, 0);
            x += (_width / 10) * 3;

            spriteBatch.DrawString(font, strPoints, new Vector2(x, y), colorPoints,
                                   0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
    }
}
