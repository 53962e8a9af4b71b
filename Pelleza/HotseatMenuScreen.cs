/*
 * Builds the hotseat setup menu, where the number of players is chosen and each seat is bound to a
 * stored player profile. The session's profile list is the shared state: changing the count trims
 * or fills that list and then rebuilds every menu entry from it. Picking a seat opens a profile
 * list screen, and its selection writes back into both the session list and the matching entry.
 * The rebuilt menu always has the count entry first, then one entry per seat, then Next and Back,
 * and the profile handler depends on that order.
 */
namespace Pelleza
{
  using System;

  class HotseatMenuScreen : MenuScreen
  {
    NumberMenuEntry _playerCount;
    private int _lastPlayerCount = 2;
    private ListMenuScreen _listMenu;
    private int _selectedIndex;

    public HotseatMenuScreen()
      : base("Select players")
    {
      // Seeds the count from the session's existing profiles, raised to at least 2, so returning
      // to this screen keeps the earlier choice.
      _lastPlayerCount = GameSession.Instance.PlayerProfiles.Count;
      if (_lastPlayerCount < 2)
        _lastPlayerCount = 2;
      _playerCount = new NumberMenuEntry("Players: ", _lastPlayerCount, 2, 4);
      _playerCount.Selected += OnPlayerCountChanged;
      MenuEntries.Add(_playerCount);

      // Runs the rebuild once by hand so the seat entries exist before the count is ever changed.
      OnPlayerCountChanged(null, EventArgs.Empty);
    }

    public void OnPlayerCountChanged(object obj, EventArgs args)
    {
      MenuEntries.Clear();
      MenuEntries.Add(_playerCount);

      // Drops surplus profiles from the end, so the earliest seats keep their profiles; e.g. 3
      // profiles and a count of 2 gives one pass, removing the third.
      for (int i = GameSession.Instance.PlayerProfiles.Count
          - _playerCount.CurrentNumber; i > 0; i--)
        GameSession.Instance.PlayerProfiles.RemoveAt(
            GameSession.Instance.PlayerProfiles.Count - 1);

      if (GameSession.Instance.PlayerProfiles.Count
          < _playerCount.CurrentNumber)
      {
        int cnt = _playerCount.CurrentNumber -
            GameSession.Instance.PlayerProfiles.Count;

        // Fills empty seats with stored profiles not already seated, in database order; if too few
        // are free, the session ends up with fewer players than the count.
        for (int i = 0; i < PlayerProfileDB.Instance.Profiles.Count; i++)
        {
          PlayerProfile profile = PlayerProfileDB.Instance.Profiles[i];
          if (!GameSession.Instance.PlayerProfiles.Contains(profile))
          {
            GameSession.Instance.PlayerProfiles.Add(profile);
            cnt--;
            if (cnt == 0)
              break;
          }
        }
      }

      // Seat entries take menu positions 1 to n, right after the count entry.
      for (int i = 0; i < GameSession.Instance.PlayerProfiles.Count; i++)
      {
        PlayerProfile profile = GameSession.Instance.PlayerProfiles[i];
        PlayerMenuEntry menuEntry = new PlayerMenuEntry(i, profile);
        menuEntry.Selected += OnPlayerSelected;
        menuEntry.Index = i;
        MenuEntries.Add(menuEntry);
      }

      MenuEntry nextEntry = new MenuEntry("Next");
      nextEntry.Selected += OnNext;
      MenuEntries.Add(nextEntry);

      MenuEntry backEntry = new MenuEntry("Back");
      backEntry.Selected += OnCancel;
      MenuEntries.Add(backEntry);
    }

    private class PlayerMenuEntry : MenuEntry
    {
      PlayerProfile _profile;

      /// <summary>
      /// Must be set before Profile is assigned, because the setter builds the label from it.
      /// </summary>
      public int Index;

      public PlayerProfile Profile
      {
        get { return _profile; }
        set
        {
          _profile = value;
          // Keeps the label in the same "n. Name" form the constructor uses.
          Text = (Index + 1) + ". " + _profile.Name;
        }
      }

      public PlayerMenuEntry(int i, PlayerProfile profile)
        : base((i + 1) + ". " + profile.Name)
      {
        _profile = profile;
        Index = i;
      }
    }

    public void OnPlayerSelected(object obj, EventArgs args)
    {
      PlayerMenuEntry entry = (PlayerMenuEntry)obj;
      this._selectedIndex = entry.Index;

      _listMenu = ListMenuScreen.CreateProfileList();
      _listMenu.ItemSelected += OnProfileChanged;
      ScreenManager.AddScreen(_listMenu);
    }

    public void OnProfileChanged(object obj, EventArgs args)
    {
      int index = _listMenu.SelectedItemIndex;
      PlayerProfile profile = PlayerProfileDB.Instance.Profiles[index];

      // Offset by one because the count entry occupies menu position 0.
      GameSession.Instance.PlayerProfiles[_selectedIndex] = profile;
      PlayerMenuEntry entry =
          (PlayerMenuEntry)MenuEntries[1 + this._selectedIndex];
      entry.Profile = profile;
    }

    public void OnNext(object obj, EventArgs args)
    {
      ScreenManager.AddScreen(new HotseatTrackSelectMenuScreen());
    }
  }
}
