// Stand-in for the game's RoR2.Networking.NetworkManagerSystem (the game is not available here).
// Host entry: a host that starts a server or a client calls OnStartServer() / OnStartClient(client)
// on a NetworkManagerSystem component, which raises onStartServerGlobal / onStartClientGlobal.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Networking
{
    /// <summary>
    /// The game's network manager. Its global events tell listeners that a server or a client
    /// has started, so they can register their message handlers.
    /// </summary>
    public class NetworkManagerSystem : MonoBehaviour
    {
        public static event Action onStartServerGlobal;
        public static event Action<NetworkClient> onStartClientGlobal;

        public virtual void OnStartServer()
        {
            onStartServerGlobal?.Invoke();
        }

        public virtual void OnStartClient(NetworkClient client)
        {
            onStartClientGlobal?.Invoke(client);
        }
    }
}
