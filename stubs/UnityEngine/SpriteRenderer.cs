// Stand-in for UnityEngine.SpriteRenderer (Unity is not available here).
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
    }
}
