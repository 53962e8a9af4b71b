/*
 * Builds the main menu's seven entries and routes each one to a handler that opens a submenu,
 * starts a solo race or exits the game. The track and profile lists are added as screens on top,
 * and they are kept in fields so that their ItemSelected handlers can read the chosen index once
 * the player picks an item.
 */
using System;

namespace Pelleza
{
    /// <summary>
    /// The first menu: solo races, hotseat races, the current profile, sound options, help,
    /// credits and exit.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Each list is rebuilt every time it is opened. The field then holds the newest list, and
        /// the matching ItemSelected handler reads that list's SelectedItemIndex.
        /// </summary>
        ListMenuScreen _trackList;
        ListMenuScreen _profileList;

        public MainMenuScreen()
            : base("Main Menu")
        {
            Centered = true;
            // Nothing lies under the main menu but the background, so Escape does not close it.
            DisableCancel = true;

            AddEntry("Single Player", OnSinglePlayer);
            AddEntry("Hotseat", OnHotseat);
            AddEntry("Profile", OnProfile);
            AddEntry("Options", OnOptions);
            AddEntry("Help", OnHelp);
            AddEntry("Credits", OnCredits);
            AddEntry("Exit", OnExit);
        }

        /// <summary>
        /// Wires the handler to the entry's Selected event. Entries show in the order they are
        /// added, and MenuScreen starts its selection at 0, so Single Player is selected first.
        /// </summary>
        void AddEntry(string text, EventHandler<EventArgs> handler)
        {
            MenuEntry entry = new MenuEntry(text);
            entry.Selected += handler;
            MenuEntries.Add(entry);
        }

        void OnSinglePlayer(object sender, EventArgs e)
        {
            _trackList = ListMenuScreen.CreateTrackList();
            _trackList.ItemSelected += OnTrackSelected;
            ScreenManager.AddScreen(_trackList);
        }

        /// <summary>
        /// The track list is built in TrackDB order, so the item index is the track index.
        /// </summary>
        void OnTrackSelected(object sender, EventArgs e)
        {
            GameSession.Instance.CurrentTrackIndex = _trackList.SelectedItemIndex;
            GameSession.Instance.StartSoloGame();
        }

        void OnHotseat(object sender, EventArgs e)
        {
            // Reset runs before the hotseat menu is added, so that menu finds the session already
            // reset.
            GameSession.Instance.Reset();
            ScreenManager.AddScreen(new HotseatMenuScreen());
        }

        void OnProfile(object sender, EventArgs e)
        {
            _profileList = ListMenuScreen.CreateProfileList();
            _profileList.ItemSelected += OnProfileSelected;
            ScreenManager.AddScreen(_profileList);
        }

        void OnProfileSelected(object sender, EventArgs e)
        {
            // The list's selected index is used directly as the index into Profiles, and the
            // database is saved afterwards.
            PlayerProfileDB.Instance.SetCurrentProfile(
                PlayerProfileDB.Instance.Profiles[_profileList.SelectedItemIndex]);
            PlayerProfileDB.Instance.Save();
        }

        void OnOptions(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new SoundOptionsMenuScreen());
        }

        void OnHelp(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new HelpScreen());
        }

        void OnCredits(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new CreditsScreen());
        }

        void OnExit(object sender, EventArgs e)
        {
            ScreenManager.Game.Exit();
        }
    }
}
