/*
 * Tests the rules a race is judged by, using the game's singletons: medal grades from TrackDB,
 * time formatting, points and orderings in GameSession, the hotseat turn order, per-track records
 * on a profile and trick high scores on disk. The Hotseat fixture fills GameSession with players
 * and times, and its Dispose empties the session again, so tests that share the session do not see
 * each other's players. The turn-order cases reach private members of HotseatGameScreen by
 * reflection, so renaming those members breaks the cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Pelleza.Tests
{
    /// <summary>
    /// Medals, times, points and turns: the rules a race is judged by.
    /// </summary>
    public class RaceRulesTests
    {
        /// <summary>
        /// A hotseat game on Simple, started as the track menu's Next does, for the first profiles.
        /// Each player's time is "-" (no finished run), "x" (eliminated) or a best time in seconds.
        /// </summary>
        sealed class Hotseat : IDisposable
        {
            /// <summary>
            /// Field initializers run before the constructor body, so the driver exists before the
            /// session is filled; Dispose releases it last, after the session is cleared.
            /// </summary>
            readonly GameDriver _game = new GameDriver();

            public Hotseat(int players, string times)
            {
                // Profiles are reloaded so that Take(players) picks the first stored profiles, in
                // their stored order.
                PlayerProfileDB.Instance.Load();
                // Clears whatever an earlier test left in the session before this fixture adds
                // profiles and the track.
                GameSession.Instance.Reset();
                GameSession.Instance.PlayerProfiles.AddRange(PlayerProfileDB.Instance.Profiles.Take(players));
                GameSession.Instance.TrackNames.Add("Simple");
                // The loop below reads Players[0] up to Players[players - 1], so starting the game
                // must leave at least that many players in the session.
                GameSession.Instance.StartMultiplayerGame();

                // One entry per player, split on single spaces: "20 10 30 -" gives player 0 a best
                // time of 20 s and player 2 one of 30 s, and leaves player 3 without a run; a
                // string with fewer entries than players throws.
                string[] parts = times.Split(' ');
                for (int i = 0; i < players; i++)
                {
                    Player player = GameSession.Instance.Players[i];
                    // Zero time left marks an elimination; int.Parse accepts only whole seconds
                    // for best times.
                    if (parts[i] == "x")
                        player.TimeLeft = TimeSpan.Zero;
                    else if (parts[i] != "-")
                        player.BestTime = TimeSpan.FromSeconds(int.Parse(parts[i]));
                }
            }

            public void Dispose()
            {
                // Resets the session and also empties Players and CurrentPlayer, so no player from
                // this test reaches the next one.
                GameSession.Instance.Reset();
                GameSession.Instance.Players.Clear();
                GameSession.Instance.CurrentPlayer = null;
                _game.Dispose();
            }
        }

        static int Grade(string track, double seconds)
        {
            // Takes seconds as a double so a time such as 5.399 s can sit just under a medal
            // limit.
            return TrackDB.Instance.GetGrade(track, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void GradeIsTheFirstMedalTimeBeaten()
        {
            // Pins the track order and Simple's medal times in milliseconds, with index 0 for gold
            // and 2 for bronze, which the grade checks below depend on.
            Assert.Equal(new[] { "Simple", "Jumps" }, TrackDB.Instance.Tracks.Select(track => track.Name));
            TrackDB.TrackInfo simple = TrackDB.Instance.GetTrackInfo("Simple");
            Assert.Equal(new[] { 5400, 6000, 7500 }, Enumerable.Range(0, 3).Select(i => (int)simple.GetMedalTime(i).TotalMilliseconds));

            // The grade counts the medal times not beaten: 5.399 s is under gold's 5400 ms and
            // gets 0, while exactly 5.4 s gets 1, so a medal needs a time strictly below its
            // limit; 7.5 s beats none of the three and gets 3.
            Assert.Equal(0, Grade("Simple", 5.399));
            Assert.Equal(1, Grade("Simple", 5.4));
            Assert.Equal(2, Grade("Simple", 6));
            Assert.Equal(3, Grade("Simple", 7.5));
            // Jumps has its own times: gold 5.9, silver 6.6.
            Assert.Equal(1, Grade("Jumps", 6));
        }

        [Fact]
        public void FormatTimeShowsMinutesSecondsAndMilliseconds()
        {
            // Both an empty time and MaxValue show as the placeholder with no digits.
            Assert.Equal("-.--:---", StringHelper.FormatTime(TimeSpan.Zero));
            Assert.Equal("-.--:---", StringHelper.FormatTime(TimeSpan.MaxValue));
            // Minutes, two-digit seconds and three-digit milliseconds: 1 min 5 s 7 ms prints as
            // "1.05:007".
            Assert.Equal("1.05:007", StringHelper.FormatTime(new TimeSpan(0, 0, 1, 5, 7)));
            Assert.Equal("0.12:045", StringHelper.FormatTime(new TimeSpan(0, 0, 0, 12, 45)));
            // A negative span keeps a leading minus, so -1.5 s prints as "-0.01:500".
            Assert.Equal("-0.01:500", StringHelper.FormatTime(TimeSpan.FromSeconds(-1.5)));
            // Hours are not shown: 1 h 2 min 3 s 456 ms prints as "2.03:456".
            Assert.Equal("2.03:456", StringHelper.FormatTime(new TimeSpan(0, 1, 2, 3, 456)));
        }

        [Fact]
        public void PointsGoByPlaceAndAddUpWithoutReorderingPlayers()
        {
            using (new Hotseat(4, "20 10 30 -"))
            {
                List<Player> players = new List<Player>(GameSession.Instance.Players);

                // Run twice to show that points add up. Each call gives 6 to the fastest (player
                // 1, 10 s), 4 to player 0 and 2 to player 2, and none to player 3, who has no
                // time; so the totals are 12, 8 and 4.
                GameSession.Instance.CalculateResults();
                GameSession.Instance.CalculateResults();

                // Scoring must leave the session's player order as it was; rankings come only from
                // the sorted views below.
                Assert.Equal(players, GameSession.Instance.Players);
                Assert.Equal(new[] { 8, 12, 4, 0 }, players.Select(player => player.Points));
                // Place index 3 earns nothing, and neither does a player without a finished run,
                // even asked about first place.
                Assert.Equal(0, GameSession.Instance.GetPointsAwarded(3, players[0]));
                Assert.Equal(0, GameSession.Instance.GetPointsAwarded(0, players[3]));

                // The new 5 s best puts player 2 first by time at once, while the order by points
                // still follows the points awarded earlier; player 3, without a time, comes last
                // in both.
                players[2].BestTime = TimeSpan.FromSeconds(5);
                Assert.Equal(new[] { players[2], players[1], players[0], players[3] }, GameSession.Instance.PlayersByTime);
                Assert.Equal(new[] { players[1], players[0], players[2], players[3] }, GameSession.Instance.PlayersByPoints);
                Assert.Equal(players, GameSession.Instance.Players);
            }
        }

        /// <summary>
        /// Each case gives three players' times, the index of the player whose turn it is and the
        /// index expected next, with -1 for none.
        /// </summary>
        [Theory]
        [InlineData("10 - -", 0, 1)]    // after the leader's record, a player without a finished run
        [InlineData("10 x -", 0, 2)]    // an eliminated player is skipped
        [InlineData("x 9 15", 0, 2)]    // the leader is skipped, a slower player is next
        [InlineData("x 9 9", 0, -1)]    // as fast as the leader is not slower: the track ends
        [InlineData("- x x", 1, 0)]     // nobody else, and the leader has no finished run
        [InlineData("x x x", 2, -1)]    // nor an eliminated leader
        public void NextPlayerSkipsTheEliminatedAndTheLeader(string times, int current, int expected)
        {
            using (new Hotseat(3, times))
            {
                HotseatGameScreen screen = new HotseatGameScreen();
                // The turn index is private, so it is set by reflection before GetNextPlayer,
                // which is private too, is invoked.
                typeof(HotseatGameScreen).GetField("_currentPlayerIndex", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(screen, current);

                Player next = (Player)typeof(HotseatGameScreen)
                    .GetMethod("GetNextPlayer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);

                // Checks the same object, since the screen picks one of the Player instances held
                // in the session.
                Assert.Same(expected < 0 ? null : GameSession.Instance.Players[expected], next);
            }
        }

        [Fact]
        public void TrackRecordIsKeptPerExactTrackName()
        {
            PlayerProfile profile = new PlayerProfile();
            Assert.Null(profile.GetTrackRecord("Simple"));

            profile.SetTrackRecord("Simple", TimeSpan.FromSeconds(7));
            PlayerTrackRecord record = profile.GetTrackRecord("Simple");
            // Setting a time for a name that already has a record updates that record object, as
            // the Same check below shows, rather than adding a second one.
            profile.SetTrackRecord("Simple", new TimeSpan(0, 0, 1, 2, 345));
            profile.SetTrackRecord("Jumps", TimeSpan.FromSeconds(6));

            Assert.Same(record, profile.GetTrackRecord("Simple"));
            Assert.Equal(2, profile.TrackRecords.Count);
            // Lookup by track name is case-sensitive.
            Assert.Null(profile.GetTrackRecord("simple"));
            // The record holds only the text, which gives the time back.
            Assert.Equal(new TimeSpan(0, 0, 1, 2, 345), record.GetTime());
            Assert.Equal(TimeSpan.FromSeconds(6), profile.GetTrackRecord("Jumps").GetTime());
        }

        [Fact]
        public void TrickScoresStartEmptyAndSaveWithoutPlayers()
        {
            // Trick scores are read from <track>_score_trick.xml in the content folder; the file
            // is deleted first so that Load starts from the defaults, and again in finally so a
            // failing test leaves none behind.
            string file = Path.Combine(GameDriver.ContentFolder, "Simple_score_trick.xml");
            File.Delete(file);
            try
            {
                TricksHighScore scores = TricksHighScore.Load("Simple");
                Assert.Equal("Simple", scores.TrackName);
                // A track without a file gets MaxScores placeholder entries, each named "Unique",
                // with score 0 and player index -1.
                Assert.Equal(TricksHighScore.MaxScores, scores.Entries.Count);
                Assert.All(scores.Entries, entry => Assert.Equal("Unique 0 -1", entry.Name + " " + entry.Score + " " + entry.PlayerIndex));

                // Entries are replaced in place at indices 4 and 9, so this test needs MaxScores
                // to be at least 10.
                scores.Entries[4] = new TricksHighScore.Entry("Ann", 300, 1);
                scores.Entries[9] = new TricksHighScore.Entry("Bob", 500, 0);
                // The entries are saved with player indices 1 and 0, yet every loaded entry has
                // -1, so player indices do not survive a save.
                scores.Save();

                TricksHighScore loaded = TricksHighScore.Load("Simple");
                // Sorted by score, highest first: Bob's 500, Ann's 300, then the placeholders.
                loaded.Sort();
                Assert.Equal(new[] { "Bob 500", "Ann 300", "Unique 0" }, loaded.Entries.Take(3).Select(entry => entry.Name + " " + entry.Score));
                Assert.All(loaded.Entries, entry => Assert.Equal(-1, entry.PlayerIndex));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
