// Stand-in for the game's RoR2.Run (the game is not available here).
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>The run in progress; instance is set while one is active.</summary>
    public class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }

        private void OnEnable()
        {
            instance = this;
        }

        private void OnDisable()
        {
            if (instance == this) instance = null;
        }
    }
}
