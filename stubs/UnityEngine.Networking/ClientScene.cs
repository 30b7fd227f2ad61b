// Stand-in for Unity's UnityEngine.Networking.ClientScene (the engine is not available here).
namespace UnityEngine.Networking
{
    public class ClientScene
    {
        private static NetworkConnection s_ReadyConnection;

        // The client-side connection that was last made ready, or null.
        public static NetworkConnection readyConnection => s_ReadyConnection;

        // Marks both ends of a client link ready and makes it this process's ready connection.
        public static bool Ready(NetworkConnection conn)
        {
            if (conn == null || !conn.isConnected) return false;
            conn.isReady = true;
            conn.peer.isReady = true;
            s_ReadyConnection = conn;
            return true;
        }

        // Connects the host's own client to the running NetworkServer (server-side hostId -1).
        public static NetworkClient ConnectLocalServer()
        {
            var client = new NetworkClient();
            client.Link(-1, true);
            return client;
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.FindLocalObject(netId);

        internal static void ClearReady()
        {
            s_ReadyConnection = null;
        }
    }
}
