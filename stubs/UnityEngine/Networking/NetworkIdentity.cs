// Stand-in for Unity's UnityEngine.Networking.NetworkIdentity (the engine is not available here).
namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        private NetworkInstanceId m_NetId;
        private NetworkConnection m_ClientAuthorityOwner;
        private bool m_LocalAuthority;

        public NetworkInstanceId netId => m_NetId;

        // The server-side connection of the client that has authority over this object, or null
        // when the server itself has authority.
        public NetworkConnection clientAuthorityOwner => m_ClientAuthorityOwner;

        // True on the peer that controls this object: the server for objects without a client
        // owner, otherwise the client whose ready connection is the other end of the owner (in
        // another process: the client the host spawned it on with authority).
        public bool hasAuthority
        {
            get
            {
                if (m_LocalAuthority) return true;
                if (m_ClientAuthorityOwner == null) return NetworkServer.active;
                var local = ClientScene.readyConnection;
                return local != null && ReferenceEquals(local.peer, m_ClientAuthorityOwner);
            }
        }

        public bool AssignClientAuthority(NetworkConnection conn)
        {
            if (!NetworkServer.active || conn == null) return false;
            m_ClientAuthorityOwner = conn;
            return true;
        }

        public bool RemoveClientAuthority(NetworkConnection conn)
        {
            if (!NetworkServer.active || conn == null || !ReferenceEquals(m_ClientAuthorityOwner, conn)) return false;
            m_ClientAuthorityOwner = null;
            return true;
        }

        internal void SetNetId(NetworkInstanceId id)
        {
            m_NetId = id;
        }

        internal void SetLocalAuthority(bool authority)
        {
            m_LocalAuthority = authority;
        }
    }
}
