/*
 * Two-page help screen: the controller image shows first, then "Next" advances to the race-help
 * image and swaps the Next entry for "Back to Menu". Draw lets the base menu render, then draws
 * the current page's image in its own sprite batch, sliding it with the screen transition.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Forms;

namespace Pelleza
{
    class HelpScreen : MenuScreen
    {

        enum State
        {
            ShowControlls,
            Help
        }

        Texture2D _controllerTexture;
        Texture2D _raceHelp;
        ContentManager _content;
        /// <summary>
        /// Defaults to ShowControlls, the first enum value.
        /// </summary>
        State _state;


        MenuEntry _next, _back;

        public HelpScreen() : base("How to play")
        {

            _next = new MenuEntry("Next");
            _next.Selected += OnNext;
            MenuEntries.Add(_next);

            _back = new MenuEntry("Back to Menu");
            // Created here but added only in OnNext, once the second page is reached.
            _back.Selected += OnCancel;
            
        }

        public void OnNext(object sender, EventArgs e)
        {
            // Advances the enum by one; Next is removed on reaching Help, so it cannot push the
            // state past the last page.
            _state++;
            if (_state == State.Help)
            {
                MenuEntries.Remove(_next);
                MenuEntries.Add(_back);
            }
        }

        public override void LoadContent()
        {
            _content = new ContentManager(ScreenManager.Game.Services, "Content");
            _raceHelp = _content.Load<Texture2D>("rr_ohje");
            _controllerTexture = _content.Load<Texture2D>("rr_ohjain");
       }

        public override void UnloadContent()
        {
            _content.Unload();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Vector2 pos = new Vector2(600, 200);
            // Squaring the transition position eases the slide: at 0.5, amount = 0.25, so while
            // transitioning on X = 600 - 64 = 536, otherwise X = 600 + 128 = 728.
            float amount = (float)Math.Pow(TransitionPosition, 2);
            if (ScreenState == ScreenState.TransitionOn)
            {
                pos.X = pos.X - amount * 256;
            }
            else
            {
                pos.X = pos.X + amount * 512;
            }

            Color color = new Color(255, 255, 255, TransitionAlpha);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // A separate Begin/End after base.Draw puts the image over the menu text.
            spriteBatch.Begin();
            if (_state == State.ShowControlls)
            {
                spriteBatch.Draw(_controllerTexture, pos, color);
            }
            else if (_state == State.Help)
            {
                spriteBatch.Draw(_raceHelp, pos, color);
            }
            spriteBatch.End();

        }

    }
}
