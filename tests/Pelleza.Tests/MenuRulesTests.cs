/*
 * Builds the hotseat menus directly, without a running game. Counts are stepped by calling
 * NumberMenuEntry.OnSelectEntry, and the entry texts are read through the non-public MenuEntries
 * property. The constructor restores the shipped profiles and clears the session, and Dispose
 * clears the session again so its singleton lists do not carry into other tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Pelleza.Tests
{
    /// <summary>
    /// How the hotseat menus fit the session's players and tracks to the counts chosen.
    /// </summary>
    public class MenuRulesTests : IDisposable
    {
        public MenuRulesTests()
        {
            // ResetData restores the shipped players.xml before Load reads it, so the profile
            // order is known.
            GameDriver.ResetData();
            PlayerProfileDB.Instance.Load();
            GameSession.Instance.Reset();
        }

        public void Dispose()
        {
            GameSession.Instance.Reset();
        }

        static List<MenuEntry> Entries(MenuScreen menu)
        {
            return (List<MenuEntry>)typeof(MenuScreen)
                .GetProperty("MenuEntries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu, null);
        }

        static string[] Texts(MenuScreen menu)
        {
            return Entries(menu).Select(entry => entry.Text).ToArray();
        }

        /// <summary>
        /// The session starts with profiles[1] alone. Building the menu pads it to two players with
        /// profiles[0], the first unused profile. Two steps add profiles[2] and profiles[3], and
        /// one more step goes from 4 back to 2, dropping the last two.
        /// </summary>
        [Fact]
        public void PlayerCountPadsWithUnusedProfilesAndTrimsFromTheEnd()
        {
            List<PlayerProfile> profiles = PlayerProfileDB.Instance.Profiles;
            List<PlayerProfile> session = GameSession.Instance.PlayerProfiles;
            session.Add(profiles[1]);

            HotseatMenuScreen menu = new HotseatMenuScreen();
            Assert.Equal(new[] { profiles[1], profiles[0] }, session);
            Assert.Equal(new[] { "Players: 2", "1. Player 2", "2. Player 1", "Next", "Back" }, Texts(menu));

            NumberMenuEntry count = (NumberMenuEntry)Entries(menu)[0];
            count.OnSelectEntry();
            Assert.Equal(new[] { profiles[1], profiles[0], profiles[2] }, session);
            count.OnSelectEntry();
            Assert.Equal(new[] { profiles[1], profiles[0], profiles[2], profiles[3] }, session);
            Assert.Equal(new[] { "Players: 4", "1. Player 2", "2. Player 1", "3. Player 3", "4. Player 4", "Next", "Back" }, Texts(menu));

            count.OnSelectEntry();
            Assert.Equal(new[] { profiles[1], profiles[0] }, session);
            Assert.Equal(new[] { "Players: 2", "1. Player 2", "2. Player 1", "Next", "Back" }, Texts(menu));
        }

        /// <summary>
        /// The list starts as ["Simple"]. Stepping to 2 appends "Simple" even though slot one now
        /// holds "Jumps". Six more steps reach 8, and the next step goes back to 1 and keeps only
        /// the first name.
        /// </summary>
        [Fact]
        public void TrackCountFillsWithTheFirstTrackAndTrimsFromTheEnd()
        {
            List<string> names = GameSession.Instance.TrackNames;

            HotseatTrackSelectMenuScreen menu = new HotseatTrackSelectMenuScreen();
            Assert.Equal(new[] { "Simple" }, names);

            // As choosing Jumps for the first track does.
            names[0] = "Jumps";
            NumberMenuEntry count = (NumberMenuEntry)Entries(menu)[0];
            count.OnSelectEntry();
            Assert.Equal(new[] { "Jumps", "Simple" }, names);
            Assert.Equal(new[] { "Number of Tracks: 2", "1. Jumps", "2. Simple", "Next", "Back" }, Texts(menu));

            // i runs from 2 to 7, which is six steps, taking the count from 2 to 8.
            for (int i = 2; i < 8; i++)
                count.OnSelectEntry();
            Assert.Equal(8, names.Count);
            Assert.Equal("Number of Tracks: 8", count.Text);

            count.OnSelectEntry();
            Assert.Equal(new[] { "Jumps" }, names);
            Assert.Equal(new[] { "Number of Tracks: 1", "1. Jumps", "Next", "Back" }, Texts(menu));
        }
    }
}
