/*
 * Supplies Texture2D objects through one lazily created shared instance. A load first asks the
 * ContentManager. If that throws ContentLoadException, the texture is built from a PNG under
 * BasePath and cached by name. ContentManager and GraphicsDevice must be set before loading, and
 * DisposeAllTextures frees only those cached, file-built textures.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Xna.Framework.Content;

namespace Pelleza {
	public class TextureManager {
		private string _basePath = "Images\\";
		private GraphicsDevice _device;
		private Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
		private ContentManager _contentManager;

		private TextureManager() {
		}

		public string BasePath {
			set { _basePath = value; }
		}

		public ContentManager ContentManager {
			set { _contentManager = value; }
		}

		public GraphicsDevice GraphicsDevice {
			set { _device = value;  }
		}

		public Texture2D LoadTexture(string fileName) {
			try {
				return (_contentManager.Load<Texture2D>(fileName));
			} catch (ContentLoadException) {
				// Only ContentLoadException falls through to the file path; any other error from
				// the content manager reaches the caller.
				return (LoadTextureFromFile(fileName));
			}
		}

		public void DisposeAllTextures() {
			foreach (KeyValuePair<string, Texture2D> pair in _textures) {
				pair.Value.Dispose();
			}
			_textures.Clear();
		}

		private Texture2D LoadTextureFromFile(string fileName) {
			Texture2D texture;
			// The cache key is the bare name, so changing BasePath later does not reload a name
			// that is already cached.
			if (_textures.TryGetValue(fileName, out texture)) {
				return (texture);
			}

			// The path is BasePath + name + ".png": the default "Images\" and "car" give
			// "Images\car.png".
			Bitmap bitmap = new Bitmap(_basePath + fileName + ".png");
			int width = bitmap.Width;
			int height = bitmap.Height;
			int[] argbArray = new int[width * height];
			int x, y;
			for (y = 0; y < height; ++y) {
				for (x = 0; x < width; ++x) {
					System.Drawing.Color color = bitmap.GetPixel(x, y);
					// Pixels are packed row by row: in a 64-pixel-wide image, pixel (3, 2) goes to
					// index 2 * 64 + 3 = 131.
					argbArray[y * width + x] = color.ToArgb();
				}
			}
			bitmap.Dispose();

			texture = new Texture2D(_device, width, height, 0, TextureUsage.AutoGenerateMipMap, SurfaceFormat.Color);
			texture.SetData<int>(argbArray);

			_textures.Add(fileName, texture);

			return (texture);
		}

		private int ToRgba(System.Drawing.Color color) {
			int A = color.A;
			int R = color.R;
			int G = color.G;
			int B = color.B;

			return (R << 24) | (G << 16) | (B << 8) | A;
		}

		private static TextureManager _textureManager = null;
		public static TextureManager Instance {
			get {
				if (_textureManager == null) {
					_textureManager = new TextureManager();
				}
				return (_textureManager);
			}
		}
	}

}
