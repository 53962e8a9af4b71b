/*
 * Builds the hot-seat setup menu: the number of tracks is chosen by cycling a numeric entry, and
 * each track slot is picked from a list. OnTrackCountChanged rebuilds the whole menu and trims or
 * pads GameSession's TrackNames to the chosen count, padding with the first track in TrackDB.
 * Choosing a slot opens a list screen, and the picked name is written into that slot. Next starts
 * the multiplayer game with those names.
 */
using System;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    internal class NumberMenuEntry : MenuEntry
    {
        private int _lowerLimit;
        private int _upperLimit = 3;
        private int _currentNumber;
        private string _plainText;

        public int LowerLimit { get { return _lowerLimit; } }
        public int UpperLimit { get { return _upperLimit; } }
        public int CurrentNumber { get { return _currentNumber; } }

        public NumberMenuEntry(string text, int currentNumber, int lower, int upper)
            : base(text)
        {
            _upperLimit = upper;
            _lowerLimit = lower;
            _currentNumber = currentNumber;
            _plainText = text;
            this.Text = _plainText + currentNumber;
            // Each selection advances the number and wraps from upper back to lower: with limits 1
            // and 8, pressing at 8 gives 1. The handler is subscribed here, before any handler the
            // owner adds later.
            Selected += OnToggle;
        }
        private void OnToggle(object obj, EventArgs args)
        {
            _currentNumber++;
            if (_currentNumber > UpperLimit)
                _currentNumber = LowerLimit;
            Text = _plainText + CurrentNumber;
        }
    }

    class HotseatTrackSelectMenuScreen : MenuScreen
    {
        NumberMenuEntry _trackCount;
        ListMenuScreen _listMenu;
        int _selectedIndex = 0;

        public HotseatTrackSelectMenuScreen()
            : base("Select tracks")
        {
            // Track count
            _trackCount = new NumberMenuEntry("Number of Tracks: ", 1, 1, 8);
            _trackCount.Selected += OnTrackCountChanged;
            // Called once directly to build the first menu and make TrackNames hold exactly the
            // starting count of one.
            OnTrackCountChanged(null, EventArgs.Empty);
        }
        public void OnTrackCountChanged(object obj, EventArgs args)
        {
            // We will be adding to this below
            MenuEntries.Clear();
            // The menu layout is the count entry at index 0, track entries at 1 to n, then Next
            // and Back; OnItemSelected relies on this order.
            MenuEntries.Add(_trackCount);

            // Remove list entries in excess
            int i;
            // Trims from the end: with 5 names and a count of 3, the loop runs twice and keeps the
            // first three choices.
            for (i = GameSession.Instance.TrackNames.Count - _trackCount.CurrentNumber; i > 0; i--)
            {
                GameSession.Instance.TrackNames.RemoveAt(GameSession.Instance.TrackNames.Count - 1);
            }

            // Add list entries if not enough, fill them with the first track
            for (i = _trackCount.CurrentNumber - GameSession.Instance.TrackNames.Count; i > 0; i--)
            {
                // Pads the list: with 1 name and a count of 4, three copies of the first track are
                // appended, so TrackDB must hold at least one track.
                GameSession.Instance.TrackNames.Add(TrackDB.Instance.Tracks[0].Name);
            }

            for (i = 0; i < GameSession.Instance.TrackNames.Count; i++)
            {
                TrackMenuEntry entry = new TrackMenuEntry(GameSession.Instance.TrackNames[i], i);
                entry.Selected += OnTrackSelected;
                MenuEntries.Add(entry);
            }

            // "Next"
            MenuEntry next = new MenuEntry("Next");
            next.Selected += OnNext;
            MenuEntries.Add(next);

            // Show "Back"
            MenuEntry back = new MenuEntry("Back");
            back.Selected += OnCancel;
            MenuEntries.Add(back);
        }
        public void OnTrackSelected(object obj, EventArgs args)
        {
            TrackMenuEntry entry = (TrackMenuEntry)obj;
            // The slot index is remembered so that OnItemSelected knows which name to replace when
            // the list screen reports a pick.
            _selectedIndex = entry.Index;

            _listMenu = ListMenuScreen.CreateTrackList();
            _listMenu.ItemSelected += OnItemSelected;
            ScreenManager.AddScreen(_listMenu);
        }
        public void OnItemSelected(object obj, EventArgs args)
        {
            string trackName = _listMenu.GetItemAt(_listMenu.SelectedItemIndex);
            GameSession.Instance.TrackNames[_selectedIndex] = trackName;

            // Offset by one for the count entry at the top of the menu.
            TrackMenuEntry entry = (TrackMenuEntry)MenuEntries[1 + _selectedIndex];
            entry.SetText(trackName);
        }
        public void OnNext(object obj, EventArgs args)
        {
            GameSession.Instance.StartMultiplayerGame();
        }
        private class TrackMenuEntry : MenuEntry
        {
            public int Index;
            public void SetText(string text)
            {
                // Keeps the 1-based prefix: index 2 shows as "3. " followed by the name.
                this.Text = (Index + 1) + ". " + text;
            }
            public TrackMenuEntry(string text, int index)
                : base((index + 1) + ". " + text)
            {
                Index = index;
            }
        }
    }
}
