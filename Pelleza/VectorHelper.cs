/*
 * Static vector helpers: both normal methods turn a 2D vector by 90 degrees without normalizing
 * it, so (1,0) becomes (0,1), and ToVec3 adds a z.
 */
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class VectorHelper
    {
        public static Vector2 CalculateNormal(Vector2 v)
        {
            return new Vector2(-v.Y, v.X);
        }

        public static Vector2 GetPerpendicular(Vector2 v)
        {
            return new Vector2(-v.Y, v.X);
        }

        public static Vector3 ToVec3(Vector2 v, float z)
        {
            return new Vector3(v.X, v.Y, z);
        }
    }
}
