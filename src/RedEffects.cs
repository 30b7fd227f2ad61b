/*
 * Spawns short-lived instances of recoloured effect templates, client side only, scaled, with
 * every particle system started. Template supplies the template for a native effect, choosing the
 * swing-glow and pink variants. Clear destroys the shared holder and empties both palette caches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    /// <summary>Short-lived red copies of native effects.</summary>
    public static partial class RedEffects
    {
        private static GameObject holder;
        public static Action<string> Log;

        private static readonly Dictionary<GameObject, GameObject>[] palettes =
        {
            new Dictionary<GameObject, GameObject>(),
            new Dictionary<GameObject, GameObject>()
        };

        public static GameObject Spawn(GameObject native, Vector3 at, Quaternion rotation,
            float scale = 1f, bool swingGlowOnly = false, float lifetime = 1.5f, bool pink = false)
        {
            if (!NetworkClient.active) return null;
            GameObject template = Template(native, swingGlowOnly, pink);
            if (!template) return null;
            GameObject instance = UnityEngine.Object.Instantiate(template, at, rotation);
            // A scale of 1 or less than or equal to 0 keeps the template scale, and larger factors
            // stop at 4. Example: a scale of 6 gives four times the template scale.
            if (scale != 1f && scale > 0f)
                instance.transform.localScale = template.transform.localScale * Mathf.Min(scale, 4f);
            instance.SetActive(true);
            foreach (ParticleSystem particles in instance.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Play(false) starts only that system, and the loop over all children, inactive
                // ones included, covers the rest.
                if (!particles.isPlaying) particles.Play(false);
            }
            // Each instance is destroyed after `lifetime` seconds, 1.5 by default.
            UnityEngine.Object.Destroy(instance, lifetime);
            return instance;
        }

        public static void Clear()
        {
            if (holder) UnityEngine.Object.Destroy(holder);
            holder = null;
            foreach (Dictionary<GameObject, GameObject> palette in palettes) palette.Clear();
        }
    }
}
