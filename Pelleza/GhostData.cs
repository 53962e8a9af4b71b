/*
 * Recorded ghost run: a list of input samples read through a cursor, plus a color index, a track
 * name and vehicle sync data.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Pelleza
{
    [System.Serializable]
    public class GhostData
    {
        /// <summary>
        /// Not serialized, so a loaded ghost starts at sample 0.
        /// </summary>
        [System.NonSerialized]
        int Position;

        public List<InputSample> Inputs;
        public int ColorIndex;
        public string TrackName;
        public VehicleSyncData SyncData;

        public void CopyTo(GhostData other)
        {
            other.Inputs = new List<InputSample>(Inputs);
            other.ColorIndex = ColorIndex;
            other.TrackName = TrackName;
            other.SyncData = new VehicleSyncData();
            SyncData.CopyTo(other.SyncData);
        }

        /// <summary>
        /// Stops at the last sample, so with 3 inputs the cursor goes 0, 1, 2, 2; an empty list
        /// leaves it at -1.
        /// </summary>
        public void Advance()
        {
            Position++;
            if (Position >= Inputs.Count)
            {
                Position = Inputs.Count - 1;
            }
        }

        public void Reset()
        {
            Position = 0;
        }

        public InputSample GetCurrentInput()
        {
            return Inputs[Position];
        }
    }
}
