using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    /// <summary>
    /// A vehicle's particle state, laid out by Vehicle.GetSyncData, that a recording starts from.
    /// </summary>
    [System.Serializable]
    public class VehicleSyncData
    {
        public List<Vector2> Data;

        public void CopyTo(VehicleSyncData other)
        {
            other.Data = new List<Vector2>(Data);
        }
    }
}
