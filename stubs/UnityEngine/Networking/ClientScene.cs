// Stand-in for Unity's UnityEngine.Networking.ClientScene (the engine is not available here).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class ClientScene
    {
        private static NetworkConnection s_ReadyConnection;
        private static readonly Dictionary<uint, NetworkIdentity> s_Objects = new Dictionary<uint, NetworkIdentity>();

        // The client-side connection that was last made ready, or null.
        public static NetworkConnection readyConnection => s_ReadyConnection;

        // Marks both ends of a client link ready (over a socket link: tells the server) and makes
        // it this process's ready connection.
        public static bool Ready(NetworkConnection conn)
        {
            if (conn == null || !conn.isConnected) return false;
            conn.isReady = true;
            if (conn.peer != null) conn.peer.isReady = true;
            else conn.link.Send(NetworkTransport.ReadyType, System.Array.Empty<byte>());
            s_ReadyConnection = conn;
            return true;
        }

        // On a client of another process: the object the host spawned under netId, built here by
        // the game; hasAuthority when the host gave this client authority over it.
        public static void AddSpawnedObject(GameObject obj, NetworkInstanceId netId, bool hasAuthority)
        {
            var identity = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity == null) return;
            identity.SetNetId(netId);
            identity.SetLocalAuthority(hasAuthority);
            s_Objects[netId.Value] = identity;
        }

        // Connects the host's own client to the running NetworkServer (server-side hostId -1).
        public static NetworkClient ConnectLocalServer()
        {
            var client = new NetworkClient();
            client.Link(-1, true);
            return client;
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            var identity = FindLocalIdentity(netId);
            return identity != null ? identity.gameObject : null;
        }

        // The server's objects where a server runs, otherwise those spawned on this client.
        internal static NetworkIdentity FindLocalIdentity(NetworkInstanceId netId)
        {
            if (NetworkServer.active) return NetworkServer.FindLocalIdentity(netId);
            if (!s_Objects.TryGetValue(netId.Value, out var identity)) return null;
            if (identity == null) s_Objects.Remove(netId.Value);
            return identity;
        }

        internal static void ClearReady()
        {
            s_ReadyConnection = null;
        }
    }
}
