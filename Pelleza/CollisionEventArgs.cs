/*
 * Event data that carries the object involved in a collision, fixed at construction and read-only
 * afterwards.
 */
using System;


namespace Pelleza
{
    public class CollisionEventArgs : EventArgs
    {
        private object _object;

        public CollisionEventArgs(object obj)
        {
            _object = obj;
        }

        public object Object
        {
            get { return _object; }
        }
    }
}
