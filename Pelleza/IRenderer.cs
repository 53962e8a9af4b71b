/*
 * IRenderer declares drawing entry points: sprites placed by layer, depth, tint, flip effect,
 * animation frame or bounding box, plus whole track triangle lists and ribbons.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    public interface IRenderer
    {
        void DrawSprite(int layer, Texture2D texture, Vector2 position, Vector2 size, float rotation);
        void DrawSprite(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth);
        void DrawSprite(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth, SpriteEffects effect);
        void DrawSprite(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth, Color color, SpriteEffects effect);
        void DrawSprite(int layer, Texture2D texture, Vector2 position, Vector2 size, float rotation, int frameWidth, int frameHeight, int frameNumber);
        void DrawSprite(Texture2D texture, CollisionBox bbox, float angle, float animation);
        void DrawTrack(List<TrackTriangle> triangles);
        void DrawRibbon(Ribbon ribbon);
    }
}
