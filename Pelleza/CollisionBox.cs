/*
 * CollisionBox is an axis-aligned box stored as its Min and Max corners. It can be built from a
 * rectangle, a circle, a set of points, or the bounds of a rotated box. It also answers overlap
 * and point tests with inclusive edges. Top returns Max.Y and Bottom returns Min.Y.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class CollisionBox
    {
        public Vector2 Min;
        public Vector2 Max;

        public CollisionBox()
        {
        }

        public CollisionBox(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }

        public CollisionBox(float x, float y, float width, float height)
        {
            Min = new Vector2(x, y);
            Max = new Vector2(x + width, y + height);
        }

        /// <summary>
        /// The result is the square that bounds the circle, not the circle itself.
        /// </summary>
        public CollisionBox(Vector2 pos, float radius)
        {
            CreateFromCircle(pos, radius);
        }

        public float Width
        {
            get
            {
                return Max.X - Min.X;
            }
        }

        public float Height
        {
            get
            {
                return Max.Y - Min.Y;
            }
        }

        public float Left
        {
            get
            {
                return Min.X;
            }
        }

        public float Right
        {
            get
            {
                return Max.X;
            }
        }

        public float Top
        {
            get
            {
                return Max.Y;
            }
        }

        public float Bottom
        {
            get
            {
                return Min.Y;
            }
        }


        /// <summary>
        /// The start values are inverted extremes, so the first point sets both corners. An empty
        /// collection leaves Min at float.MaxValue and Max at float.MinValue.
        /// </summary>
        public void CreateFromPoints(ICollection<Vector2> points)
        {
            Min = new Vector2(float.MaxValue, float.MaxValue);
            Max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector2 point in points)
            {
                Min = Vector2.Min(Min, point);
                Max = Vector2.Max(Max, point);
            }
        }

        public void CreateFromCircle(Vector2 center, float radius)
        {
            Min.X = center.X - radius;
            Max.X = center.X + radius;
            Min.Y = center.Y - radius;
            Max.Y = center.Y + radius;
        }

        public Vector2 GetCenter()
        {
            return Min + (Max - Min) * 0.5f;
        }

        /// <summary>
        /// Comparisons are strict, so boxes that only touch on an edge still count as intersecting.
        /// </summary>
        public bool Intersects(CollisionBox other)
        {
            if (Max.X < other.Min.X || Min.X > other.Max.X || Max.Y < other.Min.Y || Min.Y > other.Max.Y)
            {
                return false;
            }
            return true;
        }

        public void Move(Vector2 displacement)
        {
            Min += displacement;
            Max += displacement;
        }


        /// <summary>
        /// dx and dy are the total growth, split across both sides. Example: a box 10 wide after
        /// Inflate(4, 0) is 14 wide, with 2 added on each side.
        /// </summary>
        public void Inflate(float dx, float dy)
        {
            Min.X -= dx / 2;
            Min.Y -= dy / 2;
            Max.X += dx / 2;
            Max.Y += dy / 2;
        }

        public bool PointInSide(Vector2 position)
        {
            if (position.X >= Min.X && position.X <= Max.X &&
                position.Y >= Min.Y && position.Y <= Max.Y)
                return true;
            return false;
        }

        /// <summary>
        /// This scratch array is static, so every instance shares it during ApplyRotation.
        /// </summary>
        private static Vector2[] _points = new Vector2[4];
        /// <summary>
        /// The four corners are rotated about the centre by angle in radians, and the box becomes
        /// their bounds, so the box grows. Example: a 10 by 10 box at 45 degrees becomes about
        /// 14.14 by 14.14. The corners are centred before rotation, and the centre is added back
        /// afterwards.
        /// </summary>
        public void ApplyRotation(float angle)
        {
            if (angle == 0)
                return;
            _points[0] = new Vector2(Min.X, Min.Y);
            _points[1] = new Vector2(Max.X, Min.Y);
            _points[2] = new Vector2(Max.X, Max.Y);
            _points[3] = new Vector2(Min.X, Max.Y);

            
            Vector2 center = this.GetCenter();
            Matrix matrix = Matrix.CreateRotationZ(angle);

            for (int i = 0; i < 4; i++) {
                _points[i] = Vector2.Transform(_points[i] - center, matrix);
            }
            
            CreateFromPoints(_points);

            Min += center;
            Max += center;
        }
    }
}
