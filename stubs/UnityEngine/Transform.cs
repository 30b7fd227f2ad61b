// Stand-in for UnityEngine.Transform (Unity is not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;
        private Transform parentTransform;
        private List<Transform> children = new List<Transform>();

        internal List<Transform> ChildList => children;

        public Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set => localRotationValue = value.Normalized();
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue);
            set => localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale
        {
            // Multiplies scales axis by axis and ignores rotation; Unity's lossyScale also folds
            // in the parents' rotations, so rotated, non-uniformly scaled parents give other
            // values there.
            get => parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.FromTRS(localPositionValue, localRotationValue, localScaleValue);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.Inverted();

        /// <summary>
        /// Read-only here; in Unity, assigning parent works like SetParent(p, true).
        /// </summary>
        public Transform parent => parentTransform;

        /// <summary>
        /// Internal here; Unity's root is public.
        /// </summary>
        internal Transform root
        {
            get
            {
                var t = this;
                while (t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            for (var t = p; t != null; t = t.parentTransform)
                if (t == this) return;

            bool wasActive = gameObjectRef != null && gameObjectRef.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            DetachFromParent();
            if (p != null) AttachToParentRaw(p);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                if (p == null)
                    localScaleValue = worldScale;
                else
                {
                    Vector3 ps = p.lossyScale;
                    localScaleValue = new Vector3(SafeDivide(worldScale.x, ps.x), SafeDivide(worldScale.y, ps.y), SafeDivide(worldScale.z, ps.z));
                }
            }

            bool nowActive = gameObjectRef != null && gameObjectRef.activeInHierarchy;
            if (wasActive != nowActive && gameObjectRef.activeSelf) gameObjectRef.HierarchyActivationChanged(nowActive);
        }

        private static float SafeDivide(float a, float b) => b == 0f ? 0f : a / b;

        internal void DetachFromParent()
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = null;
        }

        internal void AttachToParentRaw(Transform p)
        {
            parentTransform = p;
            p.children.Add(this);
        }

        internal void SetLocalRaw(Vector3 p, Quaternion r, Vector3 s)
        {
            localPositionValue = p;
            localRotationValue = r;
            localScaleValue = s;
        }

        internal override void AfterClone()
        {
            children = new List<Transform>();
            parentTransform = null;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, position);
            return parentTransform == null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = parentTransform == null ? position : parentTransform.InverseTransformPoint(position);
            Vector3 q = Quaternion.Inverse(localRotationValue) * (p - localPositionValue);
            return new Vector3(SafeDivide(q.x, localScaleValue.x), SafeDivide(q.y, localScaleValue.y), SafeDivide(q.z, localScaleValue.z));
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.children)
                    if (!c.isDestroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parentTransform)
                if (t == parent) return true;
            return false;
        }
    }
}
