// Stand-in for UnityEngine.Time (Unity is not available here).
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeValue;
        internal static double unscaledTimeValue;
        internal static double fixedTimeValue;
        internal static bool inFixedStep;

        public static float time => inFixedStep ? (float)fixedTimeValue : (float)timeValue;

        public static float unscaledTime => (float)unscaledTimeValue;

        public static float fixedTime => (float)fixedTimeValue;

        /// <summary>
        /// Starts at 1/60 here; Unity's default fixed timestep is 0.02 s.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 1f / 60f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; internal set; }
    }
}
