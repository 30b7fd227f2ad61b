// Stand-in for UnityEngine.Playables.PlayableHandle and IPlayable (Unity is not available here).
namespace UnityEngine.Playables
{
    public struct PlayableHandle
    {
        internal sealed class Data
        {
            public bool valid = true;
            public double time;
            public double speed = 1.0;
            public AnimationClip clip;
        }

        internal Data data;

        internal static PlayableHandle Create(PlayableGraph graph)
        {
            var d = new Data();
            if (graph.IsValid()) graph.data.playables.Add(d);
            else d.valid = false;
            return new PlayableHandle { data = d };
        }
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }
}
