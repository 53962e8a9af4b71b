/*
 * CollisionContact holds one contact's normal, point, depth and section type; Compare orders
 * contacts by ascending Depth, for use with sorts.
 */
using System;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class CollisionContact
    {
        public Vector2 Normal;
        public Vector2 ContactPoint;
        public float Depth;
        public int SectionType;

        public static int Compare(CollisionContact a, CollisionContact b)
        {
            return a.Depth.CompareTo(b.Depth);
        }
    }
}
