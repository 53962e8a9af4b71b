/*
 * A trigger defined by a line segment and the layer index taken from the data attribute's X. Its
 * collision box spans the segment. Intersects tests another segment against it, and Move shifts
 * both endpoints together with the base box.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class LayerTrigger : TrackObject
    {
        public Vector2 Point1;
        public Vector2 Point2;
        public int LayerIndex;

        public LayerTrigger(TrackData.Trigger data):this(data.Min, data.Max, (int)data.Attribute.X)
        {
            this.Layer = data.Layer;
        }

        public LayerTrigger(Vector2 p0, Vector2 p1, int layerIndex)
        {
            Point1 = p0;
            Point2 = p1;
            LayerIndex = layerIndex;
            // Min and Max order the endpoints, so the box is valid whichever way round the points
            // are given.
            _bbox = new CollisionBox(Vector2.Min(Point1, Point2), Vector2.Max(Point1, Point2));
        }

        public bool Intersects(Vector2 A, Vector2 B)
        {
            return CollisionHelper.LineLineIntersect(Point1, Point2, A, B);
        }

        public override TrackObject Clone()
        {
            return null;
        }

        public override void Move(Vector2 Delta)
        {
            base.Move(Delta);
            Point1 += Delta;
            Point2 += Delta;
        }
    }
}
