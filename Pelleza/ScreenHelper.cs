using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza {
	public class ScreenHelper {
		/// <summary>
		/// Returns a title safe area that takes backbuffer dimensions
		/// into account.
		/// </summary>
		public static Rectangle GetTitleSafeArea(GraphicsDevice graphics, float percent) {
			// The result spans the whole viewport; percent does not shrink it.
			return (new Rectangle(graphics.Viewport.X,
							graphics.Viewport.Y,
							graphics.Viewport.Width,
							graphics.Viewport.Height));
		}
	}
}
