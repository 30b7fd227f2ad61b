// Stand-in for UnityEngine.MeshFilter (Unity is not available here).
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
