// Stand-in for UnityEngine.MonoBehaviour (Unity is not available here).
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool enableSent;
        internal bool started;
        internal bool startQueued;

        internal override void OnAdded()
        {
            if (gameObjectRef.activeInHierarchy) OnBecameActive();
        }

        internal override void OnBecameActive()
        {
            if (!awoken)
            {
                awoken = true;
                Messages.Send(this, "Awake");
                if (isDestroyed || !gameObjectRef.activeInHierarchy) return;
            }
            if (enabledFlag) Enable();
        }

        internal override void OnBecameInactive() => Disable();

        internal override void OnEnabledChanged(bool nowEnabled)
        {
            if (!awoken) return;
            if (nowEnabled) Enable();
            else Disable();
        }

        private void Enable()
        {
            if (enableSent) return;
            enableSent = true;
            Messages.Send(this, "OnEnable");
            if (!started && !startQueued)
            {
                startQueued = true;
                EngineLoop.QueueStart(this);
            }
        }

        private void Disable()
        {
            if (!enableSent) return;
            enableSent = false;
            Messages.Send(this, "OnDisable");
        }

        internal override void OnDestroyedWithObject()
        {
            Disable();
            if (awoken) Messages.Send(this, "OnDestroy");
        }

        internal override void OnDestroyedAlone() => OnDestroyedWithObject();

        internal override void AfterClone()
        {
            awoken = false;
            enableSent = false;
            started = false;
            startQueued = false;
        }
    }
}
