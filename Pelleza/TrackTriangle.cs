/*
 * A renderable triangle with a type, vertices, texture coordinates and an offset; Compare orders
 * triangles by Type for sorting.
 */
using System;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    /// <summary>
    /// A triangle to display
    /// </summary>
    public class TrackTriangle
    {
        public int Type;
        public Vector3[] Verts;
        public Vector2[] TexCoords;
        public Vector2 Offset;

        public static int Compare(TrackTriangle a, TrackTriangle b)
        {
            return a.Type.CompareTo(b.Type);
        }
    }
}
