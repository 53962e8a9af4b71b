/*
 * Defines a kill zone as a box on the track. It is built from two corners or from a saved trigger
 * record, and its size can be read or changed in place.
 */
using System.Linq;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class KillTrigger : TrackObject
    {
        public Vector2 Size
        {
            get { return new Vector2(_bbox.Width, _bbox.Height); }
            set
            {
                float w = _bbox.Width;
                float h = _bbox.Height;
                _bbox.Inflate(value.X - w, value.Y - h);
            }
        }

        /// <summary>
        /// Reuses the corner constructor, then copies the layer, which that constructor leaves
        /// unset.
        /// </summary>
        public KillTrigger(TrackData.Trigger data)
            : this(data.Min, data.Max)
        {
            Layer = data.Layer;
        }

        public KillTrigger(Vector2 min, Vector2 max)
        {
            _bbox = new CollisionBox(min, max);
        }
    }
}
