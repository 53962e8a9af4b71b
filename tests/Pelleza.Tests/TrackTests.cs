/*
 * Tests track files, collisions, body physics, a car driven on Simple and checkpoint lines. Each
 * test gets a fresh GameDriver, ticked once, with the render manager's content loaded, because
 * loading a track registers its objects with that manager. Tracks are loaded into the Track
 * singleton, and CollisionManager is pointed at it before any collision query; edited copies of
 * Jumps go through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Xunit;

namespace Pelleza.Tests
{
    /// <summary>
    /// Track files, the collisions and physics that keep a car on the track, and checkpoint lines.
    /// </summary>
    public class TrackTests : IDisposable
    {
        readonly GameDriver _game = new GameDriver();
        /// <summary>
        /// GetTempFileName creates an empty file at once; LoadChangedJumps overwrites it and
        /// Dispose deletes it.
        /// </summary>
        readonly string _tempTrack = Path.GetTempFileName();

        public TrackTests()
        {
            // Loading a track registers its objects with the render manager.
            _game.Tick();
            RenderManager.Instance.LoadContent(_game.Game.GraphicsDevice, _game.Game.Content);
        }

        public void Dispose()
        {
            File.Delete(_tempTrack);
            _game.Dispose();
        }

        static string ShippedTrack(string name)
        {
            return Path.Combine(GameDriver.ContentFolder, "Tracks", name + ".xml");
        }

        static void LoadTrack(string path)
        {
            using (FileStream file = File.OpenRead(path))
                Track.Instance.Load(file);
        }

        void LoadChangedJumps(Func<string, string> change)
        {
            // Reads the shipped Jumps XML, applies a text edit and loads the result, so a test can
            // change a single element.
            File.WriteAllText(_tempTrack, change(File.ReadAllText(ShippedTrack("Jumps"))));
            LoadTrack(_tempTrack);
        }

        static List<CollisionContact> Collide(Vector2 position, Vector2 velocity, float radius)
        {
            List<CollisionContact> contacts = new List<CollisionContact>();
            // Collide adds contacts to the list it is given, merging them with any already there,
            // as the merge case below shows.
            CollisionManager.Instance.Collide(0, position, velocity, radius, ref contacts);
            return contacts;
        }

        static void AssertNear(Vector2 expected, Vector2 actual)
        {
            // Tolerance for float rounding; the message shows both vectors on failure.
            Assert.True(Vector2.Distance(expected, actual) < 0.001f, expected + " != " + actual);
        }

        // The height of the control line of Simple's only section under x.
        static float GroundHeight(float x)
        {
            // Interpolates between the first vertex at or right of x and the one before it: with
            // verts (0, 0) and (10, 10), x = 4 gives a height of 4. An x at or left of the first
            // vertex, or past the last, has no vertex before it and fails.
            List<Vector2> verts = Track.Instance.Sections[0].Verts;
            int i = verts.FindIndex(vert => vert.X >= x);
            return MathHelper.Lerp(verts[i - 1].Y, verts[i].Y, (x - verts[i - 1].X) / (verts[i].X - verts[i - 1].X));
        }

        [Fact]
        public void ShippedTrackLoadsWithDefaultTargetTimes()
        {
            LoadTrack(ShippedTrack("Jumps"));

            Track track = Track.Instance;
            // Jumps has two sections, checkpoints 0 to 2 that all count, one kill trigger whose
            // box starts at (300, -1000) and six objects in all; the target times it gets are 3, 2
            // and 1 minutes.
            Assert.Equal(2, track.Sections.Count);
            Assert.Equal(new[] { 0, 1, 2 }, track.Checkpoints.Select(checkpoint => checkpoint.Index));
            Assert.Equal(3, track.NumCheckpoints);
            KillTrigger kill = Assert.Single(track.Objects.OfType<KillTrigger>());
            Assert.Equal(new Vector2(300, -1000), kill.WorldBoundingBox.Min);
            Assert.Equal(6, track.Objects.Count);
            Assert.Equal(new Vector2(-1700, -86), track.PlayerStartPoint);
            Assert.Equal(new[] { TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(1) }, track.TargetTimes);
        }

        [Fact]
        public void GoalIsNoCheckpointToCountAndUnknownTriggersAreRefused()
        {
            // Replace with a count of 1 changes only the first IsGoal; the goal stays in
            // Checkpoints but is no longer counted, so the count drops from 3 to 2.
            LoadChangedJumps(text => new Regex("<IsGoal>false").Replace(text, "<IsGoal>true", 1));
            Assert.Equal(3, Track.Instance.Checkpoints.Count);
            Assert.Equal(2, Track.Instance.NumCheckpoints);

            // Trigger type 7 is unknown, and Load throws a plain Exception for it.
            Exception error = Assert.Throws<Exception>(
                () => LoadChangedJumps(text => text.Replace("<Type>2</Type>", "<Type>7</Type>")));
            Assert.Equal("Unknown Trigger type!", error.Message);

            // Leaves a whole track for whoever comes next.
            LoadTrack(ShippedTrack("Jumps"));
        }

        [Fact]
        public void GroundPushesBackACircleMovingIntoIt()
        {
            LoadTrack(ShippedTrack("Jumps"));
            // Collision queries run against whatever track is set here.
            CollisionManager.Instance.Track = Track.Instance;

            // The second section of Jumps is flat at y = -100 from x = 900 to 2000.
            CollisionContact contact = Assert.Single(Collide(new Vector2(1200, -95), new Vector2(0, -1), 12));
            AssertNear(new Vector2(0, 1), contact.Normal);
            Assert.Equal(7, contact.Depth, 3);

            // At y = -80 the circle is 20 above the ground, more than its radius, so there is no
            // contact.
            Assert.Empty(Collide(new Vector2(1200, -80), new Vector2(0, -1), 12));
            // Moving up, away from the ground, gives no contact either, so only a circle moving
            // into a surface collides.
            Assert.Empty(Collide(new Vector2(1200, -95), new Vector2(0, 1), 12));

            // Over the joint at x = 1500 both edges touch; one contact remains, as deep as each.
            contact = Assert.Single(Collide(new Vector2(1500, -95), new Vector2(0, -1), 12));
            AssertNear(new Vector2(0, 1), contact.Normal);
            Assert.Equal(7, contact.Depth, 3);

            // Contacts already in the list are merged too: depths averaged, normals summed.
            List<CollisionContact> contacts = new List<CollisionContact>();
            // The existing contact (depth 3, normal along x) and the ground contact (depth 7,
            // normal up) merge into depth (3 + 7) / 2 = 5 with the normal (1, 1) normalized.
            contacts.Add(new CollisionContact { Normal = Vector2.UnitX, Depth = 3 });
            CollisionManager.Instance.Collide(0, new Vector2(1200, -95), new Vector2(0, -1), 12, ref contacts);
            contact = Assert.Single(contacts);
            Assert.Equal(5, contact.Depth, 3);
            AssertNear(Vector2.Normalize(new Vector2(1, 1)), contact.Normal);
        }

        [Fact]
        public void BodyStepsByVerletAndRestoresEdgeLength()
        {
            Body body = new Body();
            body.AddVertex(new Vector2(0, 0));
            body.AddVertex(new Vector2(10, 0));
            body.AddEdge(0, 1);
            // An old position of 8 gives the second particle a speed of 2 units a step to the
            // right.
            body.Particles[1].OldPosition = new Vector2(8, 0);
            // With a step of 0.1, a force of 100 moves a particle 100 * 0.1 * 0.1 = 1, matching
            // the y of -1 below.
            body.ApplyForce(new Vector2(0, -100));

            // Gravity moves both by 1, the second particle's speed stretches the edge to 12, and
            // the constraint takes 1 off each end.
            body.UpdatePhysics(0.1f);
            // Verlet moves particle 0 to (0, -1) and particle 1 to 10 + 2 = 12; the edge is then
            // 12 long against a rest length of 10, and each end moves 1 inward.
            AssertNear(new Vector2(1, -1), body.Particles[0].Position);
            AssertNear(new Vector2(11, -1), body.Particles[1].Position);

            // The force was used up; both keep their speed and the edge its length.
            body.UpdatePhysics(0.1f);
            // Each particle now carries a step of (1, -1) and there is no force: (1, -1) goes to
            // (2, -2) and (11, -1) to (12, -2), leaving the edge at 10.
            AssertNear(new Vector2(2, -2), body.Particles[0].Position);
            AssertNear(new Vector2(12, -2), body.Particles[1].Position);
        }

        [Fact]
        public void CarDrivenOnSimpleStaysOnTheGround()
        {
            LoadTrack(ShippedTrack("Simple"));
            CollisionManager.Instance.Track = Track.Instance;
            // A player from the first profile; Init and Reset(null) put its car at the start, and
            // Remove in finally takes it off the track for later tests.
            Player player = new Player(PlayerProfileDB.Instance.Profiles[0]);
            player.Init();
            player.Reset(null);
            Vehicle car = player.Vehicle;
            try
            {
                // 180 frames of 1/60 s each, with the same values passed for every time field of
                // GameTime.
                TimeSpan frame = TimeSpan.FromSeconds(1 / 60.0);
                TimeSpan time = TimeSpan.Zero;
                for (int i = 0; i < 180; i++)
                {
                    // The throttle is set again on every frame.
                    car.Throttle = 1;
                    time += frame;
                    Track.Instance.Update(new GameTime(time, frame, time, frame));
                    // After the first drop the wheels (radius 12) stay close to the ground line.
                    for (int wheel = 0; i > 10 && wheel < 2; wheel++)
                    {
                        Vector2 position = car.GetWheelPos(wheel);
                        // Height of the wheel centre above the ground line; with a wheel radius of
                        // 12, the band from 4 to 24 allows about 8 units of sinking or lifting,
                        // checked only after frame 10.
                        float height = position.Y - GroundHeight(position.X);
                        Assert.True(height > 4 && height < 24, "Wheel " + wheel + " at " + position + " in frame " + i);
                    }
                }
                Assert.True(car.IsAlive);
                // After 3 seconds of throttle the car must be past x = -1000.
                Assert.True(car.Position.X > -1000, "Only got to " + car.Position);
            }
            finally
            {
                player.Remove();
            }
        }

        [Fact]
        public void CheckpointCountsPathsThatCrossItsLine()
        {
            // A vertical line at x = 0 from y = -50 to 50: a path across it counts, a path that
            // stops at x = -1 does not, and a path along x = 5 does not.
            Checkpoint checkpoint = new Checkpoint(new Vector2(0, -50), new Vector2(0, 50), 0);
            Assert.True(checkpoint.Intersects(new Vector2(-10, 0), new Vector2(10, 0)));
            Assert.False(checkpoint.Intersects(new Vector2(-10, 0), new Vector2(-1, 0)));
            Assert.False(checkpoint.Intersects(new Vector2(5, -50), new Vector2(5, 50)));

            // Each segment includes its start and excludes its end.
            Vector2 a0 = new Vector2(0, 0);
            Vector2 a1 = new Vector2(10, 0);
            Assert.True(CollisionHelper.LineLineIntersect(a0, a1, new Vector2(0, -5), new Vector2(0, 5)));
            // The second segment touches the first only at its end, x = 10, which is excluded.
            Assert.False(CollisionHelper.LineLineIntersect(a0, a1, new Vector2(10, -5), new Vector2(10, 5)));
            // The second segment starts on the first one at (5, 0), and that counts.
            Assert.True(CollisionHelper.LineLineIntersect(a0, a1, new Vector2(5, 0), new Vector2(5, 5)));
            // Here the second segment ends at (5, 0), and its end is excluded.
            Assert.False(CollisionHelper.LineLineIntersect(a0, a1, new Vector2(5, -5), new Vector2(5, 0)));
        }
    }
}
