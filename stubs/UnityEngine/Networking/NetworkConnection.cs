// Stand-in for Unity's UnityEngine.Networking.NetworkConnection (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    // One end of a link, in-process or to another process. An in-process connection has a peer
    // (the other end): Send serializes the message and hands the bytes to the peer, which runs its
    // handler for the message type at once, before Send returns. A connection to another process
    // has a socket link (NetworkTransport): Send writes the bytes to the socket, and the other
    // process runs the handler when it dispatches its received messages. Each end has the handler
    // table of the side it belongs to.
    public class NetworkConnection
    {
        // -1 for the host's local client link, 0 for a link to a client of its own (or to the host).
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;

        internal NetworkConnection peer;
        internal SocketLink link;
        internal Dictionary<short, NetworkMessageDelegate> handlers;

        public bool isConnected => peer != null || (link != null && !link.closed);

        public virtual bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, 0);

        public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (msg == null) return false;
            var target = peer;
            if (target == null && link == null) return false;
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            if (target == null) return link.Send(msgType, writer.ToArray());
            target.Receive(msgType, writer.ToArray());
            return true;
        }

        // The other process has gone: a server drops the connection, a client loses its ready one.
        internal void LinkClosed()
        {
            isReady = false;
            if (handlers != null && ReferenceEquals(handlers, NetworkServer.handlers)) NetworkServer.Drop(this);
            else if (ReferenceEquals(ClientScene.readyConnection, this)) ClientScene.ClearReady();
        }

        internal void Receive(short msgType, byte[] payload)
        {
            if (handlers == null || !handlers.TryGetValue(msgType, out var handler) || handler == null)
            {
                Console.Error.WriteLine("NetworkConnection " + connectionId + ": no handler for message type " + msgType);
                return;
            }
            var netMsg = new NetworkMessage
            {
                conn = this,
                reader = new NetworkReader(payload),
            };
            try
            {
                handler(netMsg);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("NetworkConnection " + connectionId + ": handler for message type " + msgType + " failed: " + e);
            }
        }

        internal void Unlink()
        {
            NetworkTransport.Close(link);
            var other = peer;
            peer = null;
            isReady = false;
            if (other != null && ReferenceEquals(other.peer, this))
            {
                other.peer = null;
                other.isReady = false;
            }
        }

        public override string ToString() => "connection(" + hostId + ":" + connectionId + ")";
    }
}
