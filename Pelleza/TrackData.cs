/*
 * Holds a track as plain public-field data, with nested record types marked serializable, and
 * converts a live Track into that form. Triggers of every kind share one Trigger record, told
 * apart by an integer Type and a Vector4 Attribute. The Track constructor copies the global
 * settings and rebuilds each layer. It then walks the track's objects, turning sections,
 * checkpoints, layer, gravity and kill triggers, and sprites into records, and finally sorts
 * checkpoints by Index. The parameterless constructor only sets background defaults and leaves
 * every list null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class TrackData
    {
        [Serializable]
        public class Layer
        {
            public string Name;
            public float Depth;
            public bool Visible;
        }

        [Serializable]
        public class Section
        {
            public List<Vector2> Verts;
            public List<int> Types;
            public List<int> Layers;
        }

        [Serializable]
        public class Checkpoint
        {
            public Vector2 Point1;
            public Vector2 Point2;
            public int Index;
            public int Layer;
            public Vector2 SpawnPoint;
            /// <summary>
            /// Spawn directions default to 1 on each axis; AddCheckpoint overwrites both with the
            /// checkpoint's own values.
            /// </summary>
            public int SpawnDirX = 1;
            public int SpawnDirY = 1;
            public bool IsGoal;
        }

        [Serializable]
        public class Trigger
        {
            public Vector2 Min;
            public Vector2 Max;
            public int Type;
            /// <summary>
            /// The meaning depends on Type: a layer change keeps the target layer index in X, a
            /// gravity change keeps gravity in X and Y, and a kill trigger leaves all four at zero.
            /// </summary>
            public Vector4 Attribute;
            public int Layer;
        }

        [Serializable]
        public class Powerup
        {
            public Vector2 Position;
            public int Type;
            public int Layer;
        }

        [Serializable]
        public class Sprite
        {
            public Vector2 Position;
            public float Rotation;
            public Vector2 Size;
            public int Layer;

            public string TextureName;

            public float MoveSpeed;
            public float RotationSpeed;
            public int LoopingType;

            public List<Vector2> PositionTrack;

            public int NumFrames;
            public int FrameWidth, FrameHeight;
            public float TimePerFrame;
        }


        public string Name;
        public int Scheme;
        public int NumLaps;
        public int Width, Height;
        public bool WrapX, WrapY;

        public Vector2 PlayerStartPoint;
        public Vector2 PlayerStartDir;

        public string BackgroundTexture;
        public int BackgroundTextureWidth;
        public int BackgroundTextureHeight;

        public List<Section> Sections;
        public List<Checkpoint> Checkpoints;
        public List<Trigger> Triggers;
        public List<Powerup> Powerups;
        public List<Sprite> Sprites;
        public List<Layer> Layers;
        public List<TimeSpan> TargetTimes;

        /// <summary>
        /// BackgroundTexture has no initializer and starts null, so these defaults are always set
        /// here; anything that assigns the fields afterwards replaces them.
        /// </summary>
        public TrackData()
        {
            if (BackgroundTexture == "" || BackgroundTexture == null)
            {
                BackgroundTexture = "track_background";
                BackgroundTextureWidth = 512;
                BackgroundTextureHeight = 512;
            }
        }

        /// <summary>
        /// Builds fresh lists for every collection, so the record holds its own copies rather than
        /// the track's lists.
        /// </summary>
        public TrackData(Track track)
        {
            Scheme = track.Scheme;
            NumLaps = track.NumLaps;

            Width = track.Width;
            Height = track.Height;
            WrapX = track.WrapX;
            WrapY = track.WrapY;

            PlayerStartPoint = track.PlayerStartPoint;

            BackgroundTexture = track.BackgroundTexture;
            BackgroundTextureWidth = track.BackgroundTextureWidth;
            BackgroundTextureHeight = track.BackgroundTextureHeight;

            Sections = new List<Section>();
            Checkpoints = new List<Checkpoint>();
            Triggers = new List<Trigger>();
            Powerups = new List<Powerup>();
            Sprites = new List<Sprite>();
            Layers = new List<Layer>();
            
            // Layers are copied in the track's order, keeping name, depth and visibility.
            Layer td;
            foreach (Track.Layer l in track.Layers)
            {
                td = new Layer();
                td.Name = l.Name;
                td.Depth = l.Depth;
                td.Visible = l.Visible;
                Layers.Add(td);
            }

            LayerTrigger lt;
            Trigger t;
            GravityTrigger g;
            Trigger g2;
            Trigger k;
            TrackSprite ts;
            Sprite s;
            foreach (TrackObject to in track.Objects)
            {
                // Types are matched exactly, so a subclass of one of these types, or any other
                // object type, is skipped and not saved.
                if (to.GetType() == typeof(TrackSection))
                    AddSection((TrackSection)to);
                else if (to.GetType() == typeof(Pelleza.Checkpoint))
                    AddCheckpoint((Pelleza.Checkpoint)to);
                else if (to.GetType() == typeof(LayerTrigger))
                {
                    lt = (LayerTrigger)to;
                    t = new Trigger();
                    t.Type = (int)Track.TriggerTypes.LayerChange;
                    // Only X carries data here; Y, Z and W stay zero from the Vector4 default. The
                    // trigger's box is taken straight from its two points.
                    t.Attribute.X = lt.LayerIndex;
                    t.Min = lt.Point1;
                    t.Max = lt.Point2;
                    t.Layer = lt.Layer;
                    Triggers.Add(t);
                }
                else if (to.GetType() == typeof(GravityTrigger))
                {
                    g = to as GravityTrigger;
                    g2 = new Trigger();
                    // Gravity and kill triggers take their box from the world bounding box rather
                    // than from stored points.
                    g2.Min = to.WorldBoundingBox.Min;
                    g2.Max = to.WorldBoundingBox.Max;
                    g2.Type = (int)Track.TriggerTypes.GravityChange;
                    g2.Layer = to.Layer;
                    // Gravity goes into X and Y; Z and W are written as zero.
                    g2.Attribute = new Vector4(g.Gravity.X, g.Gravity.Y, 0, 0);
                    Triggers.Add(g2);
                }
                else if (to.GetType() == typeof(KillTrigger))
                {
                    // A kill trigger stores only its box and layer; Attribute keeps its zero
                    // default.
                    k = new Trigger();
                    k.Type = (int)Track.TriggerTypes.Kill;
                    k.Min = to.WorldBoundingBox.Min;
                    k.Max = to.WorldBoundingBox.Max;
                    k.Layer = to.Layer;
                    Triggers.Add(k);
                }
                else if (to.GetType() == typeof(TrackSprite))
                {
                    ts = to as TrackSprite;
                    s = new Sprite();
                    s.Layer = ts.Layer;
                    s.MoveSpeed = ts.MoveSpeed;
                    s.Position = ts.Position;
                    // Copied into a new list so later edits to the sprite's path do not change
                    // this record; Vector2 is a value type, so the points are independent too.
                    s.PositionTrack = new List<Vector2>(ts.PositionTrack);
                    s.Rotation = ts.Rotation;
                    s.RotationSpeed = ts.RotationSpeed;
                    s.Size = ts.Size;
                    s.TextureName = ts.TextureName;
                    // The looping mode is stored as its integer enum value.
                    s.LoopingType = (int)ts.LoopingType;
                    s.NumFrames = ts.NumFrames;
                    s.TimePerFrame = ts.TimePerFrame;
                    s.FrameWidth = ts.FrameWidth;
                    s.FrameHeight = ts.FrameHeight;
                    Sprites.Add(s);
                }
            }
            
            // Target times are copied into a new list in the same way.
            TargetTimes = new List<TimeSpan>(track.TargetTimes);
            // Sorting by Index makes the saved order follow checkpoint numbering, not the order
            // objects were placed in; List.Sort is not stable, so checkpoints with equal indexes
            // may come out in any order.
            Checkpoints.Sort(CheckpointSorter);
        }

        /// <summary>
        /// Orders checkpoints by ascending Index; for indexes 2, 0, 1 the result is 0, 1, 2.
        /// </summary>
        public static int CheckpointSorter(Checkpoint a, Checkpoint b)
        {
            return a.Index.CompareTo(b.Index);
        }

        /// <summary>
        /// Copies the vertex, type and layer lists into new lists so the saved section shares no
        /// list with the live section.
        /// </summary>
        private void AddSection(TrackSection s)
        {
            Section td = new Section();
            td.Verts = new List<Vector2>(s.Verts);
            td.Types = new List<int>(s.Types);
            td.Layers = new List<int>(s.Layers);
            Sections.Add(td);
        }

        /// <summary>
        /// Copies every checkpoint field, including both spawn directions, which replace the
        /// record's default of 1.
        /// </summary>
        private void AddCheckpoint(Pelleza.Checkpoint c)
        {
            TrackData.Checkpoint td = new TrackData.Checkpoint();
            td.Point1 = c.Point1;
            td.Point2 = c.Point2;
            td.Index = c.Index;
            td.Layer = c.Layer;
            td.SpawnDirX = c.SpawnDirX;
            td.SpawnDirY = c.SpawnDirY;
            td.SpawnPoint = c.SpawnPoint;
            td.IsGoal = c.IsGoal;
            Checkpoints.Add(td);
        }   

    }
}
