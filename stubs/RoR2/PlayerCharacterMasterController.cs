// Stand-in for the game's RoR2.PlayerCharacterMasterController (the game is not available here).
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>Marks a master as a player's, linked to the player's network user.</summary>
    public class PlayerCharacterMasterController : NetworkBehaviour
    {
        public NetworkUser networkUser { get; set; }
    }
}
