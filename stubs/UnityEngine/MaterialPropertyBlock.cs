// Stand-in for UnityEngine.MaterialPropertyBlock (Unity is not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void Clear()
        {
            floats.Clear();
            colors.Clear();
        }

        public void SetFloat(string name, float value) => floats[name] = value;

        public void SetColor(string name, Color value) => colors[name] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            if (other == null) return;
            foreach (var p in other.floats) floats[p.Key] = p.Value;
            foreach (var p in other.colors) colors[p.Key] = p.Value;
        }
    }
}
