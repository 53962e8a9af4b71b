/*
 * Holds a player's saved settings: name, key bindings, slot, id and colour indices, play flags,
 * points and best times per track, all as public fields on serializable classes. Track records
 * live in a list that is created on first use. SetTrackRecord finds an entry through
 * GetTrackRecord and appends a new one only when none matches, so names added through it stay
 * unique. The time is then passed to that record's SetTime.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    [Serializable]
    public class PlayerProfile
    {
        [Serializable]
        public class PlayerKeys
        {
            public Keys Throttle;
            public Keys RollUp;
            public Keys RollDown;
            public Keys FlipX;
            public Keys FlipY;
            public Keys Boost;
            public Keys Restart;
        }

        public string Name;
        public PlayerKeys Keyb;
        public int Index;
        public int Id;
        public int ColorIndex;
        public bool IsCurrent;
        public bool Playing;
        public List<PlayerTrackRecord> TrackRecords;
        public int Points;

        public PlayerProfile()
        {
            
        }

        /// <summary>
        /// Creates the key table if it is missing, then overwrites all seven bindings, so any
        /// custom keys are replaced.
        /// </summary>
        public void SetDefaultKeys()
        {
            if (Keyb == null)
                Keyb = new PlayerKeys();

            Keyb.Boost = Keys.LeftShift;
            Keyb.FlipX = Keys.Down;
            Keyb.FlipY = Keys.LeftControl;
            Keyb.RollUp = Keys.Left;
            Keyb.RollDown = Keys.Right;
            Keyb.Throttle = Keys.Up;
            Keyb.Restart = Keys.Enter;
        }

        public void SetTrackRecord(string trackName, TimeSpan time)
        {
            PlayerTrackRecord r = GetTrackRecord(trackName);
            if (r == null)
            {
                r = new PlayerTrackRecord();
                r.TrackName = trackName;
                if (TrackRecords == null)
                    TrackRecords = new List<PlayerTrackRecord>();
                TrackRecords.Add(r);
            }
            r.SetTime(time);
        }

        public PlayerTrackRecord GetTrackRecord(string trackName)
        {
            if (TrackRecords == null)
                return null;
            for (int i = 0; i < TrackRecords.Count; i++)
            {
                // String == compares ordinally, so track names must match exactly, including case.
                if (TrackRecords[i].TrackName == trackName)
                    return TrackRecords[i];
            }
            return null;
        }
    }
}
