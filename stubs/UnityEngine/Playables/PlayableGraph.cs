// Stand-in for UnityEngine.Playables.PlayableGraph (Unity is not available here).
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        internal sealed class Data
        {
            public bool valid = true;
            public bool playing;
            public DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
            public readonly List<PlayableHandle.Data> playables = new List<PlayableHandle.Data>();
            public readonly List<Output> outputs = new List<Output>();
        }

        // An animation output: the Animator it poses and the clip playable it takes the pose from.
        internal sealed class Output
        {
            public Animator target;
            public PlayableHandle.Data source;
        }

        private static readonly List<Data> liveGraphs = new List<Data>();

        internal Data data;

        public static PlayableGraph Create(string name)
        {
            var d = new Data();
            liveGraphs.Add(d);
            return new PlayableGraph { data = d };
        }

        public bool IsValid() => data != null && data.valid;

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            if (IsValid()) data.updateMode = value;
        }

        public void Play()
        {
            if (IsValid()) data.playing = true;
        }

        // Advances every playable of the graph by deltaTime times its speed, then each output poses
        // its Animator's bones with its clip at the clip playable's time.
        public void Evaluate(float deltaTime)
        {
            if (!IsValid()) return;
            foreach (var p in data.playables)
                p.time += deltaTime * p.speed;
            foreach (var o in data.outputs)
                if (o.target && o.source != null && o.source.valid && o.source.clip)
                    o.source.clip.SampleOnto(o.target.transform, (float)o.source.time);
        }

        public void Destroy()
        {
            if (data == null) return;
            data.valid = false;
            data.playing = false;
            foreach (var p in data.playables) p.valid = false;
            data.playables.Clear();
            data.outputs.Clear();
            liveGraphs.Remove(data);
        }

        // Called by the engine loop: playing graphs that are not in manual mode follow game time.
        internal static void TickAll(float deltaTime)
        {
            foreach (var d in liveGraphs.ToArray())
                if (d.valid && d.playing && d.updateMode != DirectorUpdateMode.Manual)
                    new PlayableGraph { data = d }.Evaluate(deltaTime);
        }
    }
}
