/*
 * Draws a menu backdrop made of two tiled layers that scroll at different speeds, with an optional
 * title image on top that is stretched to the screen width. LoadContent must run before Update and
 * Draw, because it creates the two BackGround layers and their cameras. Update moves each camera
 * by the elapsed time. Draw copies each camera into its layer and fades the layers in with the
 * screen's transition.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
	class BackgroundScreen : GameScreen
	{
		ContentManager content;
		Texture2D _backgroundTexture;
		Texture2D _shadeTexture;

		/// <summary>
		/// Index 0 is the large, slow layer and index 1 the small, faster one; both arrays are
		/// always walked in step with the same index.
		/// </summary>
		BackGround[] _background = new BackGround[2];
		Vector2[] _camera = new Vector2[2];
		bool _drawTitle = true;
		float _titlePosition;

		public BackgroundScreen()
		{
			TransitionOnTime = TimeSpan.FromSeconds(.5);
			TransitionOffTime = TimeSpan.FromSeconds(.5);
		}

		public BackgroundScreen(bool drawTitle) : this()
		{
			_drawTitle = drawTitle;
		}

		public void SetTitlePosition(float position)
		{
			_titlePosition = position;
		}

		public override void LoadContent()
		{
			if (content == null)
				content = new ContentManager(ScreenManager.Game.Services, "Content");

			for (int i = 0; i < 2; i++)
			{
				_camera[i] = new Vector2();
				_background[i] = new BackGround();
				_background[i].LoadContent(this.ScreenManager.GraphicsDevice, content);
				if (i == 0)
				{
					_background[i].TextureName = "pilvitausta4";
					_background[i].TileWidth = 2048;
					_background[i].TileHeight = 2048;
					_background[i].TrackWidth = 3000;
					_background[i].TrackHeight = 3000;
				}
				else
				{
					_background[i].TextureName = "rr_checkerboard";
					_background[i].TileWidth = 256;
					_background[i].TileHeight = 256;
					_background[i].TrackWidth = 3000;
					_background[i].TrackHeight = 3000;
				}

			}

			_backgroundTexture = content.Load<Texture2D>("rr_big");

		}
		public override void UnloadContent()
		{
			content.Unload();
		}
		public override void Update(GameTime gameTime, bool otherScreenHasFocus,
													   bool coveredByOtherScreen)
		{
			// Passes false for coveredByOtherScreen whatever the caller gives, so the base update
			// never treats this backdrop as covered by the screens placed over it.
			base.Update(gameTime, otherScreenHasFocus, false);

			for (int i = 0; i < 2; i++)
			{
				// Layer 0 moves 150 units per second in X and 50 in Y, layer 1 moves 250 and 150,
				// so the checkerboard drifts faster than the large layer.
				_camera[i].X += (float)gameTime.ElapsedGameTime.TotalSeconds * (150 + i * 100);
				_camera[i].Y += (float)gameTime.ElapsedGameTime.TotalSeconds * (50 + i * 100);
			}
		}
		public override void Draw(GameTime gameTime)
		{
			ScreenManager.GraphicsDevice.Clear(Color.Black);

			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
			Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

			for (int i = 0; i < 2; i++)
			{
				// The transition fraction minus 0.5 for layer 0 and minus 0.9 for layer 1, clamped
				// at zero: at TransitionAlpha 255 the layers get 0.5 and 0.1, and below about 128
				// layer 0 is invisible.
				_background[i].Alpha = TransitionAlpha / 255.0f - 0.5f - 0.4f * i;
				if (_background[i].Alpha < 0.0f)
					_background[i].Alpha = 0.0f;
				_background[i].ScreenPosition = _camera[i];
				_background[i].Draw();
			}

			// Keeps the title's aspect ratio: a 1024-wide texture on a 1280-wide viewport gives
			// scaling 1.25, so a 256-high image is drawn 320 high, starting at the title position.
			float scaling = (float)fullscreen.Width / _backgroundTexture.Width;
			Rectangle dest = new Rectangle(0, (int)_titlePosition, fullscreen.Width, (int)(_backgroundTexture.Height * scaling));

			// The layers above are drawn even when the title is off; only the title image is
			// skipped.
			if (!_drawTitle)
				return;
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			spriteBatch.Draw(_backgroundTexture, dest, Color.White);
			spriteBatch.End();
		}
	}
}
