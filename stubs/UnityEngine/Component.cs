// Stand-in for UnityEngine.Component (Unity is not available here).

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject => gameObjectRef;

        public Transform transform => gameObjectRef?.transform;

        internal override string GetObjectName() => gameObjectRef != null ? gameObjectRef.name : base.GetObjectName();

        internal override void SetObjectName(string value)
        {
            if (gameObjectRef != null) gameObjectRef.name = value;
            else base.SetObjectName(value);
        }

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);

        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();

        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();

        // Lifecycle hooks driven by GameObject; behaviours override them.
        internal virtual void OnAdded()
        {
        }

        internal virtual void OnBecameActive()
        {
        }

        internal virtual void OnBecameInactive()
        {
        }

        internal virtual void OnDestroyedWithObject()
        {
        }

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            if (this is Transform)
            {
                Debug.LogWarning("Destroying the Transform component of a GameObject is not allowed; destroy the GameObject instead.");
                return;
            }
            OnDestroyedAlone();
            gameObjectRef?.Detach(this);
            MarkDestroyed();
        }

        internal virtual void OnDestroyedAlone()
        {
        }
    }
}
