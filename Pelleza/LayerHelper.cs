/*
 * Turns a layer index into a depth spaced 100 units per layer; layer 3 gives 300.
 */
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class LayerHelper
    {
        public static float GetDepth(int layer)
        {
            return layer * 100f;
        }
    }
}
