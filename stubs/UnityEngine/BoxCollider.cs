// Stand-in for UnityEngine.BoxCollider (Unity is not available here).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds ComputeWorldBounds() => LocalBoxToWorld(center, size * 0.5f);

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position) - center;
            var h = size * 0.5f;
            var clamped = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return transform.TransformPoint(center + clamped);
        }
    }
}
