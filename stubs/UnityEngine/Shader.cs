// Stand-in for UnityEngine.Shader (Unity is not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private bool supported = true;
        internal readonly HashSet<string> propertyNames = new HashSet<string>();

        private Shader()
        {
        }

        public bool isSupported => supported;

        internal override bool ReadBundleProperties(BundleEntry entry)
        {
            // Read from the bundle (default true); Unity asks the graphics hardware.
            supported = entry.GetBool("supported", true);
            if (entry.TryGet("properties", out var list))
                foreach (var p in list.Split(','))
                    if (p.Length > 0) propertyNames.Add(p);
            return true;
        }
    }
}
