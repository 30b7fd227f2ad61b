// Stand-in for UnityEngine.Playables.PlayableExtensions (Unity is not available here).
namespace UnityEngine.Playables
{
    public static class PlayableExtensions
    {
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            var d = playable.GetHandle().data;
            if (d != null && d.valid) d.speed = value;
        }

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            var d = playable.GetHandle().data;
            if (d != null && d.valid) d.time = value;
        }

        public static double GetTime<U>(this U playable) where U : struct, IPlayable
        {
            var d = playable.GetHandle().data;
            return d != null && d.valid ? d.time : 0.0;
        }
    }
}
