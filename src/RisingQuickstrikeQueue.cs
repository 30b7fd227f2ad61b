/*
 * Tracks one input sequence keyed by a state object's reference. Begin resets it and bumps Id, and
 * each check compares against that object. Capture, Available and Take form a one-shot queue: once
 * Take marks it attempted, nothing captures or takes again until Begin or Clear.
 */
using System;
using UnityEngine;

namespace AcolyteAnimationTest {
public sealed class RisingQuickstrikeQueue {
    object sequence;
    long serial;
    bool queued, attempted, heldAtStart, sawAir, observedDown;
    object entryPressStamp;
    int phase = -1, notices;
    public long Id => serial;
    public bool HasSequence => sequence != null;
    public bool Active(object state) => sequence != null && ReferenceEquals(sequence, state);
    public bool Attempted => attempted;
    public bool Queued => queued;
    public bool RearmedFromNativePress { get; private set; }
    public void Begin(object state, bool down, bool grounded, object nativePressStamp = null) {
        Clear(); sequence = state; serial++; heldAtStart = observedDown = down; sawAir = !grounded; entryPressStamp = nativePressStamp;
    }
    /// <summary>
    /// True only on an up-to-down edge since the last call.
    /// </summary>
    public bool ObserveDown(bool down) { var r = down && !observedDown; observedDown = down; return r; }
    public bool Fresh(bool down, bool justPressed, bool claimed, object nativePressStamp = null) {
        // A button held since Begin is ignored until it is released. The exception is a later
        // native press whose stamp is non-null and differs by object.Equals from the entry stamp.
        if (!down) heldAtStart = false;
        if (heldAtStart && down && justPressed && !claimed && entryPressStamp != null && nativePressStamp != null && !object.Equals(entryPressStamp, nativePressStamp)) {
            heldAtStart = false; RearmedFromNativePress = true;
        }
        return !heldAtStart && SpecialPress.Fresh(down, justPressed, claimed);
    }
    /// <summary>
    /// True once grounded after having been airborne at least once, including when the sequence
    /// began in the air.
    /// </summary>
    public bool Landed(bool grounded) {
        if (!grounded) sawAir = true;
        return grounded && sawAir;
    }
    public bool PhaseChanged(int value) { if (value == phase) return false; phase = value; return true; }
    /// <summary>
    /// Returns true for the first four calls of a sequence and false after that.
    /// </summary>
    public bool Notice() => notices++ < 4;
    public bool Capture(object state) { if (!Active(state) || queued || attempted) return false; queued = true; return true; }
    public bool Available(object state) => Active(state) && queued && !attempted;
    public void CancelInput() => queued = false;
    public bool Take(object state) { if (!Active(state) || attempted) return false; attempted = true; queued = false; return true; }
    public void Clear() { sequence = null; entryPressStamp = null; RearmedFromNativePress = queued = attempted = heldAtStart = sawAir = observedDown = false; phase = -1; notices = 0; }
}
}
