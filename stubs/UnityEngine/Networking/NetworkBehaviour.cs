// Stand-in for Unity's UnityEngine.Networking.NetworkBehaviour (the engine is not available here).
namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity m_MyView;

        private NetworkIdentity myView
        {
            get
            {
                if (m_MyView == null) m_MyView = GetComponent<NetworkIdentity>();
                return m_MyView;
            }
        }

        public NetworkInstanceId netId
        {
            get
            {
                var view = myView;
                // Without a NetworkIdentity this quietly gives the empty id 0, whereas Unity logs
                // an error and does not fall back.
                return view != null ? view.netId : default(NetworkInstanceId);
            }
        }
    }
}
