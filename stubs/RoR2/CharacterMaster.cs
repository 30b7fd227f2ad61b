// Stand-in for the game's RoR2.CharacterMaster (the game is not available here).
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>The controller behind a body; it keeps the inventory across bodies.</summary>
    public class CharacterMaster : NetworkBehaviour
    {
        public Inventory inventory
        {
            get { return GetComponent<Inventory>(); }
        }

        public PlayerCharacterMasterController playerCharacterMasterController
        {
            get { return GetComponent<PlayerCharacterMasterController>(); }
        }
    }
}
