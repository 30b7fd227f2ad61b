// Stand-in for UnityEngine.RuntimeAnimatorController (Unity is not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    // Made from a stand-in bundle (see AssetBundle.cs); a state lasts 1 s unless given.
    public class RuntimeAnimatorController : Object
    {
        internal sealed class Layer
        {
            public string name;
            public float defaultWeight = 1f;
            public readonly List<(int hash, string name, float length)> states = new List<(int, string, float)>();
        }

        internal readonly List<Layer> layers = new List<Layer>();

        protected RuntimeAnimatorController()
        {
        }

        /// <summary>
        /// An unknown layer or state returns false, with the length set to 1.
        /// </summary>
        internal bool TryGetStateLength(int layer, int hash, out float length)
        {
            length = 1f;
            if (layer < 0 || layer >= layers.Count) return false;
            foreach (var s in layers[layer].states)
                if (s.hash == hash)
                {
                    length = s.length;
                    return true;
                }
            return false;
        }

        internal override bool ReadBundleProperties(BundleEntry entry)
        {
            var names = entry.Get("layers", "Base Layer").Split('|');
            var weights = entry.Get("weights", string.Empty).Split('|');
            for (int i = 0; i < names.Length; i++)
            {
                var layer = new Layer { name = names[i] };
                if (i < weights.Length && BundleEntry.TryParseFloat(weights[i], out var w)) layer.defaultWeight = w;
                if (i == 0) layer.defaultWeight = 1f;
                if (entry.TryGet("states." + i, out var states))
                    foreach (var item in states.Split('|'))
                    {
                        if (item.Length == 0) continue;
                        int colon = item.LastIndexOf(':');
                        string stateName = item;
                        float length = 1f;
                        // An item splits at its last colon only if the rest parses: "Run:0.5" is
                        // Run for 0.5 s, "Run:x" is a state named Run:x for 1 s, and a length of
                        // zero or less becomes 1.
                        if (colon > 0 && BundleEntry.TryParseFloat(item.Substring(colon + 1), out var l))
                        {
                            stateName = item.Substring(0, colon);
                            length = l > 0f ? l : 1f;
                        }
                        layer.states.Add((Animator.StringToHash(stateName), stateName, length));
                    }
                layers.Add(layer);
            }
            return true;
        }
    }
}
