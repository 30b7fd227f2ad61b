// Stand-in for the game's RoR2.GenericOwnership (the game is not available here).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>Names the object that owns this one.</summary>
    public class GenericOwnership : NetworkBehaviour
    {
        public GameObject ownerObject { get; set; }
    }
}
