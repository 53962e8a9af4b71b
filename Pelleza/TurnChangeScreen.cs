/*
 * Shows a popup announcing whose turn it is, with one Continue entry that raises ContinueEvent
 * with this screen as sender and then closes the popup.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    class TurnChangeScreen : MenuScreen
    {
        public delegate void OnContinueGameDelegate(object sender, EventArgs e);

        public event OnContinueGameDelegate ContinueEvent;

        PlayerProfile _player;

        public TurnChangeScreen(PlayerProfile player)
            : base("")
        {
            IsPopup = true;
            

            _player = player;

            Title = "It is " + _player.Name + "'s turn to play";

            MenuEntry continueMenuEntry = new MenuEntry("Continue");
            continueMenuEntry.Selected += OnContinue;

            MenuEntries.Add(continueMenuEntry);
        }

        void OnContinue(object sender, EventArgs e)
        {
            if (ContinueEvent != null)
                ContinueEvent(this, e);

            ExitScreen();
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Dims the screens beneath to two thirds of the transition alpha before drawing the
            // menu; for example, a fully shown 255 gives 170.
            this.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            base.Draw(gameTime);
        }
    }
}
