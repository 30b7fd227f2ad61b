/*
 * Pure static math for a burst attack. It covers a damage coefficient that falls as more enemies
 * are hit, a heal fraction that rises with enemies popped, and slash counts scaled by attack
 * speed. It also places each slash in time across a build-up with an optional second hang and
 * final pause. The Bound helpers replace NaN or infinite tuning values with defaults and clamp
 * them to ranges, and the timing functions run every input through them before use.
 */
using System;

namespace AcolyteAnimationTest
{
    public static class PopMath
    {
        public const float BaseCoefficient = 12f;
        public const float PerExtraEnemy = 2f;
        /// <summary>
        /// Half of BaseCoefficient, so 6, the floor for the per-enemy coefficient.
        /// </summary>
        public const float MinimumCoefficient = BaseCoefficient / 2f;
        public const float PopProc = 1f;
        public const float BaseHealFraction = .2f;
        public const float HealPerExtraEnemy = .075f;
        public const float DefaultDashHitbox = 5f;
        public const float HealingDisabledSeconds = 6f;
        public const float DefaultPopDelay = .4f;
        public const float DefaultFlurryDelay = .3f;
        public const float DefaultFlurryDuration = 1f;
        public const float DefaultFlurryExponent = .6f;
        public const float DefaultSecondHang = 0f;
        public const float DefaultFinalPause = .4f;
        public const float DefaultHitStop = .1f;
        public const float DefaultFinalScale = 2f;
        public const float FlurryCoefficient = .4f;
        public const float FinalCoefficient = 4.4f;
        public const float FlurryProc = .1f;
        public const int FlurryBase = 10;
        public const int FlurryMax = 30;
        public const float ExpungeHealBonus = .15f;
        public const int FlurryMaxEmpowered = 60;
        public const float MaxBuildUp = 6f;
        /// <summary>
        /// Clamped to [1, 6]; NaN or infinity gives 5.
        /// </summary>
        public static float BoundDashHitbox(float value)
        {
            return float.IsNaN(value) || float.IsInfinity(value) ? DefaultDashHitbox :
                Math.Max(1f, Math.Min(6f, value));
        }
        /// <summary>
        /// NaN or infinity returns fallback unchanged; otherwise the result is clamped to [0, max].
        /// </summary>
        public static float BoundSeconds(float seconds, float fallback, float max)
        {
            return float.IsNaN(seconds) || float.IsInfinity(seconds) ? fallback :
                Math.Max(0f, Math.Min(max, seconds));
        }
        public static float BoundExponent(float exponent)
        {
            return float.IsNaN(exponent) || float.IsInfinity(exponent) ?
                DefaultFlurryExponent : Math.Max(.2f, Math.Min(1f, exponent));
        }
        /// <summary>
        /// Sums the bounded delay, duration and final pause; the second hang is added only when the
        /// bounded pause is positive. For example 0.3 + 1 + 0.4 + 0 = 1.7.
        /// </summary>
        public static float RootSeconds(float flurryDelay, float flurryDuration,
            float finalPause = 0f, float secondHang = 0f)
        {
            float pause = BoundSeconds(finalPause, 0f, 1f);
            return BoundSeconds(flurryDelay, DefaultFlurryDelay, 2f) +
                BoundSeconds(flurryDuration, DefaultFlurryDuration, 6f) +
                pause + (pause > 0f ?
                BoundSeconds(secondHang, DefaultSecondHang, 1f) : 0f);
        }
        /// <summary>
        /// Drops 2 per extra enemy, floored at 6: 1 enemy gives 12, 4 give 6, 5 would give 4 and so
        /// yield 6; zero or fewer enemies give 0.
        /// </summary>
        public static float Coefficient(int enemies)
        {
            return enemies <= 0 ? 0f :
                Math.Max(MinimumCoefficient,
                         BaseCoefficient - PerExtraEnemy * (enemies - 1));
        }

        /// <summary>
        /// Same falloff scaled to burst. burst 10 with 3 enemies gives 10 - 10*2/12*2 ≈ 6.67,
        /// floored at 10*6/12 = 5.
        /// </summary>
        public static float Coefficient(int enemies, float burst)
        {
            return enemies <= 0 || float.IsNaN(burst) || burst <= 0f ? 0f :
                Math.Max(burst * MinimumCoefficient / BaseCoefficient,
                         burst - burst * PerExtraEnemy / BaseCoefficient *
                         (enemies - 1));
        }

        /// <summary>
        /// 0.2 for one enemy plus 0.075 per extra, capped at 1. Three popped gives 0.35, and twelve
        /// reach the cap.
        /// </summary>
        public static float HealFraction(int popped)
        {
            return popped <= 0 ? 0f :
                Math.Min(1f, BaseHealFraction + HealPerExtraEnemy * (popped - 1));
        }
        /// <summary>
        /// Expunge adds 0.15 on top, and the sum is capped again at 1.
        /// </summary>
        public static float HealFraction(int popped, bool expunged)
        {
            return popped <= 0 ? 0f :
                Math.Min(1f, HealFraction(popped) +
                    (expunged ? ExpungeHealBonus : 0f));
        }
        /// <summary>
        /// Non-finite or non-positive attack speed counts as 1.
        /// </summary>
        static float Rate(float attackSpeed)
        {
            return float.IsNaN(attackSpeed) || float.IsInfinity(attackSpeed) ||
                attackSpeed <= 0f ? 1f : attackSpeed;
        }
        /// <summary>
        /// 10 slashes scaled by rate, rounded half away from zero and clamped to [10, 30]. Speed
        /// 1.25 gives 12.5, which rounds to 13; speed 0.5 gives 5, raised to 10.
        /// </summary>
        public static int FlurryCount(float attackSpeed)
        {
            return Math.Max(FlurryBase, Math.Min(FlurryMax, (int)Math.Round(
                FlurryBase * Rate(attackSpeed), MidpointRounding.AwayFromZero)));
        }
        public static int FlurryCount(float attackSpeed, bool empowered)
        {
            if (!empowered)
                return FlurryCount(attackSpeed);
            // The empowered count starts from 20 instead of 10 and caps at 60.
            return Math.Max(20, Math.Min(FlurryMaxEmpowered,
                (int)Math.Round(20 * Rate(attackSpeed),
                                MidpointRounding.AwayFromZero)));
        }
        /// <summary>
        /// Rate is clamped to [1, 3] and maps to a scale of 1 to 2. Speed 2 gives 1.5.
        /// </summary>
        public static float DurationScale(float attackSpeed)
        {
            return 1f + (Math.Max(1f, Math.Min(3f, Rate(attackSpeed))) - 1f) / 2f;
        }
        /// <summary>
        /// The base is bounded to [0, 3], scaled, doubled when empowered and capped at 6. Base 3 at
        /// speed 3 empowered gives 12, capped to 6.
        /// </summary>
        public static float BuildUp(float baseBuildUp, float attackSpeed,
                                   bool empowered)
        {
            return Math.Min(MaxBuildUp,
                BoundSeconds(baseBuildUp, DefaultFlurryDuration, 3f) *
                DurationScale(attackSpeed) * (empowered ? 2f : 1f));
        }

        /// <summary>
        /// Passes duration as the build-up with no final pause, so neither hang nor pause applies.
        /// </summary>
        public static float SlashTime(int index, int count, float delay,
            float duration, float exponent)
        {
            return SlashTime(index, count, delay, duration, exponent, 0f);
        }
        public static float SlashTime(int index, int count, float delay,
            float buildUp, float exponent, float finalPause)
        {
            return SlashTime(index, count, delay, buildUp, exponent, finalPause,
                             DefaultSecondHang);
        }
        /// <summary>
        /// The second hang is used only with a positive pause and at least four slashes. The last
        /// index sits after build-up, hang and pause, and the one before it after build-up and
        /// hang. The rest spread over the build-up by (index/fastHits)^exponent. With an exponent
        /// below 1, gaps shrink as the index rises. Count 10 with pause 0.4 gives fastHits 8, so
        /// index 4 gets r 0.5, 0.5^0.6 ≈ 0.66, and lands at delay + 0.66·buildUp.
        /// </summary>
        public static float SlashTime(int index, int count, float delay,
            float buildUp, float exponent, float finalPause, float secondHang)
        {
            delay = BoundSeconds(delay, DefaultFlurryDelay, 2f);
            buildUp = BoundSeconds(buildUp, DefaultFlurryDuration, 6f);
            finalPause = BoundSeconds(finalPause, 0f, 1f);
            secondHang = finalPause > 0f && count >= 4 ?
                BoundSeconds(secondHang, DefaultSecondHang, 1f) : 0f;
            if (count <= 1) return delay;
            if (finalPause > 0f && index >= count - 1)
                return delay + buildUp + secondHang + finalPause;
            if (secondHang > 0f && index == count - 2)
                return delay + buildUp + secondHang;
            int fastHits = count - 1 - (finalPause > 0f ? 1 : 0) -
                           (secondHang > 0f ? 1 : 0);
            if (fastHits <= 0) return delay;
            float r = Math.Max(0f, Math.Min(1f, (float)index / fastHits));
            return delay + buildUp * (float)Math.Pow(r, BoundExponent(exponent));
        }
        /// <summary>
        /// Matches the pause branch of SlashTime, but only for the exact last index.
        /// </summary>
        public static bool IsFinal(int index, int count, float finalPause)
        {
            return BoundSeconds(finalPause, 0f, 1f) > 0f &&
                count > 1 && index == count - 1;
        }
    }
}
