// Stand-in for UnityEngine.Animations.AnimationPlayableOutput (Unity is not available here).
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationPlayableOutput
    {
        private PlayableGraph graph;
        private string name;
        private Animator target;
        private PlayableHandle source;

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) =>
            new AnimationPlayableOutput { graph = graph, name = name, target = target };

        public void SetSourcePlayable<V>(V value) where V : struct, IPlayable => source = value.GetHandle();
    }
}
