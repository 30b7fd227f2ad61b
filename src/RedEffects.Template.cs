using System;
using System.Collections.Generic;
using UnityEngine;

namespace AcolyteAnimationTest
{
    public static partial class RedEffects
    {
        /// <summary>
        /// Returns the recoloured copy of native for the shade, building it on first use. The copy
        /// is inactive and kept under the inactive holder, so it never plays; Spawn instantiates
        /// it. Null when native is missing or the copy fails.
        /// </summary>
        private static GameObject Template(GameObject native, bool swingGlowOnly, bool pink)
        {
            if (!native) return null;
            // palettes[0] holds the red copies, palettes[1] the pink ones.
            Dictionary<GameObject, GameObject> palette = palettes[pink ? 1 : 0];
            GameObject template;
            // A copy destroyed since it was cached is built again.
            if (palette.TryGetValue(native, out template) && template) return template;
            template = null;
            try
            {
                if (!holder)
                {
                    // Inactive, so nothing placed under it wakes up; kept across scene loads
                    // until Clear destroys it.
                    holder = new GameObject("ACS red effect templates");
                    holder.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(holder);
                }
                template = UnityEngine.Object.Instantiate(native, holder.transform, false);
                template.name = native.name + (pink ? " (pink)" : " (red)");
                // The copy itself is inactive too, so every instance Spawn makes starts inactive
                // and is scaled before it wakes.
                template.SetActive(false);
                if (swingGlowOnly) RedTint.SwingGlow(template, pink);
                else RedTint.Impact(template, pink);
                palette[native] = template;
                return template;
            }
            catch (Exception e)
            {
                if (template) UnityEngine.Object.Destroy(template);
                palette.Remove(native);
                Log?.Invoke("RED_FX copy of " + native.name + " failed: " + e.Message);
                return null;
            }
        }
    }
}
