/*
 * Forwards to RedEffects with swingGlowOnly set and the default lifetime; the Log setter writes
 * RedEffects.Log, and Clear clears all red effects.
 */
using UnityEngine;

namespace AcolyteAnimationTest
{
    /// <summary>Spawns the swing-glow variant of the red effects.</summary>
    public static class RedSwing
    {
        public static System.Action<string> Log { set { RedEffects.Log = value; } }

        public static void Spawn(GameObject native, Vector3 at, Quaternion rotation,
            float scale = 1f, bool pink = false)
        {
            RedEffects.Spawn(native, at, rotation, scale, swingGlowOnly: true, pink: pink);
        }

        public static void Clear() { RedEffects.Clear(); }
    }
}
