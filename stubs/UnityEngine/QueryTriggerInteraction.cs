// Stand-in for UnityEngine.QueryTriggerInteraction (Unity is not available here).
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        Ignore = 1,
        Collide = 2
    }
}
