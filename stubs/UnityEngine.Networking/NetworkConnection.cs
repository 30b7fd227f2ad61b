// Stand-in for Unity's UnityEngine.Networking.NetworkConnection (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    // One end of an in-process link. Every connection has a peer (the other end) and the handler
    // table of the side it belongs to. Send serializes the message and hands the bytes to the
    // peer, which runs its handler for the message type at once, before Send returns.
    public class NetworkConnection
    {
        // -1 for the host's local client link, 0 for a link to a client of its own.
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;

        internal NetworkConnection peer;
        internal Dictionary<short, NetworkMessageDelegate> handlers;

        public bool isConnected => peer != null;

        public virtual bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, 0);

        public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            var target = peer;
            if (target == null || msg == null) return false;
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            target.Receive(msgType, writer.ToArray(), channelId);
            return true;
        }

        internal void Receive(short msgType, byte[] payload, int channelId)
        {
            if (handlers == null || !handlers.TryGetValue(msgType, out var handler) || handler == null)
            {
                Console.Error.WriteLine("NetworkConnection " + connectionId + ": no handler for message type " + msgType);
                return;
            }
            var netMsg = new NetworkMessage
            {
                msgType = msgType,
                conn = this,
                reader = new NetworkReader(payload),
                channelId = channelId,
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
