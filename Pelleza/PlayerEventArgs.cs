using System;

namespace Pelleza
{
    /// <summary>
    /// What a Vehicle reports to its player's screen. Data is the Checkpoint for the checkpoint
    /// events, the value as a float for throttle and boost, and null otherwise.
    /// </summary>
    public class PlayerEventArgs : EventArgs
    {
        public enum EventType
        {
            OnCheckpoint,
            OnWrongCheckpoint,
            OnWrongDirection,
            OnUpdateThrottle,
            OnUpdateBoost,
            OnChangeDirection,
            OnBrake,
            OnDied,
            OnReset,
            OnRetire
        }

        EventType _type;
        object _data;

        public PlayerEventArgs(EventType type, object data)
        {
            _type = type;
            _data = data;
        }

        public EventType Type
        {
            get { return _type; }
        }

        public object Data
        {
            get { return _data; }
        }
    }
}
