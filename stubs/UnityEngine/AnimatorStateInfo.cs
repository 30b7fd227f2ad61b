// Stand-in for UnityEngine.AnimatorStateInfo (Unity is not available here).
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int shortNameHash, float normalizedTime)
        {
            this.shortNameHash = shortNameHash;
            this.normalizedTime = normalizedTime;
        }

        public int shortNameHash { get; }

        public float normalizedTime { get; }
    }
}
