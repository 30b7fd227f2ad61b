// Stand-in for UnityEngine.Animations.AnimationClipPlayable (Unity is not available here).
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        private PlayableHandle handle;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            var handle = PlayableHandle.Create(graph);
            handle.data.clip = clip;
            return new AnimationClipPlayable { handle = handle };
        }

        public PlayableHandle GetHandle() => handle;

        /// <summary>
        /// Empty in this stub, so the setting is dropped; Unity turns foot IK on or off for the
        /// clip.
        /// </summary>
        public void SetApplyFootIK(bool value)
        {
        }

        public void SetApplyPlayableIK(bool value)
        {
        }
    }
}
