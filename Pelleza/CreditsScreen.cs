/*
 * Credits menu screen: a single "Back" entry, plus a credits image drawn centred beneath the menu
 * title through the base menu's custom-entry hook.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    class CreditsScreen : MenuScreen
    {
        Texture2D _texture;
        ContentManager _content;

        MenuEntry _back;

        public CreditsScreen() : base("Credits")
        {

            _back = new MenuEntry("Back");
            // Reuses the base class's cancel handler, so selecting Back acts like cancelling the
            // screen.
            _back.Selected += OnCancel;
            MenuEntries.Add(_back);
        }

        public override void LoadContent()
        {
            // A private ContentManager lets UnloadContent release this texture without unloading
            // the game's shared Game.Content.
            _content = new ContentManager(ScreenManager.Game.Services, "Content");
            _texture = _content.Load<Texture2D>("rr_credits");
        }

        public override void UnloadContent()
        {
            _content.Unload();
        }

        protected override bool DrawCustomEntries(Vector2 position, ref Rectangle rect)
        {
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;

            int width = _texture.Width;
            int height = _texture.Height;
            // Centres the image horizontally: with a 1280-pixel viewport and a 600-pixel texture,
            // X = 640 - 300 = 340, and Y sits 16 pixels below position.
            rect = new Rectangle((int)(screenWidth / 2f - width / 2f), (int)position.Y + 16, width, height);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Draw(_texture, rect, new Color(255, 255, 255, TransitionAlpha));
            // The rectangle handed back through ref is 32 pixels taller than the drawn image.
            rect.Height += 32;

            return true;
        }
    }
}
