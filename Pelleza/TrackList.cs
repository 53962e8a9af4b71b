/*
 * Singleton holding fixed lists of track names for race and trick modes, plus a difficulty list
 * filled in step with the race tracks.
 */
using System;
using System.Collections.Generic;

namespace Pelleza
{
    public class TrackList
    {
        #region Values
        List<string> _raceTracks = new List<string>();
        List<string> _trickTracks = new List<string>();
        /// <summary>
        /// Parallel to _raceTracks: entry i is the difficulty of race track i, so index 3 (Mind
        /// Flow) is intermediate.
        /// </summary>
        List<string> _difficulty = new List<string>();

        /// <summary>
        /// Created by the static initializer, so Instance normally returns this object.
        /// </summary>
        static TrackList _instance = new TrackList();

        public static TrackList Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TrackList();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The getters return the stored lists themselves, so a change made by any caller is seen
        /// by all callers.
        /// </summary>
        public List<string> RaceModeTracks
        {
            get
            {
                return _raceTracks;
            }
        }

        public List<string> TrickModeTracks
        {
            get
            {
                return _trickTracks;
            }
        }

        public List<string> LevelDifficulties
        {
            get
            {
                return _difficulty;
            }
        }
        #endregion

        #region Creation
        /// <summary>
        /// Private, so the lists are filled once for the single instance; the eight race tracks and
        /// eight difficulties must stay in the same order.
        /// </summary>
        private TrackList()
        {
            _raceTracks.Add("Simple");
            _raceTracks.Add("Square");
            _raceTracks.Add("Calm Driving");
            _raceTracks.Add("Mind Flow");
            _raceTracks.Add("Insane");
            _raceTracks.Add("Zero-G Machine");
            _raceTracks.Add("Contraption");
            _raceTracks.Add("Pits of Doom");

            _difficulty.Add("easy");
            _difficulty.Add("easy");
            _difficulty.Add("easy");
            _difficulty.Add("intermediate");
            _difficulty.Add("intermediate");
            _difficulty.Add("hard");
            _difficulty.Add("hard");
            _difficulty.Add("hard");

            _trickTracks.Add("Half Pipe");
            _trickTracks.Add("Jumps");
        }
        #endregion
    }
}
