// Stand-in for UnityEngine.AnimationClip (Unity is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        private float clipLength;
        private AnimationEvent[] clipEvents = Array.Empty<AnimationEvent>();

        /// <summary>
        /// The length comes only from the bundle value here; Unity derives a clip's length from the
        /// times of its keys.
        /// </summary>
        public float length => clipLength;

        public float frameRate { get; set; } = 60f;

        public bool legacy { get; set; }

        public AnimationEvent[] events => (AnimationEvent[])clipEvents.Clone();

        // A bone's local position, or local rotation as Euler degrees, at key times; linear between
        // keys and held before the first and after the last.
        private sealed class Curve
        {
            public string path;
            public bool rotation;
            public readonly List<float> times = new List<float>();
            public readonly List<Vector3> values = new List<Vector3>();

            /// <summary>
            /// Keys are joined by straight lines in this stub; Unity's clip curves interpolate
            /// between keys with the keys' tangents.
            /// </summary>
            public Vector3 At(float time)
            {
                if (time <= times[0]) return values[0];
                for (int i = 1; i < times.Count; i++)
                    if (time <= times[i])
                        return Vector3.Lerp(values[i - 1], values[i], (time - times[i - 1]) / Math.Max(1e-6f, times[i] - times[i - 1]));
                return values[values.Count - 1];
            }
        }

        private readonly List<Curve> curves = new List<Curve>();

        /// <summary>Poses the bones under root (found by their paths) as the clip has them at the time.</summary>
        internal void SampleOnto(Transform root, float time)
        {
            if (root == null) return;
            foreach (var curve in curves)
            {
                var bone = root.Find(curve.path);
                if (bone == null) continue;
                if (curve.rotation) bone.localRotation = Quaternion.Euler(curve.At(time));
                else bone.localPosition = curve.At(time);
            }
        }

        internal override bool ReadBundleProperties(BundleEntry entry)
        {
            clipLength = Math.Max(0f, entry.GetFloat("length", 0f));
            frameRate = entry.GetFloat("frameRate", 60f);
            legacy = entry.GetBool("legacy", false);
            var list = new List<AnimationEvent>();
            if (entry.TryGet("events", out var spec) && spec.Length > 0)
            {
                foreach (var item in spec.Split(','))
                {
                    var parts = item.Split(':');
                    if (!BundleEntry.TryParseFloat(parts[0], out float time)) return false;
                    list.Add(new AnimationEvent { time = time, functionName = parts.Length > 1 ? parts[1] : string.Empty });
                }
            }
            clipEvents = list.ToArray();
            foreach (var pair in entry.Properties)
            {
                bool rotation = pair.Key.StartsWith("rotation:", StringComparison.Ordinal);
                if (!rotation && !pair.Key.StartsWith("position:", StringComparison.Ordinal)) continue;
                var curve = new Curve { path = pair.Key.Substring(pair.Key.IndexOf(':') + 1), rotation = rotation };
                foreach (var key in pair.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = key.Split(':');
                    if (parts.Length != 2 || !BundleEntry.TryParseFloat(parts[0], out float time)
                        || !BundleEntry.TryParseColor(parts[1], out Color v)) return false;
                    curve.times.Add(time);
                    curve.values.Add(new Vector3(v.r, v.g, v.b));
                }
                if (curve.times.Count > 0) curves.Add(curve);
            }
            return true;
        }
    }
}
