// Stand-in for UNET's transport layer, UnityEngine.Networking.NetworkTransport (the engine is not available here).
//
// Links between two processes over TCP on 127.0.0.1 only (NetworkServer.Listen(ip, port) on one side,
// NetworkClient.Connect(ip, port) on the other). Every message travels as one frame:
//   int32 length of what follows (little-endian) | int16 msgType | payload (the message's Serialize output)
// A reader thread per link only queues the frames it receives; they are dispatched on the main thread,
// once per engine frame (EngineLoop.Frame calls BeginFrame and EndFrame), or by Poll while a host
// program waits outside frames.
//
// The two processes are kept in step: at the end of every engine frame each link sends a frame
// marker; before its next frame a process waits (at most TimeoutSeconds) until the peer has finished as
// many frames as it has itself since the link opened, and then dispatches exactly what the peer sent
// up to that marker. So each process sees the other's messages of frame N before its own frame N + 1,
// the same way in every run. A closed link is not waited for.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public static class NetworkTransport
    {
        // The transport's own message types; messages of the game and of plug-ins use positive ones.
        internal const short ReadyType = -1;
        internal const short FrameMarkerType = -2;

        // Longest wait for a peer's frame or connection before going on without it.
        public static float TimeoutSeconds = 30f;

        private static readonly List<SocketLink> s_Links = new List<SocketLink>();
        private static TcpListener s_Listener;

        internal static bool IsLoopback(string address)
        {
            return address == "localhost" || (IPAddress.TryParse(address, out var ip) && IPAddress.IsLoopback(ip));
        }

        internal static bool Listen(int port)
        {
            StopListening();
            try
            {
                s_Listener = new TcpListener(IPAddress.Loopback, port);
                s_Listener.Start();
                return true;
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("NetworkTransport: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                s_Listener = null;
                return false;
            }
        }

        internal static void StopListening()
        {
            s_Listener?.Stop();
            s_Listener = null;
        }

        // Connects to 127.0.0.1, retrying while the host is not listening yet, for at most TimeoutSeconds.
        internal static SocketLink Connect(int port, NetworkConnection connection)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                var tcp = new TcpClient();
                try
                {
                    tcp.Connect(IPAddress.Loopback, port);
                    return Open(tcp, connection);
                }
                catch (SocketException)
                {
                    tcp.Dispose();
                    if (clock.Elapsed.TotalSeconds >= TimeoutSeconds) return null;
                    Thread.Sleep(100);
                }
            }
        }

        private static SocketLink Open(TcpClient tcp, NetworkConnection connection)
        {
            tcp.NoDelay = true;
            var link = new SocketLink(tcp, connection);
            connection.link = link;
            s_Links.Add(link);
            link.StartReading();
            return link;
        }

        internal static void Close(SocketLink link)
        {
            if (link == null) return;
            link.Close();
            s_Links.Remove(link);
        }

        private static void AcceptPending()
        {
            while (s_Listener != null && s_Listener.Pending())
                Open(s_Listener.AcceptTcpClient(), NetworkServer.AcceptSocket());
        }

        /// <summary>
        /// Outside frames: accepts waiting clients and dispatches at most one received message (never
        /// past the peer's next frame marker). Returns whether a message was dispatched.
        /// </summary>
        public static bool Poll()
        {
            AcceptPending();
            foreach (var link in s_Links.ToArray())
                if (link.DispatchOne(link.framesSent, false)) return true;
            Retire();
            return false;
        }

        // Before a frame: waits for every open link's peer to have finished as many frames as this
        // process, then dispatches its messages up to that frame's marker.
        internal static void BeginFrame()
        {
            AcceptPending();
            foreach (var link in s_Links.ToArray())
            {
                if (!link.WaitForFrames(link.framesSent, TimeoutSeconds))
                    Console.Error.WriteLine("NetworkTransport: " + link.connection + " did not finish frame " + link.framesSent
                        + " within " + TimeoutSeconds + " s; going on without it");
                while (link.DispatchOne(link.framesSent, true)) { }
            }
            Retire();
        }

        // After a frame: tells every peer that this frame is finished.
        internal static void EndFrame()
        {
            foreach (var link in s_Links.ToArray())
            {
                if (link.closed) continue;
                link.Send(FrameMarkerType, Array.Empty<byte>());
                link.framesSent++;
            }
        }

        // Links whose peer has gone and whose messages are all dispatched are dropped.
        private static void Retire()
        {
            foreach (var link in s_Links.ToArray())
            {
                if (!link.closed || !link.inbox.IsEmpty) continue;
                s_Links.Remove(link);
                link.Close();
                link.connection.LinkClosed();
            }
        }
    }

    // One TCP link and the connection it carries.
    internal sealed class SocketLink
    {
        internal readonly NetworkConnection connection;
        internal readonly ConcurrentQueue<(short msgType, byte[] payload)> inbox = new ConcurrentQueue<(short, byte[])>();
        internal volatile bool closed;
        internal int framesSent;
        private int m_MarkersReceived;
        private int m_MarkersDispatched;
        private readonly TcpClient m_Tcp;
        private readonly NetworkStream m_Stream;
        private readonly object m_SendLock = new object();
        private readonly object m_Arrived = new object();

        internal SocketLink(TcpClient tcp, NetworkConnection connection)
        {
            m_Tcp = tcp;
            m_Stream = tcp.GetStream();
            this.connection = connection;
        }

        internal void StartReading()
        {
            new Thread(Read) { IsBackground = true, Name = "NetworkTransport " + connection }.Start();
        }

        private void Read()
        {
            var header = new byte[4];
            try
            {
                while (true)
                {
                    if (!Fill(header)) break;
                    int length = BinaryPrimitives.ReadInt32LittleEndian(header);
                    if (length < 2) break;
                    var body = new byte[length];
                    if (!Fill(body)) break;
                    short msgType = BinaryPrimitives.ReadInt16LittleEndian(body);
                    var payload = new byte[length - 2];
                    Array.Copy(body, 2, payload, 0, payload.Length);
                    inbox.Enqueue((msgType, payload));
                    if (msgType == NetworkTransport.FrameMarkerType)
                        lock (m_Arrived) { m_MarkersReceived++; Monitor.PulseAll(m_Arrived); }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (m_Arrived) { closed = true; Monitor.PulseAll(m_Arrived); }
        }

        private bool Fill(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = m_Stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        internal bool Send(short msgType, byte[] payload)
        {
            if (closed) return false;
            var frame = new byte[6 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, 2 + payload.Length);
            BinaryPrimitives.WriteInt16LittleEndian(frame.AsSpan(4), msgType);
            payload.CopyTo(frame, 6);
            try
            {
                lock (m_SendLock) m_Stream.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                closed = true;
                return false;
            }
        }

        internal bool WaitForFrames(int frames, float timeoutSeconds)
        {
            var clock = Stopwatch.StartNew();
            lock (m_Arrived)
            {
                while (!closed && m_MarkersReceived < frames)
                {
                    int left = (int)(timeoutSeconds * 1000 - clock.ElapsedMilliseconds);
                    if (left <= 0) return false;
                    Monitor.Wait(m_Arrived, left);
                }
            }
            return true;
        }

        // Dispatches the next message if the peer sent it before its frame marker number frames (in a
        // frame) or before its next marker (outside frames); everything once the peer has gone.
        internal bool DispatchOne(int frames, bool inFrame)
        {
            if (!inbox.TryPeek(out var next)) return false;
            bool marker = next.msgType == NetworkTransport.FrameMarkerType;
            if (!closed && m_MarkersDispatched >= (marker || inFrame ? frames : frames + 1)) return false;
            inbox.TryDequeue(out _);
            if (marker)
            {
                m_MarkersDispatched++;
                return true;
            }
            if (next.msgType == NetworkTransport.ReadyType) connection.isReady = true;
            else connection.Receive(next.msgType, next.payload);
            return true;
        }

        internal void Close()
        {
            closed = true;
            try { m_Tcp.Close(); } catch (SocketException) { }
        }
    }
}
