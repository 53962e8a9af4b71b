/*
 * Checks ghost playback, in-memory copies of a recording, and the recording files that TrackDB
 * writes to and reads from the Recordings folder. Playback keeps a cursor over Inputs that Advance
 * moves forward and Reset rewinds. A save for a track and profile writes one .rec file, and
 * loading it rebuilds a GhostData with the same values. Loading a file whose serialized object is
 * of another type must throw SerializationException. Dispose calls GameDriver.ResetData, which
 * deletes every .rec file, so a recording saved in one test does not reach the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Xunit;

namespace Pelleza.Tests
{
    /// <summary>
    /// Ghost playback, and the recordings TrackDB writes and reads under Content\Recordings.
    /// </summary>
    public class GhostRecordingTests : IDisposable
    {
        /// <summary>
        /// With Id 2 the file name is built from the track and the id, giving "Jumps_2.rec" as the
        /// save test asserts.
        /// </summary>
        readonly PlayerProfile _profile = new PlayerProfile { Id = 2 };

        public void Dispose()
        {
            GameDriver.ResetData();
        }

        /// <summary>
        /// Each sample sets different fields, so comparing the Text strings covers throttle, roll,
        /// boost and both flips.
        /// </summary>
        static GhostData Recording()
        {
            GhostData data = new GhostData();
            data.Inputs = new List<InputSample>
            {
                new InputSample { Throttle = 1 },
                new InputSample { Roll = -1, UseBoost = true },
                new InputSample { FlipX = true, FlipY = true },
            };
            data.ColorIndex = 2;
            data.TrackName = "Jumps";
            data.SyncData = new VehicleSyncData();
            data.SyncData.Data = new List<Vector2> { new Vector2(-1726, -86), new Vector2(-1726.5f, -85), new Vector2(0, -600) };
            return data;
        }

        /// <summary>
        /// Loaded samples are separate objects, so they are compared through their field values
        /// joined into one string.
        /// </summary>
        static string Text(InputSample sample)
        {
            return sample.Throttle + " " + sample.Roll + " " + sample.FlipX + " " + sample.FlipY + " " + sample.UseBoost;
        }

        [Fact]
        public void PlaybackStopsAtTheLastSampleAndCopiesKeepTheirOwnLists()
        {
            GhostData data = Recording();
            for (int i = 1; i < 6; i++)
            {
                data.Advance();
                // Worked trace: i = 1 gives Inputs[1], i = 2 gives Inputs[2], and i = 3 to 5 give
                // Inputs[Math.Min(i, 2)] = Inputs[2], so advancing past the end stays on the last
                // sample.
                Assert.Same(data.Inputs[Math.Min(i, 2)], data.GetCurrentInput());
            }
            data.Reset();
            Assert.Same(data.Inputs[0], data.GetCurrentInput());

            GhostData copy = new GhostData();
            data.CopyTo(copy);
            // The expected values are captured before the originals are cleared. If CopyTo shared
            // the lists with data, clearing would also empty the copy and these asserts would
            // fail.
            List<InputSample> inputs = new List<InputSample>(data.Inputs);
            List<Vector2> sync = new List<Vector2>(data.SyncData.Data);
            data.Inputs.Clear();
            data.SyncData.Data.Clear();

            Assert.Equal(inputs, copy.Inputs);
            Assert.Equal(sync, copy.SyncData.Data);
            Assert.Equal(2, copy.ColorIndex);
            Assert.Equal("Jumps", copy.TrackName);
        }

        [Fact]
        public void SavedGhostLoadsBack()
        {
            // No file exists yet, so the load returns null.
            Assert.Null(TrackDB.Instance.LoadGhostData("Jumps", _profile));

            TrackDB.Instance.SaveGhostData(Recording(), "Jumps", _profile);
            Assert.True(File.Exists(Path.Combine(GameDriver.ContentFolder, "Recordings", "Jumps_2.rec")));
            GhostData loaded = TrackDB.Instance.LoadGhostData("Jumps", _profile);

            GhostData saved = Recording();
            Assert.Equal(saved.Inputs.Select(Text), loaded.Inputs.Select(Text));
            // Vector2 compares by value, including the fractional -1726.5.
            Assert.Equal(saved.SyncData.Data, loaded.SyncData.Data);
            Assert.Equal(2, loaded.ColorIndex);
            Assert.Equal("Jumps", loaded.TrackName);
        }

        [Theory]
        [InlineData("ArrayList")]   // a core library type that is not a plain value
        [InlineData("Uri")]         // a type from another assembly
        [InlineData("Comparer")]    // an allowed generic type over a refused argument
        public void RecordingWithAForeignTypeIsRefused(string kind)
        {
            object payload;
            if (kind == "ArrayList")
                payload = new ArrayList { 1, "two" };
            else if (kind == "Uri")
                payload = new Uri("http://example.com/");
            else
                payload = EqualityComparer<FileInfo>.Default;

            // This is the exact path the loader reads for "Jumps" and profile 2.
            string path = Path.Combine(GameDriver.ContentFolder, "Recordings", "Jumps_2.rec");
            using (FileStream file = File.Create(path))
                new BinaryFormatter().Serialize(file, payload);

            Assert.Throws<SerializationException>(() => TrackDB.Instance.LoadGhostData("Jumps", _profile));
        }
    }
}
