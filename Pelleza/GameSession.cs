/*
 * Keeps one shared game session that holds the track index, the player profiles and the players,
 * and moves between screens. Solo games walk through the tracks in TrackDB, while hotseat
 * multiplayer games walk through the names in _trackNames and award points by finishing time. Both
 * modes share _currentTrackIndex, and _soloGame decides which list CurrentTrackName reads.
 * ScreenManager must be set before any Start or Next method runs, because each passes it to
 * LoadingScreen.Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Pelleza
{
    /// <summary>
    /// Main class that handles game logic
    /// </summary>
    public class GameSession
    {
        /// <summary>
        /// The instance is created on the first access and reused after that.
        /// </summary>
        public static GameSession Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameSession();
                }
                return _instance;
            }
        }

        public int CurrentTrackIndex
        {
            set { _currentTrackIndex = value; }
        }

        public ScreenManager ScreenManager
        {
            set { _screenManager = value; }
        }

        public List<PlayerProfile> PlayerProfiles
        {
            get { return _playerProfiles; }
        }

        public PlayerProfile CurrentPlayerProfile
        {
            // _currentSoloProfileIndex is never assigned in this class, so it stays 0 and this
            // returns the first profile; an empty profile list throws.
            get { return _playerProfiles[_currentSoloProfileIndex]; }
        }

        public List<Player> Players
        {
            get { return _players; }
        }

        public List<Player> PlayersByTime
        {
            get
            {
                // Sorting a copy leaves Players in its original order.
                List<Player> players = new List<Player>(Players);
                players.Sort(Player.SortByTime);
                return players;
            }
        }

        public List<Player> PlayersByPoints
        {
            get
            {
                List<Player> players = new List<Player>(Players);
                players.Sort(Player.SortByPoints);
                return players;
            }
        }

        public Player CurrentPlayer
        {
            get { return _currentPlayer; }
            set { _currentPlayer = value; }
        }

        public List<string> TrackNames { get { return _trackNames; } }
        public string CurrentTrackName
        {
            get
            {
                // A solo game indexes the TrackDB tracks, while a multiplayer game indexes the
                // chosen names, so _soloGame must match the mode that set the index.
                if (_soloGame)
                    return TrackDB.Instance.Tracks[_currentTrackIndex].Name;
                else
                    return _trackNames[_currentTrackIndex];
            }
        }


        List<PlayerProfile> _playerProfiles = new List<PlayerProfile>();
        static GameSession _instance = null;
        List<string> _trackNames = new List<string>();

        int _currentTrackIndex;
        int _currentSoloProfileIndex;

        ScreenManager _screenManager;

        List<Player> _players = new List<Player>();
        Player _currentPlayer;
        bool _soloGame;

        GameSession()
        {
        }

        public void NextSinglePlayerTrack()
        {

            // The index is advanced before the bounds check, so finishing the last track goes back
            // to the main menu instead of starting another game.
            _currentTrackIndex++;
            if (_currentTrackIndex < TrackDB.Instance.Tracks.Count)
            {
                StartSoloGame();
            }
            else
            {
                LoadingScreen.Load(_screenManager, true, new BackgroundScreen(), 
                    new MainMenuScreen());
                
            }
        }

        public void StartMultiplayerGame()
        {
            _soloGame = false;
            // A fresh list replaces the earlier Player objects, with one Player for each profile
            // in profile order; Players[0] throws when there are no profiles.
            _players = new List<Player>();
            foreach (PlayerProfile profile in _playerProfiles)
            {
                Player player = new Player(profile);
                _players.Add(player);
            }
            CurrentPlayer = Players[0];
           
            InitPlayers();

            LoadingScreen.Load(_screenManager, true, new HotseatGameScreen());
        }

        public void CalculateResults()
        {
            // Position in the time-sorted list is the place. For example, the fastest player gets
            // 6 points and the second gets 4, but a player whose BestTime is TimeSpan.MaxValue
            // gets 0.
            List<Player> players = PlayersByTime;

            for (int i = 0; i < players.Count; i++ )
            {
                players[i].Points+=GetPointsAwarded(i, players[i]);
            }
        }

        public void NextMultiplayerGameTrack()
        {
            _currentTrackIndex++;
            // The game ends once the incremented index equals the number of chosen track names.
            if (_currentTrackIndex == _trackNames.Count)
            {
                SoundManager.Instance.PlayMusic(SoundManager.MusicType.MenuMusic);

                MultiplayerResultsScreen screen = new MultiplayerResultsScreen(
                    MultiplayerResultsScreen.Mode.ShowTotalResults);

                // Pressing the button on the total results screen adds the main menu.
                screen.ButtonEvent += OnAfterMultiplayerResults;
                LoadingScreen.Load(_screenManager, true, new BackgroundScreen(), screen);               

            }
            else
            {
                // Players keep their accumulated Points across tracks; only Init is run between
                // them.
                InitPlayers();

                LoadingScreen.Load(_screenManager, true, new HotseatGameScreen());
            }
        }

        void OnAfterMultiplayerResults(object obj, EventArgs args)
        {
            _screenManager.AddScreen(new MainMenuScreen());
        }


        void InitPlayers()
        {
            foreach (Player player in Players)
            {
                player.Init();
            }
        }

        public void Reset()
        {
            // Players, the current player and _soloGame are left unchanged.
            _playerProfiles.Clear();
            _trackNames.Clear();
            _currentTrackIndex = 0;
        }

        public void StartSoloGame()
        {
            PlayerProfile profile = PlayerProfileDB.Instance.GetCurrentProfile();
            _currentPlayer = new Player(profile);
            _currentPlayer.Init();
            // The existing list is reused and left holding only the solo player.
            _players.Clear();
            _players.Add(_currentPlayer);
            _soloGame = true;

            LoadingScreen.Load(_screenManager, true, new SoloGameScreen());
        }

        public void Restart()
        {
        }

        /// <summary>
        /// Points are indexed by place, so place must be between 0 and 3.
        /// </summary>
        static int[] pointsTable = { 6, 4, 2, 0 };

        public int GetPointsAwarded(int place, Player player)
        {
            if (player.BestTime == TimeSpan.MaxValue)
                return 0;
            return pointsTable[place];
        }
    }
}
