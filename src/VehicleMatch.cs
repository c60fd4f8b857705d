using UnityEngine;

namespace RaftSpeedometer
{
    /// <summary>What is under the player's feet, and the root transform that gets moved.</summary>
    internal struct VehicleMatch
    {
        public Transform Root;
        public VehicleKind Kind;
        /// <summary>
        /// Found means a root transform was matched; Kind is not consulted.
        /// </summary>
        public bool Found { get { return Root != null; } }
    }
}
