/*
 * Ribbon keeps a trail of nodes, with the newest at the head of a linked list, each holding a
 * position and a unit direction. Update caps the trail at 30 nodes. Fade lowers the cap by one for
 * each accepted node until the trail empties. After each accepted node, the clipping box is
 * rebuilt from all nodes, and Draw passes the ribbon to the renderer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class Ribbon : IRenderable
    {
        public class RibbonPart
        {
            public Vector2 Direction;
            public Vector3 Position;

            public RibbonPart(Vector2 pos, Vector2 dir)
            {
                Position = new Vector3(pos.X, pos.Y, 0);
                Direction = dir;
            }
        }

        CollisionBox _bbox;
        private LinkedList<RibbonPart> _parts = new LinkedList<RibbonPart>();
        
        /// <summary>
        /// _oldPosition is the last accepted position; _empty means the next update only records a
        /// position and adds no node.
        /// </summary>
        private Vector2 _oldPosition;
        private float _radius = 6;
        private bool _empty = true;
        private Vector4 _color = new Vector4(1, 1, 1, 0.7f);

        private int _maxNodes;
        private bool _fade;

        public Ribbon()
        {
            _bbox = new CollisionBox();
        }

        public float Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        public Vector2 Position
        {
            get
            {
                return _oldPosition;
            }
        }

        /// <summary>
        /// Only the nodes are shifted; _oldPosition and the clipping box keep their previous
        /// values.
        /// </summary>
        public void Move(Vector2 delta)
        {
            Vector3 delta3D = new Vector3(delta.X, delta.Y, 0);
            foreach (RibbonPart part in _parts)
            {
                part.Position += delta3D;
            }
        }

        public Vector4 Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        /// <summary>
        /// The clipping box is not cleared, so it keeps the bounds from before the reset.
        /// </summary>
        public void Reset()
        {
            _parts.Clear();
            _empty = true;
        }

        public LinkedList<RibbonPart> Nodes
        {
            get
            {
                return _parts;
            }
        }

        public void Update(Vector2 position, Vector2 dir)
        {
            _maxNodes = 30;
            _fade = false;
            DoUpdate(position, dir);
        }

        public void Fade(Vector2 position, Vector2 dir)
        {
            _fade = true;
            DoUpdate(position, dir);
        }

        /// <summary>
        /// The first call after an empty state stores the position and returns without adding a
        /// node.
        /// </summary>
        private void DoUpdate(Vector2 position, Vector2 dir)
        {
            if (_empty)
            {
                _oldPosition = position;
                _empty = false;
                return;
            }

            // Updates where the movement plus direction is shorter than 0.1 are dropped, so a
            // resting ribbon does not pile up nodes.
            Vector2 d = position - _oldPosition + dir;
            if (d.Length() < 0.1f)
                return;

            // Example: starting from a cap of 30, each accepted Fade call lowers it to 29, 28 and
            // so on. At 0, _empty is set, and the trimming loop below removes every node.
            if (_fade) {
                _maxNodes--;
                if (_maxNodes <= 0) {
                    _maxNodes = 0;
                    _empty = true;
                }
            }

            d.Normalize();
            _parts.AddFirst(new RibbonPart(position, d));
            _oldPosition = position;

            while (_parts.Count > _maxNodes)
            {
                _parts.RemoveLast();
            }

            var head = _parts.First;
            // An empty list means nothing is left to bound, so the previous clipping box is kept.
            if (head == null)
                return;

            var tail = _parts.Last;

            // The clipping box spans every node, so nodes bending outside the range between head
            // and tail are covered too.
            Vector3 min = Vector3.Min(head.Value.Position, tail.Value.Position);
            Vector3 max = Vector3.Max(head.Value.Position, tail.Value.Position);
            foreach (RibbonPart part in _parts)
            {
                min = Vector3.Min(min, part.Position);
                max = Vector3.Max(max, part.Position);
            }

            _bbox = new CollisionBox(new Vector2(min.X, min.Y),
                                     new Vector2(max.X, max.Y));
        }

        #region IRenderable Members

        /// <summary>
        /// Every ribbon reports depth 0.
        /// </summary>
        public float Depth
        {
            get { return 0; }
        }

        public CollisionBox WorldClippingBox
        {
            get { return _bbox; }
        }

        public void Draw(IRenderer renderer)
        {
            renderer.DrawRibbon(this);
        }

        #endregion
    }
}
