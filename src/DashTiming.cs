/*
 * Converts animation frame numbers at 60 fps into seconds, and clamps dash distance, playback rate
 * and speed. The dash runs over frames 18 to 28. Past frame 37, source time can be slowed by a
 * rate and mapped back.
 */
using System;

namespace AcolyteAnimationTest
{
    public static class DashTiming
    {
        public const float Fps = 60f;
        public const float DashStartFrame = 18f, DashEndFrame = 28f, PopFrame = 36f, CancelFrame = 36f, HopFrame = 36f;
        public const float SlowFromFrame = 37f, SlowRate = .75f;

        public const float DefaultDistance = 30f, MinDistance = 5f, MaxDistance = 120f;
        public const float RecoveryHold = .15f;
        public const float MinSpeedScale = .5f, MaxSpeedScale = 4f;

        /// <summary>
        /// 37 / 60 ≈ 0.617 s.
        /// </summary>
        public static float SlowFrom { get { return SlowFromFrame / Fps; } }
        /// <summary>
        /// Untail is the inverse of Tail. For example, with from 0.617 and rate 0.75, Tail(1.0) =
        /// 0.617 + 0.383 × 0.75 ≈ 0.904, and Untail(0.904) gives back 1.0.
        /// </summary>
        public static float Tail(float plain, float from, float rate) { return plain <= from ? plain : from + (plain - from) * rate; }
        public static float Untail(float source, float from, float rate) { return source <= from ? source : from + (source - from) / rate; }
        public static float WithHold(float source, float realElapsed, float clipRealDuration, float clipSourceDuration, float rate, float hold)
        {
            // Before the clip ends the source time is returned unchanged. After that, real time
            // past the clip is added, scaled by the bounded rate and capped at hold. For example,
            // clip 1.0 source / 1.2 real, elapsed 1.3, rate 1 and hold 0.15 give 1.1.
            return hold <= 0f || source < clipSourceDuration ? source : clipSourceDuration + Math.Min(hold, Math.Max(0f, realElapsed - clipRealDuration) * BoundRate(rate));
        }

        public static float SpeedScale(float moveSpeed, float baseMoveSpeed, float sprintMultiplier, bool sprinting)
        {
            // Returns 1 for unusable input. Otherwise the sprint multiplier is divided out when
            // sprinting and the ratio to base speed is clamped to 0.5–4. For example, 14.5 / 1.45
            // = 10 walk speed against a base of 7 gives ≈ 1.43.
            if (float.IsNaN(moveSpeed) || float.IsInfinity(moveSpeed) || baseMoveSpeed <= 0f || float.IsNaN(baseMoveSpeed)) return 1f;
            var walk = sprinting && sprintMultiplier > 0f && !float.IsNaN(sprintMultiplier) ? moveSpeed / sprintMultiplier : moveSpeed;
            return Math.Max(MinSpeedScale, Math.Min(MaxSpeedScale, walk / baseMoveSpeed));
        }

        public static float DashStart { get { return DashStartFrame / Fps; } }
        public static float DashEnd { get { return DashEndFrame / Fps; } }

        public static float BoundDistance(float metres)
        {
            // NaN or infinite distances become 30 m, and all others are clamped to 5–120 m.
            return float.IsNaN(metres) || float.IsInfinity(metres) ? DefaultDistance : Math.Max(MinDistance, Math.Min(MaxDistance, metres));
        }

        public static float BoundRate(float rate)
        {
            // Invalid or non-positive rates become 1, and positive rates are floored at 0.01.
            return float.IsNaN(rate) || float.IsInfinity(rate) || rate <= 0f ? 1f : Math.Max(.01f, rate);
        }

        public static float Window(float rate)
        {
            // Ten frames take 0.1667 s at rate 1 and 0.0833 s at rate 2. So Speed for the default
            // 30 m at rate 1 is 180 m/s.
            return (DashEndFrame - DashStartFrame) / Fps / BoundRate(rate);
        }

        public static float Speed(float metres, float rate) { return BoundDistance(metres) / Window(rate); }
        /// <summary>
        /// Half-open interval: the end frame itself no longer counts as dashing.
        /// </summary>
        public static bool Dashing(float source) { return source >= DashStart && source < DashEnd; }

        public static float Step(float travelled, float metres, float speed, float dt)
        {
            if (float.IsNaN(dt) || float.IsInfinity(dt) || dt <= 0f || float.IsNaN(speed) || speed <= 0f) return 0f;
            // Never steps past the remaining distance. For example, 30 m with 28 m travelled, 180
            // m/s and a dt of 0.016 gives min(2, 2.88) = 2.
            return Math.Max(0f, Math.Min(BoundDistance(metres) - Math.Max(0f, travelled), speed * dt));
        }
    }
}
