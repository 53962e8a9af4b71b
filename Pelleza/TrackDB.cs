/*
 * Loads the list of tracks and their medal times from an XML file when the singleton is first
 * used, answers lookups and grade queries, and stores ghost recordings as binary files, one per
 * track and profile. Instance creates and loads the list on first access. GetTrackInfo matches
 * names exactly and returns null when none matches. Ghost files are read through a binder that
 * limits which types a recording can resolve to.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Pelleza
{
    public class TrackDB
    {
        private static TrackDB _instance = null;
        [Serializable]
        public class TrackInfo
        {
            // There should always be 3 medal times, for Bronze, Silver and Gold. The medal index
            // should then be Pelleza.Medal.
            public string Name;
            public List<string> MedalTimes;
            public TimeSpan GetMedalTime(int i)
            {
                // Medal times are stored as strings and parsed on every call, so each must be in
                // TimeSpan.Parse form such as 00:00:40.
                return TimeSpan.Parse(MedalTimes[i]);
            }
        }
        private List<TrackInfo> _tracks;

        private TrackDB() { }
        public static TrackDB Instance
        {
            get
            {
                // Load runs only on this first access; later calls return the same list.
                if (_instance == null)
                {
                    _instance = new TrackDB();
                    _instance.Load();
                }
                return _instance;
            }
        }

        public List<TrackInfo> Tracks
        {
            get { return _tracks; }
        }

        public TrackInfo GetTrackInfo(string trackName)
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                if (_tracks[i].Name == trackName)
                    return _tracks[i];
            }
            return null;
        }

        public int GetGrade(string trackName, TimeSpan time)
        {
            TrackInfo info = GetTrackInfo(trackName);
            // Returns the index of the first medal time the given time is below. With 00:00:30,
            // 00:00:40 and 00:00:50, a 35 s time returns 1 and a 55 s time falls through to 3; a
            // time equal to a medal time doesn't earn that medal. The track must exist, because
            // info is used without a null check.
            for (int i = 0; i < info.MedalTimes.Count; i++)
            {
                TimeSpan medalTime = TimeSpan.Parse(info.MedalTimes[i]);
                if (time < medalTime)
                    return i;
            }

            // Bad time
            return 3;
        }

        public void Save()
        {
            FileHelper.SaveObjectToXMLFile(_tracks, typeof(List<TrackInfo>), "TrackInfo.xml");
        }
        public void Load()
        {
            _tracks = (List<TrackInfo>) FileHelper.LoadObjectFromXMLFile(typeof(List<TrackInfo>), "TrackInfo.xml");
        }

        #region Ghost Replays

        public GhostData LoadGhostData(string trackName, PlayerProfile profile)
        {
            string filename = GetGhostDataFileName(trackName, profile);

            // Don't attempt to load if doesn't exist
            if (!File.Exists(filename))
                return null;

            // The binder is installed before Deserialize, so every type named in the file passes
            // through it.
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new GhostDataBinder();
            // Opened for shared reading; the finally block closes the stream even when Deserialize
            // or the binder throws.
            Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);

            GhostData data;
            try
            {
                data = (GhostData)formatter.Deserialize(stream);
            }
            finally
            {
                stream.Close();
            }

            return data;
        }

        public void SaveGhostData(GhostData data, string trackName, PlayerProfile profile)
        {
            string filename = GetGhostDataFileName(trackName, profile);

            IFormatter formatter = new BinaryFormatter();
            // FileMode.Create overwrites any earlier recording for this track and profile.
            Stream stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
            formatter.Serialize(stream, data);
            stream.Close();
        }
        private string GetGhostDataFileName(string trackName, PlayerProfile profile)
        {
            // One file per track name and profile id, placed under Content\Recordings in the title
            // location.
            return Path.Combine(StorageContainer.TitleLocation,
                "Content\\Recordings\\" + trackName + "_" + profile.Id + ".rec");
        }

        // Only lets recordings resolve to the game's own data types and plain values
        private sealed class GhostDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, an unknown type comes back as null and raises the same
                // exception as a type that is not allowed.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Unexpected type in recording: " + typeName);
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, so an array of an allowed type is
                // allowed.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                // Delegates are refused before the assembly check, so even delegate types from the
                // game's own assembly are rejected.
                if (typeof(Delegate).IsAssignableFrom(type))
                    return false;
                // A generic type passes only if every type argument passes; its definition is then
                // checked like any other type. For example, List<TimeSpan> passes through the
                // System.Collections.Generic rule below.
                if (type.IsGenericType)
                {
                    foreach (Type arg in type.GetGenericArguments())
                    {
                        if (!IsAllowed(arg))
                            return false;
                    }
                    type = type.GetGenericTypeDefinition();
                }

                // Types from the game's own assembly or the named assemblies are accepted
                // outright.
                string assembly = type.Assembly.GetName().Name;
                if (type.Assembly == typeof(GhostData).Assembly ||
                    assembly == "Unilib" ||
                    assembly == "Microsoft.Xna.Framework" ||
                    assembly == "Microsoft.Xna.Framework.Game")
                    return true;

                // From the core library, only primitives, enums, string, decimal, DateTime,
                // TimeSpan and System.Collections.Generic types pass; types from any other
                // assembly are refused.
                if (type.Assembly == typeof(object).Assembly)
                {
                    return type.IsPrimitive || type.IsEnum ||
                        type == typeof(string) || type == typeof(decimal) ||
                        type == typeof(DateTime) || type == typeof(TimeSpan) ||
                        type.Namespace == "System.Collections.Generic";
                }
                return false;
            }
        }
        #endregion
    }
}
