// Stand-in for Unity's UnityEngine.Networking.NetworkReader (the engine is not available here).
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Networking
{
    // Reads what NetworkWriter wrote, in the same order and encoding. Object references are
    // resolved through the objects spawned on the server, or on a client of another process
    // through those the host spawned there (ClientScene).
    public class NetworkReader
    {
        private readonly byte[] m_Buffer;
        private readonly int m_Length;
        private int m_Position;

        public NetworkReader(byte[] buffer)
        {
            m_Buffer = buffer ?? Array.Empty<byte>();
            m_Length = m_Buffer.Length;
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0 || m_Position + count > m_Length)
                throw new IndexOutOfRangeException("NetworkReader: read past the end of the buffer");
            var span = new ReadOnlySpan<byte>(m_Buffer, m_Position, count);
            m_Position += count;
            return span;
        }

        public byte ReadByte() => Take(1)[0];

        public bool ReadBoolean() => Take(1)[0] != 0;

        public ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));

        public uint ReadUInt32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));

        public float ReadSingle() => BinaryPrimitives.ReadSingleLittleEndian(Take(4));

        public string ReadString()
        {
            int count = ReadUInt16();
            return count == 0 ? string.Empty : Encoding.UTF8.GetString(Take(count));
        }

        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            return new Vector3(x, y, z);
        }

        public Quaternion ReadQuaternion()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            float w = ReadSingle();
            return new Quaternion(x, y, z, w);
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadUInt32());

        public GameObject ReadGameObject()
        {
            var id = ReadNetworkId();
            return id.IsEmpty() ? null : ClientScene.FindLocalObject(id);
        }
    }
}
