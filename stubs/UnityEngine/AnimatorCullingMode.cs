// Stand-in for UnityEngine.AnimatorCullingMode (Unity is not available here).
namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0
    }
}
