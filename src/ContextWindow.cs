/*
 * Tracks one cancel opportunity tied to a strike object, compared by reference. Begin sets the
 * strike, Recovery opens a window lasting the remaining time plus the grace period, Exit either
 * keeps a single grace boundary or clears everything, and Consume spends the opportunity at most
 * once.
 */
using System;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    /// <summary>Most-recent cancel context with exactly one consuming 1.0f grace boundary.</summary>
    public sealed class ContextWindow
    {
        public const float DefaultGraceSeconds = 1.0f;
        public float GraceSeconds { get; set; } = DefaultGraceSeconds;
        private object strike;
        private float graceUntil = float.NegativeInfinity;
        private float opportunityUntil = float.NegativeInfinity;
        private bool recovery, consumed, exited;

        public static float BoundGrace(float value)
        {
            // NaN or infinite grace falls back to 1 second, and any other value is clamped to
            // 0..1.
            return float.IsNaN(value) || float.IsInfinity(value) ? DefaultGraceSeconds : Math.Max(0f, Math.Min(1f, value));
        }

        public object Sequence { get { return strike; } }
        public float GraceDeadline { get { return graceUntil; } }
        public void Begin(object state) { Clear(); strike = state; }
        public bool Recovery(object state, float now, float remaining)
        {
            // Recovery is accepted once per strike, and only before the strike exits.
            if (strike != state || recovery || exited || float.IsNaN(now) || float.IsInfinity(now) || float.IsNaN(remaining) || float.IsInfinity(remaining)) return false;
            recovery = true;
            // For now 10, remaining .3 and grace 1, the window closes at 11.3.
            opportunityUntil = now + Math.Max(0f, remaining) + BoundGrace(GraceSeconds);
            return true;
        }
        public void Exit(object state, bool natural, float now)
        {
            if (strike != state || exited) return;
            // A completed-then-exited Strike retains ONE bounded boundary, not a recovery lifetime.
            if (natural && recovery && !consumed)
            {
                // Continuing that example, an exit at 10.5 gives min(11.3, 11.5) = 11.3, so
                // exiting never extends the window.
                exited = true; graceUntil = Math.Min(opportunityUntil, now + BoundGrace(GraceSeconds));
            }
            else Clear();
        }
        public bool Eligible(object current, bool idle, float now)
        {
            // Before exit, the current state must still be the strike. After exit, the character
            // must be idle and within graceUntil.
            return !consumed && recovery && now <= opportunityUntil && ((!exited && current == strike) || (exited && idle && now <= graceUntil));
        }
        public bool Consume(object current, bool idle, float now)
        {
            if (!Eligible(current, idle, now)) return false;
            consumed = true;
            return true;
        }
        public void Clear() { strike = null; recovery = false; consumed = false; exited = false; graceUntil = float.NegativeInfinity; opportunityUntil = float.NegativeInfinity; }
    }
}
