/*
 * Generic popup menu over a background panel. The two-argument constructor adds one button that
 * raises ButtonEvent and closes the popup. The one-argument constructor adds no entries; callers
 * add them with AddMenuEntry, and those handlers are attached directly, so the popup does not
 * close on its own when they run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Pelleza
{
    class PopupScreen : MenuScreen
    {
        public delegate void OnButtonDelegate(object sender, EventArgs e);
        public event OnButtonDelegate ButtonEvent;

        Texture2D _backgroundTexture;

        public PopupScreen(string topic, string buttonText)
            : base(topic)
        {
            IsPopup = true;

            MenuEntry button = new MenuEntry(buttonText);
            button.Selected += OnButton;

            MenuEntries.Add(button);            
        }

        /// <summary>
        /// Starts with no entries, so nothing is selectable until AddMenuEntry is called.
        /// </summary>
        public PopupScreen(string topic)
            : base(topic)
        {
            IsPopup = true;
        }

        public void AddMenuEntry(string text, EventHandler<EventArgs> eventHandler)
        {
            MenuEntry entry = new MenuEntry(text);
            // The caller's handler is subscribed as is, without ExitScreen, so closing the popup
            // is up to that handler.
            entry.Selected += eventHandler;
            MenuEntries.Add(entry);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;
            _backgroundTexture = content.Load<Texture2D>("result_background");
        }

        void OnButton(object sender, EventArgs e)
        {
            if (ButtonEvent != null)
            {
                // The sender becomes this popup, while the entry's EventArgs are passed through.
                ButtonEvent(this, e);
            }
            ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            // At full alpha, 255 * 2 / 3 = 170, the same darkening as the pause menu.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            DrawBackground(_backgroundTexture);

            base.Draw(gameTime);
        }

    }
}
