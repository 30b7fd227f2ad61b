// Stand-in for UnityEngine.Animations.AnimationPlayableOutput (Unity is not available here).
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    /// <summary>Poses its target Animator's bones with its source clip each time the graph evaluates.</summary>
    public struct AnimationPlayableOutput
    {
        private PlayableGraph.Output output;

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            var output = new PlayableGraph.Output { target = target };
            if (graph.IsValid()) graph.data.outputs.Add(output);
            return new AnimationPlayableOutput { output = output };
        }

        public void SetSourcePlayable<V>(V value) where V : struct, IPlayable
        {
            if (output != null) output.source = value.GetHandle().data;
        }
    }
}
