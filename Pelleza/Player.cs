/*
 * Holds one player's race state and drives their vehicle from the keyboard, recording each input
 * sample so that a run can be replayed as a ghost. Reset creates the vehicle, and a ghost vehicle
 * when GhostRecording is set, registers them with the track and the trick counter, and starts a
 * fresh recording. HandleInput is then called each update to apply live input and step the ghost
 * through its recording in lockstep. SaveGhost turns the current recording into GhostRecording,
 * which the file methods load and store through TrackDB. ResetForReplay and UpdateReplay play
 * CurrentRecording back on the main vehicle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    public class Player
    {
        /// <summary>
        /// The recording played back by GhostVehicle; while it is null, Reset creates no ghost.
        /// </summary>
        public GhostData GhostRecording = null;
        // Input recording for ghost replay
        public GhostData CurrentRecording = new GhostData();

        public Vehicle Vehicle = null;
        public Vehicle GhostVehicle = null;

        /// <summary>
        /// MaxValue means no finished run, which the hot-seat sort and the leader checks rely on.
        /// </summary>
        public TimeSpan BestTime;

        public PlayerProfile Profile;

        /// <summary>
        /// Remaining budget on this track; TimeUsed adds up the time of earlier attempts.
        /// </summary>
        public TimeSpan TimeLeft;
        public TimeSpan TimeUsed = TimeSpan.Zero;

        public List<TimeSpan> LapTimes = new List<TimeSpan>();
        public int CurrentLap = -1;

        /// <summary>
        /// Negative during the countdown, because Reset and ResetForReplay set it to minus the
        /// countdown length.
        /// </summary>
        public TimeSpan TotalTime = TimeSpan.Zero;
        public TimeSpan StartTime = TimeSpan.Zero;

        public TimeSpan TargetTime;

        public List<TimeSpan> CheckpointTimes = new List<TimeSpan>();

        public int Points = 0;

        /// <summary>
        /// A plain delegate field rather than an event, so an owner replaces it by assignment and
        /// only the last one assigned is called.
        /// </summary>
        public EventHandler<EventArgs> PlayerRestart;

        public Player(PlayerProfile profile)
        {
            Profile = profile;
            Points = 0;
        }

        public void Init()
        {
            // MaxValue means the budget is unlimited until a screen computes TimeLeft.
            TimeLeft = TimeSpan.MaxValue;

            BestTime = TimeSpan.MaxValue;
            TimeUsed = TimeSpan.Zero;
            TotalTime = TimeSpan.Zero;
            TargetTime = TimeSpan.MaxValue;

            GhostRecording = null;
            CurrentRecording = new GhostData();
        }

        public void LoadGhostFromFile()
        {
            GhostRecording = TrackDB.Instance.LoadGhostData(GameSession.Instance.CurrentTrackName, Profile);
        }
        public void SaveGhostToFile()
        {
            if (GhostRecording != null)
            {
                TrackDB.Instance.SaveGhostData(GhostRecording, GameSession.Instance.CurrentTrackName, Profile);
            }
        }

        #region Replay

        bool _firstReplayUpdate = false;
        public void ResetForReplay()
        {
            // Defers the sync-data setup to the first UpdateReplay call.
            _firstReplayUpdate = true;

            // Player
            CurrentLap = -1;
            // The ghost is taken off the track for a replay, leaving only the main vehicle
            // replaying the recorded inputs.
            if (GhostVehicle != null)
            {
                TrickCounter.Instance.RemovePlayer(GhostVehicle);
                Track.Instance.RemoveObject(GhostVehicle);
                GhostVehicle = null;
            }
            if (Vehicle == null)
            {
                Vehicle = new Vehicle(this, Track.Instance.PlayerStartPoint);
                Track.Instance.AddObject(Vehicle);
                TrickCounter.Instance.AddPlayer(Vehicle);
            }
            Vehicle.Reset();
            TrickCounter.Instance.ResetPlayerTricks(Vehicle);

            TotalTime = -Constants.CountdownTime;
        }

        public void UpdateReplay(InputState input)
        {
            if (_firstReplayUpdate)
            {
                _firstReplayUpdate = false;
                // Before the first sample is applied, the vehicle is put into the physics state
                // saved at the start of the recording, and the read position is rewound; each
                // later call applies one sample and advances by one.
                Vehicle.SetSyncData(CurrentRecording.SyncData);
                CurrentRecording.Reset();
            }

            DoInput(CurrentRecording.GetCurrentInput(), Vehicle);
            CurrentRecording.Advance();
        }

        #endregion

        public void Remove()
        {
            if (Vehicle != null)
            {
                Track.Instance.RemoveObject(Vehicle);
                TrickCounter.Instance.RemovePlayer(Vehicle);
                Vehicle = null;
            }
            if (GhostVehicle != null)
            {
                Track.Instance.RemoveObject(GhostVehicle);
                TrickCounter.Instance.RemovePlayer(GhostVehicle);
                GhostVehicle = null;
            }
        }

        public void Reset(Vehicle.PlayerEventDelegate playerEvent)
        {
            // Need to create the player?
            if (Vehicle == null)
            {
                Vehicle = new Vehicle(this, Track.Instance.PlayerStartPoint);
                // The handler is attached only when the vehicle is created; later Reset calls with
                // another handler leave the first one attached.
                Vehicle.PlayerEventHandler += playerEvent;
                Track.Instance.AddObject(Vehicle);
                TrickCounter.Instance.AddPlayer(Vehicle);
            }
            if (GhostRecording != null && GhostVehicle == null)
            {
                GhostVehicle = new Vehicle(this, Track.Instance.PlayerStartPoint, GhostRecording.ColorIndex);
                Track.Instance.AddObject(GhostVehicle);
                TrickCounter.Instance.AddPlayer(GhostVehicle);
            }

            Vehicle.Reset();
            TrickCounter.Instance.ResetPlayerTricks(Vehicle);
            if (GhostVehicle != null)
            {
                // Marked as a ghost before each Reset, while the main vehicle never is.
                GhostVehicle.IsGhost = true;
                GhostVehicle.Reset();
                TrickCounter.Instance.ResetPlayerTricks(GhostVehicle);
            }

            CurrentLap = -1;

            TotalTime = -Constants.CountdownTime;

            // A fresh, empty input list marks a new run; HandleInput uses a count of zero to
            // trigger its one-time start setup.
            CurrentRecording.Inputs = new List<InputSample>();
            CurrentRecording.ColorIndex = Profile.ColorIndex;
        }

        public void HandleInput(InputState input, bool updateGhostOnly)
        {
            // Only update once
            if (CurrentRecording.Inputs.Count == 0)
            {
                // Set ghost player to starting point
                if (GhostRecording != null && GhostRecording.Inputs.Count > 0)
                {
                    // Create physics sync data from first ghost recording for replay
                    GhostVehicle.SetSyncData(GhostRecording.SyncData);
                    // Rewinding at the first update of the run keeps the ghost's sample index
                    // equal to this run's sample count. While updateGhostOnly keeps samples from
                    // being recorded, the count stays zero and this block runs again on every
                    // call.
                    GhostRecording.Reset(); ;
                }
                // Create physics sync data for this recording
                CurrentRecording.SyncData = Vehicle.GetSyncData();
            }

            // Checked even when updateGhostOnly is set, so a restart works during the countdown as
            // well.
            CheckPlayerRestart(input);

            // Update this with user input when allowed.
            if (!updateGhostOnly)
                UpdateInput(input);

            // Update ghost
            if (GhostRecording != null)
            {
                // The ghost takes one recorded sample per call, in step with the live samples.
                DoInput(GhostRecording.GetCurrentInput(), GhostVehicle);
                GhostRecording.Advance();
            }
        }

        public void SaveGhost()
        {
            GhostRecording = new GhostData();
            // A new object is created on each save, so a recording already handed to another
            // player as their ghost is replaced, not overwritten, by this player's next save.
            CurrentRecording.CopyTo(GhostRecording);
        }

        private void UpdateInput(InputState input)
        {
            // Only the first keyboard slot is read, so every profile's keys come from the same
            // keyboard.
            KeyboardState newState = input.CurrentKeyboardStates[0];
            KeyboardState prevState = input.LastKeyboardStates[0];

            InputSample sample = new InputSample();
            sample.Throttle = 0;
            sample.Roll = 0;
            sample.FlipX = false;
            sample.FlipY = false;
            sample.UseBoost = false;

            if (newState.IsKeyDown(Profile.Keyb.Throttle))
            {
                sample.Throttle = 1;
            }
            if (newState.IsKeyDown(Profile.Keyb.Boost))
            {
                sample.UseBoost = true;
            }
            // RollUp wins when both roll keys are held.
            if (newState.IsKeyDown(Profile.Keyb.RollUp))
            {
                sample.Roll = -1;
            }
            else if (newState.IsKeyDown(Profile.Keyb.RollDown))
            {
                sample.Roll = +1;
            }
            // A flip fires only on the key press, so holding the key records a single flip.
            if (newState.IsKeyDown(Profile.Keyb.FlipX) && prevState.IsKeyUp(Profile.Keyb.FlipX))
            {
                sample.FlipX = true;
            }
            if (newState.IsKeyDown(Profile.Keyb.FlipY) && prevState.IsKeyUp(Profile.Keyb.FlipY))
            {
                sample.FlipY = true;
            }

            DoInput(sample, Vehicle);
            // Stored after being applied, giving one sample per update for later replay.
            CurrentRecording.Inputs.Add(sample);
        }

        public void CheckPlayerRestart(InputState input)
        {
            KeyboardState newState = input.CurrentKeyboardStates[0];
            KeyboardState prevState = input.LastKeyboardStates[0];

            // Fires only on the press, not while the key is held.
            if (newState.IsKeyDown(Profile.Keyb.Restart) && prevState.IsKeyUp(Profile.Keyb.Restart))
                if (PlayerRestart != null)
                    PlayerRestart(this, EventArgs.Empty);
        }

        private void DoInput(InputSample sample, Vehicle vehicle)
        {
            vehicle.Throttle = sample.Throttle;
            vehicle.Roll = sample.Roll;
            vehicle.UseBoost = sample.UseBoost;

            if (sample.FlipX)
                vehicle.FlipX();
            if (sample.FlipY)
                vehicle.FlipY();
        }

        /// <summary>
        /// Ascending best time; SortByPoints below sorts by descending points.
        /// </summary>
        public static int SortByTime(Player a, Player b)
        {
            return a.BestTime.CompareTo(b.BestTime);
        }
        public static int SortByPoints(Player a, Player b)
        {
            return b.Points.CompareTo(a.Points);
        }
    }
}
