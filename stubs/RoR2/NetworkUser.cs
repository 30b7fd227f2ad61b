// Stand-in for the game's RoR2.NetworkUser (the game is not available here).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>A player in the session; the local user when the player is on this machine.</summary>
    public class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> instancesList = new List<NetworkUser>();

        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList =
            new ReadOnlyCollection<NetworkUser>(instancesList);

        public LocalUser localUser { get; set; }

        private void OnEnable()
        {
            if (!instancesList.Contains(this)) instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }
    }
}
