using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    /// <summary>
    /// TrackObject represents an object that can be placed in a track.
    /// This object has two purposes: first it represents the object in the
    /// game world and is used by the track system. Second, it can be
    /// serialized or deserialized as part of a track file, and it can also
    /// be constructed from track data.
    /// </summary>
    public abstract class TrackObject
    {
        protected CollisionBox _bbox;
        protected int _layer;  

        public int Layer
        {
            get { return _layer; }
            set { _layer = value; }
        }

        /// <summary>
        /// Returns the object's own box, not a copy, so callers see later moves.
        /// </summary>
        public CollisionBox WorldBoundingBox { get { return _bbox; } }

        /// <summary>
        /// Move an object by some delta.
        /// </summary>
        /// <param name="Delta"></param>
        public virtual void Move(Vector2 Delta)
        {
            _bbox.Move(Delta);
        }

        /// <summary>
        /// Centers an object at the provided world position.
        /// </summary>
        /// <param name="Position"></param>
        public void SetCenterPosition(Vector2 Position)
        {
            // Moves by the gap between the box center and the target, so the move goes through the
            // virtual Move and any overriding subclass keeps its points in step.
            Vector2 delta = Position - _bbox.GetCenter();
            Move(delta);
        }

        /// <summary>
        /// Test if the position, probably the mouse cursor, intersects the object.
        /// </summary>
        /// <param name="Position"></param>
        /// <returns></returns>
        public virtual bool Pick(Vector2 Position)
        {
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

        public virtual void OnRegister()
        {
        }

        public virtual void OnUnregister()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Copies only the layer and a fresh box from Min and Max, so the copy never shares a box
        /// with the original.
        /// </summary>
        public virtual void CopyTo(TrackObject copy)
        {
            copy._layer = _layer;
            copy._bbox = new CollisionBox(_bbox.Min, _bbox.Max);
        }

        /// <summary>
        /// The base returns null; callers such as CompositeObject.CopyTo skip null results.
        /// </summary>
        public virtual TrackObject Clone()
        {
            return null;
        }
    }
}
