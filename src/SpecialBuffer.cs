/*
 * Remembers one state for a short window. Available is true only for that same reference before
 * expiry, and a mismatch or lapse clears it.
 */
using System;

namespace AcolyteAnimationTest {
public sealed class SpecialBuffer {
    /// <summary>
    /// NaN and infinity become 0.5. Other values are clamped to the range 0 to 0.5, so -1 gives 0.
    /// </summary>
    public static float BoundSeconds(float value) => Math.Max(0f, Math.Min(0.5f, float.IsNaN(value) || float.IsInfinity(value) ? 0.5f : value));
    object sequence;
    float expires = float.NegativeInfinity;
    public void Capture(object state, float now, float seconds) { sequence = state; expires = now + BoundSeconds(seconds); }
    public bool Available(object state, float now) { if (sequence != state || now > expires) { Clear(); return false; } return sequence != null; }
    public void Clear() { sequence = null; expires = float.NegativeInfinity; }
}
}
