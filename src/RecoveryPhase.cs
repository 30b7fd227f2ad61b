/*
 * Predicates on a finished slash sequence. Each needs a positive total, count at or above total
 * and fired; the attack ends at attackEnd times duration.
 */
namespace AcolyteAnimationTest
{
    public static class RecoveryPhase
    {
        public static bool IsFinalRecovery(int count, int total, bool fired,
            bool paused, float clock, float attackEnd, float duration)
        {
            return total > 0 && count >= total && fired && !paused &&
                clock > attackEnd * duration;
        }
        /// <summary>
        /// True within the bounded window just before the end. For example attackEnd 0.8, duration
        /// 1 and clock 0.7 leave 0.1 remaining.
        /// </summary>
        public static bool CanBuffer(int count, int total, bool fired,
            bool paused, float clock, float attackEnd, float duration,
            float seconds)
        {
            float remaining = attackEnd * duration - clock;
            return total > 0 && count >= total && fired && duration > 0f &&
                remaining >= 0f && remaining <=
                SpecialBuffer.BoundSeconds(seconds);
        }
    }
}
