// Stand-in for Unity's UnityEngine.Networking.NetworkClient (the engine is not available here).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    // A client of the in-process NetworkServer, or of a host in another process (TCP on 127.0.0.1,
    // when this process runs no server). NetworkClient.active is true while at least one client
    // is connected.
    public class NetworkClient
    {
        private static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();

        internal readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private NetworkConnection m_Connection;

        public static bool active => s_Clients.Count > 0;

        public static List<NetworkClient> allClients => s_Clients;

        public NetworkConnection connection => m_Connection;

        public bool isConnected => m_Connection != null && m_Connection.isConnected;

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public void Connect(string serverIp, int serverPort)
        {
            if (NetworkServer.active) { Link(serverPort, false); return; }
            // Only loopback addresses connect; any other address returns with nothing done,
            // whereas Unity's client also connects to remote hosts.
            if (!NetworkTransport.IsLoopback(serverIp)) return;
            if (isConnected) Disconnect();
            var conn = new NetworkConnection { hostId = 0, connectionId = 0, handlers = handlers };
            if (NetworkTransport.Connect(serverPort, conn) == null) return;
            m_Connection = conn;
            if (!s_Clients.Contains(this)) s_Clients.Add(this);
        }

        internal bool Link(int serverPort, bool local)
        {
            if (isConnected) Disconnect();
            m_Connection = NetworkServer.Accept(this, serverPort, local);
            if (m_Connection == null) return false;
            if (!s_Clients.Contains(this)) s_Clients.Add(this);
            return true;
        }

        public void Disconnect()
        {
            var conn = m_Connection;
            if (conn != null)
            {
                if (ReferenceEquals(ClientScene.readyConnection, conn)) ClientScene.ClearReady();
                if (conn.peer != null) NetworkServer.Drop(conn.peer);
                conn.Unlink();
            }
            s_Clients.Remove(this);
        }
    }
}
