/*
 * Shows a results menu screen whose table lists each player with rank, profile name and best time,
 * in the order of the list passed in. LoadContent fills the table once; Update slowly scrolls the
 * screen position up and down between two margins; Draw places the table from that position and
 * fades it with the screen transition. Choosing the single menu entry raises ButtonEvent and then
 * closes the screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    class ResultScreen : MenuScreen
    {
        public delegate void OnButtonDelegate(object sender, EventArgs e);

        public event OnButtonDelegate ButtonEvent;

        MyTable _table;
        List<Player> _players;

        /// <summary>
        /// Scroll direction on the vertical axis: -1 moves up and +1 moves down. The screen starts
        /// out moving up.
        /// </summary>
        float _scrollDir = -1.0f;

        public ResultScreen(List<Player> players)
            : base("Results:")
        {
            MenuEntry okMenuEntry = new MenuEntry("");
            // The entry has empty text, and its Selected event is the only way OnButton runs.
            okMenuEntry.Selected += OnButton;

            MenuEntries.Add(okMenuEntry);

            _players = players;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            _table = new MyTable(this.ScreenManager.SpriteBatch, this.ScreenManager.GraphicsDevice);
            // One extra row holds the header. The rank is the list index plus one, so the list
            // passed in is shown without sorting.
            _table.SetSize(_players.Count + 1, 3);
            _table.Font = this.ScreenManager.Font;
            _table.SetCell(0, 0, "#");
            _table.SetCell(1, 0, "Name");
            _table.SetCell(2, 0, "Time");
            _table.SetColWidth(0, 64);
            _table.SetColWidth(1, 200);
            _table.SetColWidth(2, 300);
            _table.ShadowColor = Color.Black;
            _table.TitleColor = Color.OrangeRed;
            _table.BaseColor = Color.Orange;
            this._table.Width = 800;
            this._table.Height = 600;

            for (int i = 0; i < _players.Count; i++)
            {
                _table.SetCell(0, i + 1, (i + 1) + ".");
                _table.SetCell(1, i + 1, _players[i].Profile.Name);
                _table.SetCell(2, i + 1, StringHelper.FormatTime(_players[i].BestTime));
            }
        }

        void OnButton(object sender, EventArgs e)
        {
            if (ButtonEvent != null)
                ButtonEvent(this, e);

            ExitScreen();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Update the menu.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (ScreenState != Pelleza.ScreenState.TransitionOn
                && ScreenState != Pelleza.ScreenState.TransitionOff)
            {
                float height = ScreenManager.GraphicsDevice.Viewport.Height;
                // The check reads the table's Bottom, which comes from the position set in the
                // last Draw. The direction is kept while the table is between the two margins, so
                // the screen drifts all the way to one margin before it turns back.
                if (_table.Bottom > height - 100)
                    _scrollDir = -1.0f;
                else if (Position.Y < 100)
                    _scrollDir = 1.0f;
                // The speed is 20 units per second, so at 60 frames per second each frame moves
                // about 0.33.
                Position += new Vector2(0, _scrollDir * (float)gameTime.ElapsedGameTime.TotalSeconds * 20);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            ScreenManager.SpriteBatch.Begin();
            _table.Position = new Vector2(TranslatedCenter.X - _table.Size.X * 0.5f, TranslatedPosition.Y);
            // TransitionAlpha is scaled into the 0 to 1 range: 255 gives 1.0 and 128 gives about
            // 0.5.
            _table.Alpha = TransitionAlpha / 255.0f;
            _table.Draw();
            ScreenManager.SpriteBatch.End();
        }
    }
}
