// Stand-in for UnityEngine.AnimationEvent (Unity is not available here).
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
    }
}
