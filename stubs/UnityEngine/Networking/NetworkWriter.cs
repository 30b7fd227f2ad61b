// Stand-in for Unity's UnityEngine.Networking.NetworkWriter (the engine is not available here).
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
    // Little-endian binary writer over a growing byte buffer. Object references travel as the
    // NetworkInstanceId of their NetworkIdentity (0 for null or an object without one).
    public class NetworkWriter
    {
        private byte[] m_Buffer = new byte[64];
        private int m_Position;

        public NetworkWriter()
        {
        }

        public byte[] ToArray()
        {
            var result = new byte[m_Position];
            Array.Copy(m_Buffer, result, m_Position);
            return result;
        }

        private Span<byte> Reserve(int count)
        {
            if (m_Position + count > m_Buffer.Length)
            {
                var grown = new byte[Math.Max(m_Buffer.Length * 2, m_Position + count)];
                Array.Copy(m_Buffer, grown, m_Position);
                m_Buffer = grown;
            }
            var span = new Span<byte>(m_Buffer, m_Position, count);
            m_Position += count;
            return span;
        }

        public void Write(byte value) => Reserve(1)[0] = value;


        public void Write(bool value) => Reserve(1)[0] = value ? (byte)1 : (byte)0;


        public void Write(ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(Reserve(2), value);

        public void Write(int value) => BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), value);

        public void Write(uint value) => BinaryPrimitives.WriteUInt32LittleEndian(Reserve(4), value);



        public void Write(float value) => BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), value);


        // A ushort byte count followed by the UTF-8 bytes; null is written as an empty string.
        public void Write(string value)
        {
            var bytes = value == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(value);
            // Here the limit is 65535 bytes and the failure is an ArgumentException, whereas
            // Unity's writer throws IndexOutOfRangeException from 32768 bytes on.
            if (bytes.Length > ushort.MaxValue) throw new ArgumentException("NetworkWriter: string too long", nameof(value));
            Write((ushort)bytes.Length);
            bytes.CopyTo(Reserve(bytes.Length));
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        /// <summary>
        /// The id goes out as a fixed four bytes here, whereas Unity's writer packs it as a
        /// variable-length integer, so the bytes differ from Unity's for the same id.
        /// </summary>
        public void Write(NetworkInstanceId value) => Write(value.Value);

        public void Write(NetworkIdentity value) => Write(value != null ? value.netId : default(NetworkInstanceId));

        public void Write(GameObject value)
        {
            NetworkIdentity identity = value != null ? value.GetComponent<NetworkIdentity>() : null;
            Write(identity);
        }
    }
}
