using System;
using System.Collections.Generic;

namespace Pelleza
{
    /// <summary>
    /// Race and lap records of one track, as ResultsTable lists them.
    /// </summary>
    public class RaceHighScore
    {
        public static int MaxRaceTimes = 10;
        public static int MaxLapTimes = 10;

        [Serializable]
        public class RaceTime
        {
            public string Name;
            public int PlayerIndex;
            public TimeSpan TotalTime;
            public TimeSpan BestLapTime;
        }

        [Serializable]
        public class LapTime
        {
            public string Name;
            public int PlayerIndex;
            public TimeSpan Time;
        }

        public string TrackName;
        public List<RaceTime> RaceTimes;
        public List<LapTime> LapTimes;
    }
}
