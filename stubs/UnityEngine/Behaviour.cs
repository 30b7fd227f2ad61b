// Stand-in for UnityEngine.Behaviour (Unity is not available here).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (!isDestroyed && gameObjectRef != null && gameObjectRef.activeInHierarchy)
                    OnEnabledChanged(value);
            }
        }

        public bool isActiveAndEnabled => !isDestroyed && enabledFlag && gameObjectRef != null && gameObjectRef.activeInHierarchy;

        internal virtual void OnEnabledChanged(bool nowEnabled)
        {
        }
    }
}
