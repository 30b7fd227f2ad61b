/*
 * Computes animation blend weights from a smoothstep curve, for fading in, fading out, and fading
 * an interrupted weight down to zero.
 */
using System;

namespace AcolyteAnimationTest
{
    public static class BlendTiming
    {
        /// <summary>
        /// Non-finite input returns fallback as given, without clamping; finite values clamp to
        /// .02–.25, so .5 becomes .25.
        /// </summary>
        public static float Bound(float v, float fallback)
        {
            return float.IsNaN(v) || float.IsInfinity(v)
                ? fallback : Math.Max(.02f, Math.Min(.25f, v));
        }
        static float Smooth(float x)
        {
            x = Math.Max(0f, Math.Min(1f, x));
            // Smoothstep after clamping x to 0–1: x = .5 gives .5, and both ends are flat.
            return x * x * (3f - 2f * x);
        }
        public static float Weight(
            float time, float duration, float enter, float exit)
        {
            // Takes the lower of the fade-in and fade-out curves. Example: time .05, enter .1, far
            // from the end gives .5.
            return Math.Min(Smooth(time / enter), Smooth((duration - time) / exit));
        }
        public static float InterruptWeight(
            float startWeight, float time, float duration)
        {
            // Fades from startWeight toward 0 over duration. Example: startWeight .8 at half the
            // duration gives .8 × .5 = .4.
            return startWeight * (1f - Smooth(time / duration));
        }
    }
}
