// Stand-in for UnityEngine.ParticleSystemRenderer (Unity is not available here).
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }

        public Mesh mesh { get; set; }

        public Material trailMaterial { get; set; }

        public float velocityScale { get; set; }
    }
}
