/*
 * Axis-aligned rectangle stored as a corner plus a size, with Bottom at Y plus Height. It can be
 * built as the bounds of a point set, shifted, grown and tested for overlap against another
 * rectangle.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public float Left { get { return X; } }
        public float Right { get { return X + Width; } }
        public float Top { get { return Y; } }
        public float Bottom { get { return Y + Height; } }

        public static RectangleF CreateFromPoints(ICollection<Vector2> points)
        {
            // The start values are inverted so the first point sets all four bounds; with no
            // points, Width and Height become float.MinValue minus float.MaxValue, which overflows
            // to negative infinity.
            float xmin = float.MaxValue;
            float ymin = float.MaxValue;
            float xmax = float.MinValue;
            float ymax = float.MinValue;

            foreach (Vector2 v in points)
            {
                // Points (1,5) and (3,2) give X 1, Y 2, Width 2 and Height 3.
                xmin = MathHelper.Min(xmin, v.X);
                xmax = MathHelper.Max(xmax, v.X);
                ymin = MathHelper.Min(ymin, v.Y);
                ymax = MathHelper.Max(ymax, v.Y);
            }

            RectangleF b;
            b.X = xmin;
            b.Y = ymin;
            b.Width = xmax - xmin;
            b.Height = ymax - ymin;

            return b;
        }

        public RectangleF(float x, float y, float w, float h)
        {
            this.X = x;
            this.Y = y;
            this.Width = w;
            this.Height = h;
        }

        /// <summary>
        /// Offsets the bounding box by dx and dy.
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public void Offset(float dx, float dy)
        {
            // As a struct method it changes only the variable it is called on; calling it on a
            // copy, such as a property value, leaves the source unchanged.
            X += dx;
            Y += dy;
        }

        /// <summary>
        /// Inflates the bounding box by dw and dh.
        /// </summary>
        /// <param name="dw"></param>
        /// <param name="dh"></param>
        public void Inflate(float dw, float dh)
        {
            // Only the size grows while X and Y stay, so the rectangle extends right and down
            // rather than around its center.
            Width += dw;
            Height += dh;
        }

        /// <summary>
        /// Test if two axis aligned bounding boxes intersect.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Intersects(RectangleF other)
        {
            // The comparisons are strict, so edges that only touch count as overlap: X 0 with
            // Width 10 intersects another rectangle at X 10.
            if (X > other.X + other.Width || (X + Width) < other.X ||
                Y > other.Y + other.Height || (Y + Height) < other.Y)
            {
                return false;
            }
            return true;
        }
    }
}
