/*
 * Keeps a point light on each Acolyte body: it is red at level 2 or higher and pink at level 1,
 * using the level Nkuhana.Level reports, and it is removed at level 0. The constructor subscribes
 * to global body-start and inventory-change events and Dispose unsubscribes them. The event
 * handlers refresh the glow and fire the burst callback only when a body newly gains the item.
 * Tick re-syncs every Acolyte glow on a throttle. `known` holds the last item state per owner and
 * `started` holds each body's start time, which holds back bursts for the first second.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    /// <summary>N'kuhana's Opinion presence: a point-light glow on Acolyte bodies that hold the item.</summary>
    public sealed class NkuhanaPresence : IDisposable
    {
        private readonly Action<CharacterBody> burst;
        private readonly Action<string> log;
        private float nextPoll;
        /// <summary>
        /// Keyed by the master when there is one, so a respawned body of the same master is
        /// compared against the item state its earlier body left behind.
        /// </summary>
        private readonly Dictionary<UnityEngine.Object, bool> known = new Dictionary<UnityEngine.Object, bool>();
        private readonly Dictionary<CharacterBody, float> started = new Dictionary<CharacterBody, float>();
        public const string GlowName = "ACS N'kuhana glow";
        public static readonly Color GlowColor = new Color(1f, .12f, .08f);
        public static readonly Color PinkGlowColor = new Color(1f, .45f, .7f);

        public NkuhanaPresence(Action<CharacterBody> burst, Action<string> log)
        {
            this.burst = burst;
            this.log = log;
            RoR2.CharacterBody.onBodyStartGlobal += Started;
            RoR2.CharacterBody.onBodyInventoryChangedGlobal += Changed;
        }

        private static bool Acolyte(CharacterBody b) { return AcolyteRebalance.Plugin.IsAcolyteBody(b); }

        private void Started(CharacterBody b)
        {
            if (!Acolyte(b)) return;
            // Start time feeds the one-second guard in Update, and allowBurst is false, so
            // spawning already holding the item never bursts.
            started[b] = Time.time;
            Update(b, false);
        }

        private void Changed(CharacterBody b) { if (Acolyte(b)) Update(b, true); }

        private void Update(CharacterBody b, bool allowBurst)
        {
            try
            {
                bool has = Nkuhana.HasItem(b);
                UnityEngine.Object key = b.master ? (UnityEngine.Object)b.master : b;
                bool hadItem;
                // On the first sighting of a key, wasSeen is false and hadItem is false, which
                // rules out a burst.
                bool wasSeen = known.TryGetValue(key, out hadItem);
                known[key] = has;
                Glow(b, Nkuhana.Level(b));
                float start;
                // Example: a body started at t=10 that gains the item at t=10.5 gets no burst (0.5
                // is not over 1), but at t=11.2 it would.
                bool ready = started.TryGetValue(b, out start) && Time.time - start > 1f;
                // A burst needs a change from not holding to holding the item, seen through an
                // inventory event, on an owner seen before.
                if (allowBurst && wasSeen && has && !hadItem && ready)
                {
                    if (burst != null) burst(b);
                    if (log != null) log("NKUHANA picked up by " + b.GetDisplayName());
                }
                // Destroyed Unity objects compare false, so pruning drops dead masters and bodies
                // once more than 64 owners are tracked.
                if (known.Count > 64) Prune();
            }
            catch (Exception e) { if (log != null) log("NKUHANA presence: " + e.Message); }
        }

        public void Tick()
        {
            // Runs at most five times a second on unscaled time, so time-scale changes do not slow
            // the poll.
            if (Time.unscaledTime < nextPoll) return;
            nextPoll = Time.unscaledTime + .2f;
            try
            {
                var all = CharacterBody.readOnlyInstancesList;
                for (int i = 0; i < all.Count; i++)
                {
                    var body = all[i];
                    if (body && Acolyte(body)) Glow(body, Nkuhana.Level(body));
                }
            }
            catch (Exception e) { if (log != null) log("NKUHANA glow poll: " + e.Message); }
        }

        private void Prune()
        {
            foreach (var item in new List<UnityEngine.Object>(known.Keys)) if (!item) known.Remove(item);
            foreach (var item in new List<CharacterBody>(started.Keys)) if (!item) started.Remove(item);
        }

        private static void Glow(CharacterBody b, int level)
        {
            Transform parent = b.coreTransform ? b.coreTransform : b.transform;
            Transform existing = parent.Find(GlowName);
            // A level of 0 or below removes any existing glow child and stops.
            if (level <= 0) { if (existing) UnityEngine.Object.Destroy(existing.gameObject); return; }
            Color wanted = level >= 2 ? GlowColor : PinkGlowColor;
            Light light;
            // An existing child found by name is reused. A child without a Light yields null,
            // which the guard at the end tolerates.
            if (existing) light = existing.GetComponent<Light>();
            else
            {
                GameObject lightHost = new GameObject(GlowName);
                lightHost.transform.SetParent(parent, false);
                lightHost.transform.localPosition = Vector3.up * .5f;
                light = lightHost.AddComponent<Light>();
                light.type = LightType.Point;
                light.range = 6f;
                light.intensity = 2.2f;
                light.shadows = LightShadows.None;
            }
            // The colour is written only when it differs, so repeated polls leave an unchanged
            // light alone.
            if (light && light.color != wanted) light.color = wanted;
        }

        public void Dispose()
        {
            // Only the subscriptions and dictionaries are cleared here. Glow objects already
            // attached to bodies stay in place.
            RoR2.CharacterBody.onBodyStartGlobal -= Started;
            RoR2.CharacterBody.onBodyInventoryChangedGlobal -= Changed;
            known.Clear();
            started.Clear();
        }
    }
}
