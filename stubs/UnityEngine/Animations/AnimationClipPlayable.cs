// Stand-in for UnityEngine.Animations.AnimationClipPlayable (Unity is not available here).
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        private PlayableHandle handle;
        private AnimationClip clip;
        private bool footIK;
        private bool playableIK;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            var handle = PlayableHandle.Create(graph);
            handle.data.clip = clip;
            return new AnimationClipPlayable { handle = handle, clip = clip, footIK = true, playableIK = true };
        }

        public PlayableHandle GetHandle() => handle;

        public void SetApplyFootIK(bool value) => footIK = value;

        public void SetApplyPlayableIK(bool value) => playableIK = value;
    }
}
