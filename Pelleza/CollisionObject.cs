using System;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    /// <summary>
    /// A circle collider: a Position, a Radius around it, and a Velocity, plus a layer and an
    /// arbitrary attached object.
    /// </summary>
    public class CollisionObject
    {
        private Vector2 _velocity;
        private Vector2 _position;
        private float _radius;
        private bool _enabled;
        private int _layer;
        /// <summary>
        /// Holds whatever the owner attaches to this collider, for handlers to read back; it is
        /// never read in this class.
        /// </summary>
        private object _object;
        
        public event CollisionEventDelegate CollisionEvent;

        public CollisionObject()
        {
            _enabled = true;
            _velocity = Vector2.Zero;
            _position = Vector2.Zero;
            // Zero radius by default, so the object has no collision extent until Radius is set.
            _radius = 0.0f;
        }

        public object Object
        {
            get { return _object; }
            set { _object = value; }
        }

        /// <summary>
        /// Layer defaults to 0 and is only stored here; any meaning it has for matching colliders
        /// is left to the caller.
        /// </summary>
        public int Layer
        {
            get { return _layer; }
            set { _layer = value; }
        }

        /// <summary>
        /// Forces collision detection to happen when true.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Position
        /// </summary>
        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// Velocity Vector.
        /// </summary>
        public Vector2 Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        /// <summary>
        /// Circle Bounding volumn. Measured as radius, from the
        /// objects position.
        /// </summary>
        public float Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        /// <summary>
        /// Event handler for collision events. 
        /// Event contains a collision result 
        /// that contains information about the Point of collision, 
        /// the normal, and the distance.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void OnCollision(Object sender, CollisionEventArgs e)
        {
            if (CollisionEvent != null)
                CollisionEvent(sender, e);
        }

        public delegate void CollisionEventDelegate(Object sender, CollisionEventArgs e);
    }
}
