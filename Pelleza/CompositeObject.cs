/*
 * Groups track objects so they can be moved, picked and cloned as one unit. The group keeps its
 * own member list and a box spanning all member world boxes, which is rebuilt after each add,
 * remove or move. Cloning clones each member and registers each clone with the shared track
 * instance. RemoveObjects takes members off that track but leaves them in the list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    /// <summary>
    /// Can be used to form a composition of track objects.
    /// </summary>
    public class CompositeObject : TrackObject
    {
        private List<TrackObject> _objects = new List<TrackObject>();

        public CompositeObject()
        {
            // Set a default empty bounding box
            _bbox = new CollisionBox();
        }

        public void RemoveObjects()
        {
            // Members stay in _objects, so the group still holds and bounds them after they leave
            // the track.
            foreach (TrackObject obj in _objects)
                Track.Instance.RemoveObject(obj);
        }

        public void RemoveObject(TrackObject obj)
        {
            _objects.Remove(obj);
            UpdateBoundingBox();
        }

        public void AddObject(TrackObject obj)
        {
            // Adding an object that is already present leaves the list unchanged but still
            // rebuilds the box.
            if (!_objects.Contains(obj))
                _objects.Add(obj);
            UpdateBoundingBox();
        }

        public override void Move(Vector2 Delta)
        {
            // Each member moves itself, and the group box is then recomputed from the members
            // instead of being shifted by base.Move.
            foreach (TrackObject obj in _objects)
                obj.Move(Delta);
            UpdateBoundingBox();
        }

        public override bool Pick(Vector2 Position)
        {
            // A box 4 units wide or narrower on an axis is widened by 4 on each side, so a
            // zero-width box at X 10 picks from 6 to 14.
            Vector2 pickMin = _bbox.Min, pickMax = _bbox.Max;

            // make small boxes bigger so they are still selectable
            if (pickMax.X - pickMin.X <= 4f)
            {
                pickMin.X -= 4f;
                pickMax.X += 4f;
            }
            if (pickMax.Y - pickMin.Y <= 4f)
            {
                pickMin.Y -= 4f;
                pickMax.Y += 4f;
            }

            return CollisionHelper.PointInBox(Position, pickMin, pickMax);
        }

        public override void OnRegister()
        {
        }

        public override void OnUnregister()
        {
        }

        public override void Update(GameTime gameTime)
        {
        }

        public override void CopyTo(TrackObject copy)
        {
            base.CopyTo(copy);
            // Expects copy to be a CompositeObject, as Clone passes it.
            CompositeObject c = copy as CompositeObject;
            TrackObject clone;
            foreach (TrackObject obj in _objects)
            {
                clone = obj.Clone();
                // Members whose Clone returns null are left out of the copy.
                if (clone != null)
                {
                    c._objects.Add(clone);
                    // Each clone is registered with the track on its own, as well as being held by
                    // the new group.
                    Track.Instance.AddObject(clone);
                }
            }
        }

        public override TrackObject Clone()
        {
            CompositeObject copy = new CompositeObject();
            // The copy's box comes from base.CopyTo and is not rebuilt from the cloned members.
            CopyTo(copy);
            return copy;
        }

        /// <summary>
        /// Creates the bounding box that encompases all child objects.
        /// </summary>
        private void UpdateBoundingBox()
        {
            // With no members the point list is empty, so the resulting box depends only on how
            // CreateFromPoints treats an empty set.
            _bbox = new CollisionBox();
            List<Vector2> points = new List<Vector2>();
            foreach (TrackObject obj in _objects)
            {
                CollisionBox bbox = obj.WorldBoundingBox;
                points.Add(bbox.Min);
                points.Add(bbox.Max);
                points.Add(new Vector2(bbox.Min.X, bbox.Max.Y));
                points.Add(new Vector2(bbox.Max.X, bbox.Min.Y));
            }
            _bbox.CreateFromPoints(points);
        }
    }
}
