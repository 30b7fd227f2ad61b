// Stand-in for UnityEngine.SphereCollider (Unity is not available here).
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override Bounds ComputeWorldBounds()
        {
            float r = radius * MaxScale();
            return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            var c = transform.TransformPoint(center);
            float r = radius * MaxScale();
            var d = position - c;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }
    }
}
