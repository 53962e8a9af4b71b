/*
 * IRenderable is what a drawable object supplies: a depth value, a world-space clipping box, and a
 * Draw method that receives the renderer.
 */
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public interface IRenderable
    {
        float Depth { get; }
        CollisionBox WorldClippingBox { get; }
        void Draw(IRenderer renderer);
    }
}
