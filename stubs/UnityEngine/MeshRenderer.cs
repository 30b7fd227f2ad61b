// Stand-in for UnityEngine.MeshRenderer (Unity is not available here).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
