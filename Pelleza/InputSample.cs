namespace Pelleza
{
    /// <summary>
    /// One frame of a player's input, as a ghost recording stores it.
    /// </summary>
    [System.Serializable]
    public class InputSample
    {
        public float Throttle;
        public float Roll;
        public bool FlipX;
        public bool FlipY;
        public bool UseBoost;
    }
}
