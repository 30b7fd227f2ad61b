// Stand-in for Unity's UnityEngine.Networking.NetworkServer (the engine is not available here).
//
// In-process server. A host program turns the network on like this:
//   NetworkServer.Listen(7777);                       // NetworkServer.active becomes true
//   NetworkClient host = ClientScene.ConnectLocalServer();
//                                                     // host's own client: server-side hostId -1
//   NetworkClient remote = new NetworkClient();
//   remote.Connect("localhost", 7777);                // a client of its own: server-side hostId 0
//   ClientScene.Ready(remote.connection);             // marks both ends ready and sets
//                                                     // ClientScene.readyConnection
//   NetworkServer.Spawn(bodyObject);                  // gives its NetworkIdentity a netId
//   bodyObject.GetComponent<NetworkIdentity>().AssignClientAuthority(NetworkServer.connections[i]);
//   ...
//   NetworkServer.Shutdown();                         // drops every client and spawned object
// Messages are delivered synchronously: Send on one end runs the handler registered for that
// message type on the other end before Send returns.
// A client in another process: the host also calls NetworkServer.Listen("127.0.0.1", port); the
// other process calls NetworkClient.Connect("127.0.0.1", port) with no server of its own, and
// ClientScene.Ready on its connection. That link is TCP (NetworkTransport): its server-side
// connection (hostId 0) is in connections once accepted, ready once the client says so, and
// messages over it are handled when the receiving process dispatches them, once per frame.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        private static bool s_Active;
        private static int s_ListenPort = -1;
        private static int s_NextConnectionId;
        private static uint s_NextNetId = 1;
        private static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        private static readonly ReadOnlyCollection<NetworkConnection> s_ReadOnlyConnections = s_Connections.AsReadOnly();
        private static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly Dictionary<uint, NetworkIdentity> s_Objects = new Dictionary<uint, NetworkIdentity>();

        private NetworkServer()
        {
        }

        public static bool active => s_Active;

        // Server-side ends of all client links, the host's local one included.
        public static ReadOnlyCollection<NetworkConnection> connections => s_ReadOnlyConnections;

        public static bool Listen(int serverPort)
        {
            s_Active = true;
            s_ListenPort = serverPort;
            return true;
        }

        // Also accepts clients of other processes on the address (127.0.0.1 only) and port.
        public static bool Listen(string ipAddress, int serverPort)
        {
            if (!NetworkTransport.IsLoopback(ipAddress) || !NetworkTransport.Listen(serverPort)) return false;
            return Listen(serverPort);
        }

        internal static Dictionary<short, NetworkMessageDelegate> handlers => s_Handlers;

        // The server-side end of a client link accepted from another process.
        internal static NetworkConnection AcceptSocket()
        {
            var conn = new NetworkConnection { hostId = 0, connectionId = s_NextConnectionId++, handlers = s_Handlers };
            s_Connections.Add(conn);
            return conn;
        }

        public static void Shutdown()
        {
            foreach (var client in new List<NetworkClient>(NetworkClient.allClients))
                client.Disconnect();
            NetworkTransport.StopListening();
            foreach (var conn in s_Connections)
                conn.Unlink();
            s_Connections.Clear();
            s_Handlers.Clear();
            s_Objects.Clear();
            s_ListenPort = -1;
            s_Active = false;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            s_Handlers[msgType] = handler;
        }

        public static void Spawn(GameObject obj)
        {
            if (!s_Active || obj == null) return;
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) return;
            if (identity.netId.IsEmpty()) identity.SetNetId(new NetworkInstanceId(s_NextNetId++));
            s_Objects[identity.netId.Value] = identity;
        }

        internal static NetworkIdentity FindLocalIdentity(NetworkInstanceId netId)
        {
            if (!s_Objects.TryGetValue(netId.Value, out var identity)) return null;
            if (identity == null)
            {
                // Destroyed since it was spawned.
                s_Objects.Remove(netId.Value);
                return null;
            }
            return identity;
        }

        // Links a client to this server; returns the client-side end, or null when the server
        // is not running or listens on another port (serverPort < 0 skips the port check).
        internal static NetworkConnection Accept(NetworkClient client, int serverPort, bool local)
        {
            if (!s_Active || (serverPort >= 0 && serverPort != s_ListenPort)) return null;
            int id = s_NextConnectionId++;
            var serverSide = new NetworkConnection { hostId = local ? -1 : 0, connectionId = id, handlers = s_Handlers };
            var clientSide = new NetworkConnection { hostId = local ? -1 : 0, connectionId = id, handlers = client.handlers };
            serverSide.peer = clientSide;
            clientSide.peer = serverSide;
            s_Connections.Add(serverSide);
            return clientSide;
        }

        internal static void Drop(NetworkConnection serverSide)
        {
            if (serverSide == null) return;
            s_Connections.Remove(serverSide);
            foreach (var identity in s_Objects.Values)
                if (identity != null && ReferenceEquals(identity.clientAuthorityOwner, serverSide))
                    identity.RemoveClientAuthority(serverSide);
        }
    }
}
