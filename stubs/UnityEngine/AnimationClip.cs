// Stand-in for UnityEngine.AnimationClip (Unity is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        private float clipLength;
        private AnimationEvent[] clipEvents = Array.Empty<AnimationEvent>();

        public float length => clipLength;

        public float frameRate { get; set; } = 60f;

        public bool legacy { get; set; }

        public AnimationEvent[] events => (AnimationEvent[])clipEvents.Clone();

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
            return true;
        }
    }
}
