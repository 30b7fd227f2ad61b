// Stand-in for UnityEngine.CapsuleCollider (Unity is not available here).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // 0 = X, 1 = Y, 2 = Z.
        public int direction { get; set; } = 1;

        private Vector3 Axis => direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;

        internal override Bounds ComputeWorldBounds()
        {
            float half = Mathf.Max(height * 0.5f, radius);
            var axis = Axis;
            var h = new Vector3(radius, radius, radius) + Vector3.Scale(axis, new Vector3(half - radius, half - radius, half - radius));
            return LocalBoxToWorld(center, h);
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            float inner = Mathf.Max(0f, height * 0.5f - radius);
            var a = transform.TransformPoint(center - Axis * inner);
            var b = transform.TransformPoint(center + Axis * inner);
            float r = radius * MaxScale();
            var q = Physics.ClosestOnSegment(a, b, position);
            var d = position - q;
            return d.magnitude <= r ? position : q + d.normalized * r;
        }
    }
}
