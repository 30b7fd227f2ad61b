/*
 * Keeps a stack of spent skill charges so that a charge given back restores the cooldown progress
 * the previous charge had reached. Each spent charge stores its duration in Seconds, with NaN as
 * the native marker, and its saved stopwatch in Elapsed. MarkContextual queues durations for
 * charges about to be spent. Reconcile is given the current missing-charge count and stopwatch,
 * pushes or pops charges to match, and reports the stopwatch value to use.
 */
using System.Collections.Generic;

namespace AcolyteAnimationTest
{
    public sealed class ChargeLedger
    {
        /// <summary>
        /// Test with float.IsNaN, never ==, since NaN is not equal to itself.
        /// </summary>
        public const float Native = float.NaN;
        public int Count { get { return spent.Count; } }
        /// <summary>
        /// NaN both when nothing is spent and when the newest charge is native, so ActiveIsNative
        /// is also true for an empty ledger.
        /// </summary>
        public float ActiveSeconds
        { get { return spent.Count > 0 ? spent[spent.Count - 1].Seconds : float.NaN; } }
        public bool ActiveIsNative { get { return float.IsNaN(ActiveSeconds); } }
        /// <summary>
        /// Non-finite, zero or negative durations are ignored; queued ones are taken in order by
        /// the next Reconcile that spends charges.
        /// </summary>
        public void MarkContextual(float seconds)
        {
            if (float.IsNaN(seconds) || float.IsInfinity(seconds) || seconds <= 0f)
            {
                return;
            }
            pending.Enqueue(seconds);
        }
        /// <summary>
        /// Example: one spent charge, stopwatch 2.5, missing 2 and queued 6 sets the top Elapsed to
        /// 2.5, pushes a charge of 6 s and restores 0; a later missing 1 pops it and restores 2.5.
        /// With no change, restored is the stopwatch argument as given.
        /// </summary>
        public bool Reconcile(int missing, float stopwatch, out float restored)
        {
            restored = stopwatch;
            if (missing < 0)
            {
                missing = 0;
            }
            if (float.IsNaN(stopwatch) || float.IsInfinity(stopwatch) || stopwatch < 0f)
            {
                stopwatch = 0f;
            }
            bool changed = false;
            if (missing > spent.Count)
            {
                if (spent.Count > 0)
                {
                    // The next skill cast can arrive before Stop is observed;
                    // retain that prefix exactly.
                    spent[spent.Count - 1].Elapsed = stopwatch;
                }
                while (spent.Count < missing)
                {
                    spent.Add(new Charge
                    { Seconds = pending.Count > 0 ? pending.Dequeue() : float.NaN,
                      Elapsed = 0f });
                }
                restored = 0f;
                changed = true;
            }
            else if (missing < spent.Count)
            {
                while (spent.Count > missing)
                {
                    spent.RemoveAt(spent.Count - 1);
                }
                // A restored charge resumes the previous charge's saved progress.
                restored = spent.Count > 0 ? spent[spent.Count - 1].Elapsed : 0f;
                changed = true;
            }
            // Unused queued durations are discarded, so a mark only counts for the next reconcile.
            pending.Clear();
            return changed;
        }
        /// <summary>
        /// Pads with native charges up to count and never removes any, so a larger ledger is left
        /// as it is.
        /// </summary>
        public void Seed(int count)
        {
            while (spent.Count < count)
            {
                spent.Add(new Charge { Seconds = float.NaN, Elapsed = 0f });
            }
        }
        public void Clear() { spent.Clear(); pending.Clear(); }
        sealed class Charge { public float Seconds, Elapsed; }
        readonly List<Charge> spent = new List<Charge>();
        readonly Queue<float> pending = new Queue<float>();
    }
}
