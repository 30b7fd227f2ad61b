/*
 * Replays delayed copies of slash effects. Begin clones each source effect, hidden, and returns a
 * component on which the caller calls Record with a time to snapshot the sources' transforms. Once
 * the delay has passed, Update turns elapsed time into replay time, snaps each copy to the latest
 * recorded pose not after that time, and fast-forwards its particle systems to a chosen moment
 * before pausing them. The copies, the pose track and the transform arrays all use the same
 * source-slot index. Destroying the holder, either at the end of the tail or by its timed Destroy,
 * also destroys every copy.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest
{
    /// <summary>
    /// Replays copies of claw slash effects after a delay, applying recorded
    /// poses and stepping their particle systems manually.
    /// </summary>
    public sealed class ClawEchoReplay : MonoBehaviour
    {
        /// <summary>
        /// Optional sink for diagnostic messages, shared by every replay.
        /// </summary>
        public static Action<string> Log;

        /// <summary>
        /// Frames are kept in the order Record was called, and Apply treats that order as ascending
        /// time.
        /// </summary>
        private readonly List<Frame> track = new List<Frame>();
        private GameObject[] copies;
        /// <summary>
        /// For each slot, these hold the source's and the copy's transforms in the same hierarchy
        /// order, so index n in one matches index n in the other. A null source array marks a slot
        /// whose two hierarchies differ in size.
        /// </summary>
        private Transform[][] sourceT;
        private Transform[][] copyT;
        private ParticleSystem[][] systems;
        private float start, delay, rate, active, tail;
        private Action started;
        private bool begun;

        /// <summary>
        /// t is the caller's time stamp. poses holds one array per source slot, and that array is
        /// null where the slot was skipped.
        /// </summary>
        private sealed class Frame
        {
            public float t;
            public Pose[][] poses;
        }

        private struct Pose
        {
            public Vector3 p, s;
            public Quaternion r;
        }

        public static ClawEchoReplay Begin(GameObject[] sources, float delay, float rate, float activeSource, float tailSource, Action started)
        {
            GameObject holder = new GameObject("ACS echo claw slashes");
            ClawEchoReplay replay = holder.AddComponent<ClawEchoReplay>();
            int n = sources.Length;
            replay.copies = new GameObject[n];
            replay.systems = new ParticleSystem[n][];
            replay.sourceT = new Transform[n][];
            replay.copyT = new Transform[n][];
            for (int k = 0; k < n; k++)
            {
                // A missing source leaves every array slot for k null, and Record, Apply, Update
                // and OnDestroy all skip such slots.
                if (!sources[k]) continue;
                GameObject copy = Instantiate(sources[k]);
                copy.name = "ACS echo slash " + k;
                // The copy root stays hidden until the first replay frame. Its children are
                // switched on now so that activating the root later is enough to show them.
                copy.SetActive(false);
                replay.copies[k] = copy;
                foreach (Transform child in copy.GetComponentsInChildren<Transform>(true))
                    if (child != copy.transform) child.gameObject.SetActive(true);
                replay.systems[k] = copy.GetComponentsInChildren<ParticleSystem>(true);
                replay.sourceT[k] = sources[k].GetComponentsInChildren<Transform>(true);
                replay.copyT[k] = copy.GetComponentsInChildren<Transform>(true);
                // Mismatched counts would pair unrelated transforms, so this slot gets no recorded
                // poses and Apply leaves that copy unposed.
                if (replay.sourceT[k].Length != replay.copyT[k].Length) replay.sourceT[k] = null;
            }
            replay.start = Time.time;
            replay.delay = Mathf.Max(0.0f, delay);
            // A zero, negative or NaN rate falls back to 1, which keeps replay time moving
            // forward.
            replay.rate = rate > 0.0f && !float.IsNaN(rate) ? rate : 1.0f;
            replay.active = Mathf.Max(0.01f, activeSource);
            replay.tail = Mathf.Max(0.01f, tailSource);
            replay.started = started;
            Log?.Invoke("CLAW_ECHO_SLASHES captured copies=" + n + " delay=" + replay.delay);
            // This is a hard lifetime: the holder is destroyed 3 seconds of real time after the
            // delay, even if active plus tail at the given rate would run longer.
            Destroy(holder, replay.delay + 3.0f);
            return replay;
        }

        /// <summary>
        /// t is later compared in Apply with replay time, which is 0 when the delay ends and then
        /// grows at rate times real time.
        /// </summary>
        public void Record(float t)
        {
            var f = new Frame { t = t, poses = new Pose[copies.Length][] };
            for (int k = 0; k < copies.Length; k++)
            {
                var s = sourceT[k];
                if (s == null) continue;
                var p = new Pose[s.Length];
                for (int n = 0; n < s.Length; n++)
                {
                    var tr = s[n];
                    // The copy's root has no parent, so the source root's pose is kept in world
                    // space; the children keep theirs relative to their parents.
                    if (tr) p[n] = n == 0 ? new Pose { p = tr.position, r = tr.rotation, s = tr.lossyScale }
                        : new Pose { p = tr.localPosition, r = tr.localRotation, s = tr.localScale };
                }
                f.poses[k] = p;
            }
            track.Add(f);
        }

        private void Apply(float t)
        {
            if (track.Count == 0) return;
            // Falls back to the first frame when t is earlier than every recorded frame.
            Frame frame = track[0];
            // A step lookup with no blending: with frames at 0, .1 and .2, t = .15 picks the .1
            // frame.
            foreach (Frame f in track)
            {
                if (f.t > t) break;
                frame = f;
            }
            for (int k = 0; k < copies.Length; k++)
            {
                Pose[] ps = frame.poses[k];
                Transform[] ts = copyT[k];
                if (ps == null || ts == null) continue;
                for (int n = 0; n < ps.Length && n < ts.Length; n++)
                {
                    Transform tr = ts[n];
                    if (!tr) continue;
                    // Writing local values also reproduces the world pose for index 0, because the
                    // copy root has no parent.
                    tr.localPosition = ps[n].p;
                    tr.localRotation = ps[n].r;
                    tr.localScale = ps[n].s;
                }
            }
        }

        private void Update()
        {
            // Replay time: with delay .5 and rate 2, .8 s after Begin gives r = (.8 - .5) * 2 =
            // .6.
            float r = (Time.time - start - delay) * rate;
            if (r < 0.0f) return;
            // Runs the callback once, on the first frame past the delay. Its exceptions are
            // swallowed so they never stop the replay.
            if (!begun) { begun = true; try { started?.Invoke(); } catch { } }
            float dt;
            // dt is the moment into each effect to show, not an increment. With active .4 and r .2
            // it is Lerp(.005, .16, .5) = .0825.
            if (r < active) dt = Mathf.Lerp(0.005f, 0.16f, r / active);
            else
            {
                float q = r - active;
                if (q >= tail) { Destroy(gameObject); return; }
                // In the tail the effect is pushed forward by 1.5 per unit of replay time, so q =
                // .1 gives .31. This continues until q reaches tail and the holder is destroyed.
                dt = 0.16f + q * 1.5f;
            }
            Apply(r);
            for (int k = 0; k < copies.Length; k++)
            {
                GameObject copy = copies[k];
                if (!copy) continue;
                if (!copy.activeSelf) copy.SetActive(true);
                foreach (ParticleSystem ps in systems[k])
                    if (ps)
                    {
                        // With restart true, each call rewinds the system and simulates dt from
                        // the start, so the effect is shown at time dt. withChildren is false
                        // because systems already lists every nested system. Pause then stops the
                        // system from advancing on its own.
                        ps.Simulate(Mathf.Max(0.001f, dt), false, true, false);
                        ps.Pause(false);
                    }
            }
        }

        private void OnDestroy()
        {
            // The copies are separate root objects, not children of the holder, so they have to be
            // destroyed here.
            if (copies != null)
                foreach (GameObject copy in copies) if (copy) Destroy(copy);
        }
    }
}
