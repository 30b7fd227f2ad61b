// Stand-in for UnityEngine.Object (Unity is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;
        private static readonly List<Object> liveObjects = new List<Object>();
        private static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();

        private struct PendingDestroy
        {
            public Object target;
            public double time;
        }

        private int instanceId;
        private string objectName = string.Empty;
        internal bool isDestroyed;
        internal bool keepOnLoad;

        public Object()
        {
            Register();
        }

        private void Register()
        {
            // Ids here count up from 1, whereas Unity gives objects made at runtime negative ids,
            // so only their uniqueness matches Unity.
            instanceId = ++nextInstanceId;
            isDestroyed = false;
            liveObjects.Add(this);
        }

        public string name
        {
            get => GetObjectName();
            set => SetObjectName(value);
        }

        internal virtual string GetObjectName() => objectName;

        internal virtual void SetObjectName(string value) => objectName = value ?? string.Empty;

        /// <summary>
        /// The value is only stored and nothing in this stub reads it, whereas Unity acts on these
        /// flags when hiding, saving and unloading objects.
        /// </summary>
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            if (other == null) return this == null;
            return false;
        }

        public override int GetHashCode() => instanceId;

        private static bool IsAlive(Object o) => (object)o != null && !o.isDestroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null;
            bool yNull = (object)y == null;
            if (xNull && yNull) return true;
            if (yNull) return !IsAlive(x);
            if (xNull) return !IsAlive(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        // Live objects in creation order.
        internal static IEnumerable<T> LiveOfType<T>() where T : class
        {
            var snapshot = liveObjects.ToArray();
            foreach (var o in snapshot)
                if (!o.isDestroyed && o is T t) yield return t;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            // Without a delay the object goes at the end of the current frame.
            double due = t > 0f ? Time.time + (double)t : double.NegativeInfinity;
            pendingDestroys.Add(new PendingDestroy { target = obj, time = due });
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj)) return;
            obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsAlive(target)) return;
            // For a component or a child object this marks the whole root hierarchy to be kept,
            // whereas Unity only logs a warning and keeps nothing unless the object is a root
            // GameObject or sits on one.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.keepOnLoad = true;
            else
                target.keepOnLoad = true;
        }

        // Runs the deferred destroys that are due; called by the engine loop at the end of a frame.
        internal static void ProcessPendingDestroys()
        {
            if (pendingDestroys.Count == 0) return;
            double now = Time.time;
            var due = new List<Object>();
            for (int i = 0; i < pendingDestroys.Count; i++)
            {
                if (pendingDestroys[i].time <= now + 1e-6f)
                {
                    due.Add(pendingDestroys[i].target);
                    pendingDestroys.RemoveAt(i);
                    i--;
                }
            }
            foreach (var o in due)
                if (IsAlive(o)) o.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            if (isDestroyed) return;
            isDestroyed = true;
            liveObjects.Remove(this);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)InstantiateCore(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)InstantiateCore(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)InstantiateCore(original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T)InstantiateCore(original, null, false);
            PlaceClone(clone, position, rotation);
            return clone;
        }

        private static void PlaceClone(Object clone, Vector3 position, Quaternion rotation)
        {
            Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t == null) return;
            t.SetPositionAndRotation(position, rotation);
        }

        private static Object InstantiateCore(Object original, Transform parent, bool worldPositionStays)
        {
            if (!IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
                return GameObject.CloneHierarchy(go, parent, worldPositionStays);
            if (original is Component c)
            {
                var goClone = GameObject.CloneHierarchy(c.gameObject, parent, worldPositionStays);
                int index = c.gameObject.IndexOfComponent(c);
                return goClone.ComponentAt(index);
            }
            var copy = original.CloneObject();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Shallow copy registered as a new live object.
        internal Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.keepOnLoad = false;
            copy.Register();
            copy.AfterClone();
            return copy;
        }

        internal virtual void AfterClone()
        {
        }

        // Fills an asset from its line in a stand-in bundle; false when the asset cannot be made.
        internal virtual bool ReadBundleProperties(BundleEntry entry) => true;
    }
}
