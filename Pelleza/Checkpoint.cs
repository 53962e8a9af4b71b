/*
 * Holds a checkpoint segment between two points together with a spawn position, spawn direction,
 * index and goal flag. It keeps an axis-aligned box around the segment so the track can move and
 * pick it like other track objects.
 */
using System;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    /// <summary>
    /// Represents a checkpoint -- a line, player must cross this line 
    /// to finish a lap.
    /// </summary>
    public class Checkpoint : TrackObject
    {
        public Vector2 Point1;
        public Vector2 Point2;
        public int Index;
        public Vector2 SpawnPoint;
        public int SpawnDirX;
        public int SpawnDirY;
        public bool IsGoal;

        public Checkpoint(TrackData.Checkpoint c)
        {
            Point1 = c.Point1;
            Point2 = c.Point2;
            SpawnPoint = c.SpawnPoint;
            // A zero spawn point counts as unset and is replaced by the segment midpoint, so
            // (0,0)-(10,4) gives (5,2); a spawn placed exactly at the origin is also replaced.
            if (c.SpawnPoint == Vector2.Zero)
                SpawnPoint = Vector2.Lerp(Point1, Point2, 0.5f);
            SpawnDirX = c.SpawnDirX;
            SpawnDirY = c.SpawnDirY;
            Index = c.Index;
            IsGoal = c.IsGoal;
            // Per-component Min and Max give the box corners in any point order: (10,0) and (0,4)
            // yield (0,0)-(10,4).
            _bbox = new CollisionBox(Vector2.Min(Point1, Point2), Vector2.Max(Point1, Point2));
        }

        public Checkpoint(Vector2 p0, Vector2 p1, int index)
        {
            Point1 = p0;
            Point2 = p1;
            SpawnPoint = Vector2.Lerp(p0, p1, 0.5f);
            SpawnDirX = 1;
            SpawnDirY = 1;
            Index = index;
            IsGoal = false;
            _bbox = new CollisionBox(Vector2.Min(Point1, Point2), Vector2.Max(Point1, Point2));
        }

        public bool Intersects(Vector2 A, Vector2 B)
        {
            // True only when segment A-B crosses this segment inside the helper's half-open
            // ranges, so touching at Point2 or B does not count; a denominator below 0.0001, as
            // for parallel segments, also means no crossing.
            return CollisionHelper.LineLineIntersect(Point1, Point2, A, B);
        }

        public override void Move(Vector2 delta)
        {
            // base.Move shifts only the box, so the points and the spawn are shifted here to stay
            // aligned with it.
            base.Move(delta);
            Point1 += delta;
            Point2 += delta;
            SpawnPoint += delta;
        }

        public override TrackObject Clone()
        {
            return null;
        }
    }
}
