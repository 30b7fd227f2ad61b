// Stand-in for Unity's UnityEngine.Networking.NetworkInstanceId (the engine is not available here).
using System;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unity defines == and != for this struct; this stub does not.
    /// </summary>
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        private readonly uint m_Value;

        public NetworkInstanceId(uint value)
        {
            m_Value = value;
        }

        public uint Value => m_Value;

        public bool IsEmpty() => m_Value == 0;

        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;

        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);

        public override int GetHashCode() => (int)m_Value;

        public override string ToString() => m_Value.ToString();
    }
}
