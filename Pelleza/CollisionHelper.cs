using System;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class CollisionHelper
    {
        public struct CircleLineCollisionResult
        {
            public bool  Collision;
            public Vector2 Point;
            public Vector2 Normal;
            public float  Distance;
        }

        /// <summary>
        /// Returns true if point P lies within ABC.
        /// </summary>
        public static bool PointInTriangle(Vector2 P, Vector3 A, Vector3 B, Vector3 C)
        {
            Vector3 vP = new Vector3(P.X, P.Y, 0);
            // Compute vectors
            Vector3 v0 = C - A;
            Vector3 v1 = B - A;
            Vector3 v2 = vP - A;

            // Compute dot products
            float dot00 = Vector3.Dot(v0, v0);
            float dot01 = Vector3.Dot(v0, v1);
            float dot02 = Vector3.Dot(v0, v2);
            float dot11 = Vector3.Dot(v1, v1);
            float dot12 = Vector3.Dot(v1, v2);
            // Zero for a degenerate triangle, giving infinite or NaN coordinates and so false.
            float denom = (dot00 * dot11 - dot01 * dot01);

            // Compute barycentric coordinates
            float invDenom = 1 / denom;
            float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
            float v = (dot00 * dot12 - dot01 * dot02) * invDenom;

            // Check if point is in triangle
            return (u > 0) && (v > 0) && (u + v < 1);
        }

        /// <summary>
        /// Bounds are inclusive, so a point on the edge is inside.
        /// </summary>
        public static bool PointInBox(Vector2 position, Vector2 min, Vector2 max)
        {
            if (position.X >= min.X && position.X <= max.X &&
                position.Y >= min.Y && position.Y <= max.Y)
                return true;
            return false;
        }

        /// <summary>
        /// Test if lines a and b intersect. This method does not fill an intersect
        /// vector. Use Vector2 intersection to get more information.
        /// </summary>
        /// <param name="a0"></param>
        /// <param name="a1"></param>
        /// <param name="b0"></param>
        /// <param name="b1"></param>
        /// <returns></returns>
        public static bool LineLineIntersect(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1)
        {
            Vector2 intersect = new Vector2();
            return (LineLineIntersect(a0, a1, b0, b1, ref intersect) == 2);
        }

        /// <summary>
        /// Returns 0 for parallel or nearly parallel lines (leaving intersectionPoint unchanged), 2
        /// when the segments cross, and 1 when the infinite lines meet outside either segment.
        /// </summary>
        public static int LineLineIntersect(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, ref Vector2 intersectionPoint)
        {
            float xa = a0.X;
            float ya = a0.Y;
            float xb = a1.X;
            float yb = a1.Y;
            float xc = b0.X;
            float yc = b0.Y;
            float xd = b1.X;
            float yd = b1.Y;

            float ua_t = (xd - xc) * (ya - yc) - (yd - yc) * (xa - xc);
            float ub_t = (xb - xa) * (ya - yc) - (yb - ya) * (xa - xc);
            // Cross product of the two directions; if its size is under 0.0001 the lines count as
            // parallel.
            float u_b = (yd - yc) * (xb - xa) - (xd - xc) * (yb - ya);

            if (Math.Abs(u_b) < 0.0001f)
                return 0;

            float ua = ua_t / u_b;
            float ub = ub_t / u_b;

            // Each parameter runs over [0, 1), so a crossing exactly at a0 or b0 counts but one at
            // a1 or b1 does not.
            if (ua >= 0.0f && ua < 1.0f && ub >= 0.0f && ub < 1.0f)
            {
                intersectionPoint = a0 + (a1 - a0) * ua;
                return 2; // Lines are colliding
            }
            else
            {
                // Even with no crossing the point where the infinite lines meet is written, so
                // callers can use it.
                intersectionPoint = a0 + (a1 - a0) * ua;
                return 1; // Lines are not colliding
            }
        }

        /// <summary>
        /// Calculate the distance of a position to a edge.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static float DistanceToEdge(Vector2 pos, Vector2 p1, Vector2 p2)
        {
            Vector2 dir = p2 - p1;
            Vector2 n = Vector2.Normalize(new Vector2(dir.Y, -dir.X));
            float d = -Vector2.Dot(n, p1);
            float distance = Vector2.Dot(n, pos) + d;
            return Math.Abs(distance);
        }

        /// <summary>
        /// Calculate the distance of a position to a edge.
        /// Result is signed and represents which side the point is on.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static float SignedDistanceToEdge(Vector2 pos, Vector2 p1, Vector2 p2)
        {
            Vector2 dir = p2 - p1;
            // Normal is the edge direction turned clockwise; for p1=(0,0), p2=(1,0) it is (0,-1),
            // so a point at (0,2) gives -2.
            Vector2 n = Vector2.Normalize(new Vector2(dir.Y, -dir.X));
            float d = -Vector2.Dot(n, p1);
            float distance = Vector2.Dot(n, pos) + d;
            return distance;
        }        

        /// <summary>
        /// Finds the nearest point on the segment to the center. On a hit, Normal points from that
        /// point to the center and Distance is the overlap depth: radius 5 at distance 3 gives 2.
        /// </summary>
        public static bool CircleLineCollide(Vector2 center, float radius, Vector2 lineStart, Vector2 lineEnd, ref CircleLineCollisionResult result)
        {
            Vector2 ptCenterDistance = center - lineStart;
            Vector2 vEdge = lineEnd - lineStart;
            float lenEdgeSqrd = vEdge.LengthSquared();
            // A zero-length segment is rejected before the division below.
            if (lenEdgeSqrd <= 0.0f) return false;

            float edgeDotPoint = Vector2.Dot(ptCenterDistance,vEdge);
            float fU = edgeDotPoint / lenEdgeSqrd;

            // Clamping keeps the nearest point on the segment, so its ends act as round caps.
            if (fU < 0.0f) fU = 0.0f;
            else if (fU > 1.0f) fU = 1.0f;

            result.Point = lineStart + (fU * vEdge);
            result.Normal = center - result.Point;

            float distanceSquared = result.Normal.LengthSquared();
            float radiusSquared = radius * radius;
            // Only Collision is updated on a miss; Point and Normal hold the unnormalized values,
            // and Distance keeps its previous value.
            if (distanceSquared > radiusSquared)
            {
                result.Collision = false;
            }
            else
            {
                // When the center sits exactly on the line the normal is zero and normalizing it
                // yields NaN.
                result.Normal.Normalize();
                result.Distance = radius - (center - result.Point).Length();
                result.Collision = true;
            }
            

            return result.Collision;
        }
    }
}
