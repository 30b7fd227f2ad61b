/*
 * Converts between real time since the attack began and playback position in the claw clip. It
 * accounts for attack speed, a faster startup up to the swipe frame, and an optional tail slowdown
 * through DashTiming. Source and ElapsedAtSource are inverses, and Duration uses the inverse to
 * give the real length of the whole clip.
 */
using System;
using System.Linq;
using AcolyteAnimationTest;

namespace AcolyteAnimationTest
{
    public sealed class ClawClock
    {
        public readonly float Rate;
        public readonly float StartupRate;
        public readonly float TailFrom;
        public readonly float TailRate;

        public ClawClock(
            float attackSpeed, float startupRate = 1.3f,
            float tailFrom = float.PositiveInfinity, float tailRate = 1f)
        {
            // Non-finite or non-positive attack speed becomes 1; the rest are floored at .01,
            // which keeps the division in ElapsedAtSource finite.
            Rate = float.IsNaN(attackSpeed) || float.IsInfinity(attackSpeed)
                   || attackSpeed <= 0f ? 1f
                   : Math.Max(.01f, attackSpeed);
            StartupRate = float.IsNaN(startupRate) || float.IsInfinity(startupRate)
                           ? 1.3f : Math.Max(1f, Math.Min(1.3f, startupRate));
            TailFrom = float.IsNaN(tailFrom) || tailFrom < 0f
                       ? float.PositiveInfinity : tailFrom;
            TailRate = float.IsNaN(tailRate) || float.IsInfinity(tailRate)
                       || tailRate <= 0f ? 1f : Math.Max(.05f, Math.Min(1f, tailRate));
        }
        /// <summary>
        /// Example with Rate 1, StartupRate 1.3 and a swipe point at .26 s: startup uses .2
        /// consumed seconds, so elapsed .1 maps to .13 and elapsed .3 maps to .36, before the tail
        /// and the clip-length cap.
        /// </summary>
        public float Source(float elapsed, float clipDuration)
        {
            float swipe = clipDuration * SwipeTiming.ExportedFrames.Start;
            float consumed = Math.Max(0f, elapsed) * Rate;
            float startup = swipe / StartupRate;
            float unscaled = consumed <= startup
                             ? consumed * StartupRate
                             : swipe + consumed - startup;
            return Math.Min(DashTiming.Tail(unscaled, TailFrom, TailRate),
                            clipDuration);
        }
        public float ElapsedAtSource(float source, float clipDuration)
        {
            source = DashTiming.Untail(source, TailFrom, TailRate);
            float swipe = clipDuration * SwipeTiming.ExportedFrames.Start;
            return (source <= swipe ? source / StartupRate
                    : swipe / StartupRate + source - swipe) / Rate;
        }
        public float Duration(float clipDuration)
        { return ElapsedAtSource(clipDuration, clipDuration); }
        public static bool CrossedSwipe(
            float previous, float current, float start, float end)
        {
            // Also true when one step jumps over the whole window, such as .2 to .5 with a window
            // of .3–.4; a backward step gives false.
            return previous < end && current >= start && current >= previous;
        }
    }
}
