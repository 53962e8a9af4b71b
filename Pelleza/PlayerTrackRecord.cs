/*
 * Stores a track time as text so XmlSerializer can write it; SetTime and GetTime convert it with
 * TimeSpan.ToString and TimeSpan.Parse.
 */
using System;
using System.Xml.Serialization;

namespace Pelleza {
	[Serializable]
	public class PlayerTrackRecord {
		public String Time;
		public String TrackName;

		public void SetTime(TimeSpan time) {
			Time = time.ToString();
		}

		public TimeSpan GetTime() {
			return TimeSpan.Parse(Time);
		}
	}
}
