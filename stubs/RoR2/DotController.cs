// Stand-in for the game's RoR2.DotController (the game is not available here).
using UnityEngine.Networking;

namespace RoR2
{
    public class DotController : NetworkBehaviour
    {
        public enum DotIndex
        {
            None = -1,
        }
    }
}
