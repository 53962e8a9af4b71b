/*
 * Holds the single shared race track: its size, wrap flags, laps, background, layers, target times
 * and every object placed on it. Load deserializes a TrackData and UpdateFromData rebuilds the
 * track from it; Save builds a TrackData from the current track. Objects go through AddObject and
 * RemoveObject, which also keep the Sections and Checkpoints lists in step with Objects and call
 * the object's register hooks. Objects refer to layers by index into Layers. Registered listeners
 * hear OnTrackChanged after a load or an edit, and Update passes the game time to every object
 * each frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class Track
    {
        /// <summary>
        /// Layers are addressed by their index in _layers; a TrackObject's Layer value is that
        /// index.
        /// </summary>
        public class Layer
        {
            public string Name;
            public bool Visible;
            public float Depth;
        };
        public static int MaxSectionTypes = 7;
        public static int MaxSectionLayers = 3;
        private int _width = 1000;
        private int _height = 1000;
        private int _numLaps = 3;
        private int _scheme = 0;
        private int _numCheckpoints = 0;
        private bool _wrapX = true;
        private bool _wrapY = false;
        private Vector2 _playerStartPoint;
        /// <summary>
        /// Largest distance between two points that still counts as the same point when sections
        /// are joined; the comparison is strict.
        /// </summary>
        private float _weldThreshold = 0.001f;
        private string _name = "Track";

        // Background stuff
        private string _backgroundTexture = "track_background";
        private int _backgroundTextureWidth = 512;
        private int _backgroundTextureHeight = 512;

        // Track sections
        private List<TrackSection> _sections = new List<TrackSection>();

        // Track objects
        private List<TrackObject> _objects = new List<TrackObject>();

        // Track checkpoints
        private List<Checkpoint> _checkpoints = new List<Checkpoint>();

        /// <summary>
        /// Not cleared by a load, so listeners stay attached across track reloads.
        /// </summary>
        private List<ITrackListener> _listeners = new List<ITrackListener>();
        /// <summary>
        /// TimeSpan.Zero means the race has not started, which RaceStarted relies on.
        /// </summary>
        private TimeSpan _raceStartTime = TimeSpan.Zero;

        // Track layers
        private List<Layer> _layers = new List<Layer>();

        /// <summary>
        /// Replaced on load; an empty or missing list in the data becomes three, two and one
        /// minute.
        /// </summary>
        private List<TimeSpan> _targetTimes = new List<TimeSpan>();

        private static Track _instance = null;
        public static Track Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Track();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Counts only non-goal checkpoints and is set only in UpdateFromData; for four loaded
        /// checkpoints with one goal it is 3.
        /// </summary>
        public int NumCheckpoints
        {
            get { return _numCheckpoints; }
        }

        /// <summary>
        /// A new track always starts with one visible layer, "Layer0", at depth 0.
        /// </summary>
        private Track()
        {
            AddLayer("Layer0");
        }

        /// <summary>
        /// Unregisters the current objects, then swaps in a fresh track; Instance returns the new
        /// one, and listeners are not carried over to it.
        /// </summary>
        public void CreateNew()
        {
            foreach (TrackObject obj in _objects)
            {
                obj.OnUnregister();
            }
            _instance = new Track();
        }

        #region Properties

        public List<Layer> Layers
        {
            get { return _layers; }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside Layers.
        /// </summary>
        public float GetLayerDepth(int layer)
        {
            return _layers[layer].Depth;
        }

        public TimeSpan RaceStartTime
        {
            get { return _raceStartTime; }
            set { _raceStartTime = value; }
        }

        public bool RaceStarted
        {
            get { return _raceStartTime != TimeSpan.Zero; }
        }

        public string BackgroundTexture
        {
            get { return _backgroundTexture; }
            set { _backgroundTexture = value; }
        }

        public int BackgroundTextureWidth
        {
            get { return _backgroundTextureWidth; }
            set { _backgroundTextureWidth = value; }
        }

        public int BackgroundTextureHeight
        {
            get { return _backgroundTextureHeight; }
            set { _backgroundTextureHeight = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public Vector2 PlayerStartPoint
        {
            get { return _playerStartPoint; }
            set { _playerStartPoint = value; }
        }

        public int NumLaps
        {
            get { return _numLaps; }
            set { _numLaps = value; }
        }

        public int Scheme
        {
            get { return _scheme; }
            set { _scheme = value; }
        }

        public bool WrapX
        {
            get { return _wrapX; }
            set { _wrapX = value; }
        }

        public bool WrapY
        {
            get { return _wrapY; }
            set { _wrapY = value; }
        }

        public float WeldThreshold
        {
            get { return _weldThreshold; }
            set { _weldThreshold = value; }
        }

        public List<TrackSection> Sections
        {
            get { return _sections; }
        }

        public List<Checkpoint> Checkpoints
        {
            get { return _checkpoints; }
        }
        public List<TrackObject> Objects
        {
            get { return _objects; }
        }
        public List<TimeSpan> TargetTimes
        {
            get { return _targetTimes; }
        }
        #endregion

        #region Layers

        /// <summary>
        /// Depth is left at its default of 0.
        /// </summary>
        public void AddLayer(string name)
        {
            Layer layer = new Layer();
            layer.Name = name;
            layer.Visible = true;

            _layers.Add(layer);
        }

        /// <summary>
        /// Removes the layer's objects through RemoveObject so they are unregistered and dropped
        /// from Sections and Checkpoints too; they are gathered first because _objects cannot
        /// change while it is being iterated. Removing layer 1 of layers 0, 1 and 2 deletes the
        /// objects on 1 and moves objects on 2 to 1.
        /// </summary>
        public void RemoveLayer(int index)
        {
            List<TrackObject> objectsToRemove = new List<TrackObject>();

            foreach (TrackObject obj in _objects)
            {
                if (obj.Layer == index)
                {
                    objectsToRemove.Add(obj);
                }
            }

            foreach (TrackObject obj in objectsToRemove)
            {
                RemoveObject(obj);
            }

            // Later layers move down one index, and so do the objects on them.
            foreach (TrackObject obj in _objects)
            {
                if (obj.Layer > index)
                {
                    obj.Layer--;
                }
            }

            // The layer is removed last, so the indices compared above still match the old
            // numbering.
            _layers.RemoveAt(index);
        }

        #endregion

        /// <summary>
        /// Adds to Objects and calls OnRegister before filing the object in its type-specific list.
        /// </summary>
        public void AddObject(TrackObject obj)
        {
            _objects.Add(obj);
            obj.OnRegister();

            // The exact runtime type is compared, so a subclass of Checkpoint or TrackSection is
            // kept only in Objects.
            if (obj.GetType() == typeof(Checkpoint))
            {
                Checkpoints.Add((Checkpoint)obj);
            }
            else if (obj.GetType() == typeof(TrackSection))
            {
                Sections.Add((TrackSection)obj);
            }
        }

        /// <summary>
        /// Calls OnUnregister and removes the object from Objects and, by its exact type, from
        /// Sections or Checkpoints.
        /// </summary>
        public void RemoveObject(TrackObject obj)
        {
            _objects.Remove(obj);
            obj.OnUnregister();

            if (obj.GetType() == typeof(TrackSection))
            {
                Sections.Remove((TrackSection)obj);
            }
            else if (obj.GetType() == typeof(Checkpoint))
            {
                Checkpoints.Remove((Checkpoint)obj);
            }
        }

        /// <summary>
        /// Closing the reader also closes the passed file stream.
        /// </summary>
        public void Load(FileStream fs)
        {
            StreamReader sr = new StreamReader(fs);
            XmlSerializer serializer = new XmlSerializer(typeof(TrackData));
            TrackData data = (TrackData)serializer.Deserialize(sr.BaseStream);
            sr.Close();
            UpdateFromData(data);
            // Reset after the rebuild so a loaded track always begins with no race started.
            _raceStartTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Stored in the track data as plain ints in declaration order (0, 1, 2), so reordering
        /// these changes how saved triggers are read.
        /// </summary>
        public enum TriggerTypes
        {
            LayerChange,
            GravityChange,
            Kill,
        }

        /// <summary>
        /// Replaces the whole track from the data in a fixed order: old objects are unregistered,
        /// lists cleared, scalars and layers copied, then sections, checkpoints, triggers and
        /// sprites are added through AddObject, and listeners are told last. Name and WeldThreshold
        /// are not read from the data and keep their current values.
        /// </summary>
        private void UpdateFromData(TrackData data)
        {
            // Unregistering must happen before Objects is cleared, or the old objects would lose
            // their OnUnregister call.
            foreach (TrackObject obj in _objects)
            {
                obj.OnUnregister();
            }

            _layers.Clear();
            Objects.Clear();
            Sections.Clear();
            Checkpoints.Clear();

            _width = data.Width;
            _height = data.Height;
            _numLaps = data.NumLaps;
            _scheme = data.Scheme;
            _wrapX = data.WrapX;
            _wrapY = data.WrapY;
            _playerStartPoint = data.PlayerStartPoint;
            _backgroundTexture = data.BackgroundTexture;
            _backgroundTextureWidth =  data.BackgroundTextureWidth;
            _backgroundTextureHeight = data.BackgroundTextureHeight;

            foreach (TrackData.Layer l in data.Layers)
            {
                Track.Layer layer = new Layer();
                layer.Name = l.Name;
                layer.Depth = l.Depth;
                layer.Visible = l.Visible;
                _layers.Add(layer);
            }

            if (data.TargetTimes == null || data.TargetTimes.Count == 0)
            {
                _targetTimes = new List<TimeSpan>();
                _targetTimes.Add(TimeSpan.FromMinutes(3));
                _targetTimes.Add(TimeSpan.FromMinutes(2));
                _targetTimes.Add(TimeSpan.FromMinutes(1));
            }
            else
            {
                _targetTimes = new List<TimeSpan>(data.TargetTimes);
            }

            foreach (TrackData.Section sec in data.Sections)
            {
                TrackSection section = new TrackSection(sec);
                AddObject(section);
            }

            // The count is rebuilt from scratch so it matches only the checkpoints in this data.
            _numCheckpoints = 0;
            foreach (TrackData.Checkpoint chk in data.Checkpoints)
            {
                Checkpoint checkpoint = new Checkpoint(chk);
                AddObject(checkpoint);
                if (!chk.IsGoal)
                {
                    _numCheckpoints++;
                }
            }

            // Each trigger's int Type picks the trigger class from TriggerTypes.
            foreach (TrackData.Trigger trg in data.Triggers)
            {
                if (trg.Type == (int)TriggerTypes.GravityChange)
                {
                    GravityTrigger gt = new GravityTrigger(trg);
                    AddObject(gt);

                }
                else if (trg.Type == (int)TriggerTypes.LayerChange)
                {
                    LayerTrigger lt = new LayerTrigger(trg);
                    AddObject(lt);
                }
                else if (trg.Type == (int)TriggerTypes.Kill)
                {
                    KillTrigger kt = new KillTrigger(trg);
                    AddObject(kt);
                }
                else
                {
                    // An unknown type stops the load with sections and checkpoints already added
                    // and no listener notified.
                    throw new Exception("Unknown Trigger type!");
                }

                
            }

            foreach (TrackData.Sprite spr in data.Sprites)
            {
                TrackSprite sprite = new TrackSprite(spr);
                AddObject(sprite);
            }

            // notify all listeners that we have reloaded the track
            foreach (ITrackListener listener in _listeners)
            {
                listener.OnTrackChanged();
            }
        }

        /// <summary>
        /// TrackData is built from this track's current state; closing the writer also closes the
        /// passed file stream.
        /// </summary>
        public void Save(System.IO.FileStream fs)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TrackData));
            StreamWriter sw = new StreamWriter(fs);

            TrackData data = new TrackData(this);
            serializer.Serialize(sw, data);
            sw.Close();
        }

        /// <summary>
        /// Adds a polyline of vertices on one layer, either appended to a section whose last vertex
        /// meets the first new vertex or as a new section, then joins a section whose first vertex
        /// meets the new last vertex. Needs at least two vertices; the caller's list loses its
        /// first vertex when it is appended.
        /// </summary>
        public void AddSection(List<Vector2> vertices, int type, int layer)
        {
            // Although named by start point, this looks for a section that ends at vertices[0].
            TrackSection section = FindSectionByStartPoint(vertices[0], layer);

            if (section != null)
            {
                // Add new types
                for (int i = 1; i < vertices.Count; i++)
                {
                    // One type and layer per new segment: 4 new vertices add 3 entries, and after
                    // the shared first vertex is dropped, 3 vertices, so a 3-vertex, 2-type
                    // section becomes 6 vertices with 5 types.
                    section.Types.Add(type);
                    section.Layers.Add(layer);
                }

                // Remove the repeated vertice
                vertices.RemoveAt(0);

                // Add new verts
                section.Verts.AddRange(vertices);
            }
            else
            {
                // Add new section
                section = new TrackSection(vertices);
                // Registered before its types are filled in; the types are added straight after.
                AddObject(section);

                // Make sure there is a type for every vert
                for (int i = 1; i < vertices.Count; i++)
                {
                    section.Types.Add(type);
                    section.Layers.Add(layer);
                }
            }

            // Looks for a section that starts where this one now ends.
            TrackSection endsection = FindSectionByEndPoint(vertices[vertices.Count - 1], layer);
            // The section's last vertex coincides with endsection's first vertex, so one copy is
            // dropped. For example, 4 verts with 3 types joined to 3 verts with 2 types gives 6
            // verts with 5 types, which keeps one type per segment. A section whose end meets its
            // own start is a closed loop and is left as it is.
            if (endsection != null && endsection != section)
            {
                // Remove last section vert
                section.Verts.RemoveAt(section.Verts.Count - 1);

                // Add new verts
                section.Verts.AddRange(endsection.Verts);

                // Must add new types
                section.Types.AddRange(endsection.Types);
                // Layers gets the same entries as Types, keeping one per segment in both lists.
                section.Layers.AddRange(endsection.Layers);

                // Remove endsection
                RemoveObject(endsection);
            }

            // Update section
            section.Update();
        }

        /// <summary>
        /// Numbers the checkpoint by how many checkpoints exist, so the first gets 0. It is added
        /// to the lists directly, without going through AddObject.
        /// </summary>
        public void AddCheckpoint(Vector2 startPoint, Vector2 endPoint)
        {
            Checkpoint checkpoint = new Checkpoint(startPoint, endPoint, _checkpoints.Count);
            _checkpoints.Add(checkpoint);
            _objects.Add(checkpoint);
        }

        /// <summary>
        /// Each listener is told the whole track changed, whichever section is passed.
        /// </summary>
        public void UpdateSection(TrackSection section)
        {
            foreach (ITrackListener listener in _listeners)
            {
                listener.OnTrackChanged();
            }
        }

        public void UpdateObject(TrackObject obj)
        {
            foreach (ITrackListener listener in _listeners)
            {
                listener.OnTrackChanged();
            }
        }

        /// <summary>
        /// A listener already present is not added again, so it is notified once per change.
        /// </summary>
        public void AddListener(ITrackListener listener)
        {
            if (!_listeners.Contains(listener))
            {
                _listeners.Add(listener);
            }
        }

        /// <summary>
        /// Objects are updated in the order they were added.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            foreach (TrackObject obj in _objects)
            {
                obj.Update(gameTime);
            }
        }

        private TrackSection FindSectionByEndPoint(Vector2 endPos, int layer)
        {
            return FindJoiningSection(endPos, true, layer);
        }

        private TrackSection FindSectionByStartPoint(Vector2 startPos, int layer)
        {
            return FindJoiningSection(startPos, false, layer);
        }

        /// <summary>
        /// When fromBegin is false this compares against a section's last vertex, so a new start
        /// point joins onto an existing end. Types and Layers hold one entry per segment, which is
        /// why the last segment's layer is at Verts.Count - 2; only a segment on the same layer
        /// joins. With the default threshold of 0.001, points (10,5) and (10.0005,5) are 0.0005
        /// apart and join.
        /// </summary>
        private TrackSection FindJoiningSection(Vector2 pos, bool fromBegin, int layer)
        {
            foreach (TrackSection section in Sections)
            {
                int secLayer;
                Vector2 secPos;
                if (fromBegin == false)
                {
                    secLayer = section.Layers[section.Verts.Count - 2];
                    secPos = section.Verts[section.Verts.Count - 1];
                }
                else
                {
                    secLayer = section.Layers[0];
                    secPos = section.Verts[0];
                }

                Vector2 delta = pos - secPos;

                // The first matching section in Sections order is returned, even if another also
                // lies within the threshold.
                if (delta.Length() < _weldThreshold && secLayer == layer)
                {
                    return section;
                }
            }
            return null;
        }
    }
}
