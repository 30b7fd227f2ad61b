// Stand-in for UnityEngine.Animations.ConstraintSource (Unity is not available here).
namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }

        public float weight { get; set; }
    }
}
