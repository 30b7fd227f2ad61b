// Stand-in for what Unity's renderer draws (Unity is not available here): nothing is drawn, what
// would be seen is kept as plain data.
// Host record: at the end of every frame the engine loop compares what is shown with what was
// shown at the end of the frame before, and adds a line to RenderRecord.lines, in order, for each
// thing that appeared ("+ ...") or went ("- ... after N s"):
//   - an effect: the particle systems with live particles and the lights of one effect object (the
//     outermost object above them that is not part of a character: an object with an Animator or
//     a Collider, a bone of a skinned renderer, or an object above one of those), with its
//     colours, position and scale, and the EffectData scale when the game's EffectManager spawned
//     it; an active object with the game's EffectComponent is shown even before anything of it is
//     drawn;
//   - a glow: a renderer whose material property block brightens (_Boost) or tints (_TintColor)
//     its material, with the tint's colour;
//   - a model: an Animator's object while any of its renderers (not those of item displays) is drawn.
// Colours are named by hue (red, orange, yellow, green, blue, purple, pink; white when pale): a
// particle system is drawn in its material's _TintColor or _Color, else in its particles' colour.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public static class RenderRecord
    {
        public static readonly List<string> lines = new List<string>();

        private sealed class Shown
        {
            public string name;
            public float since;
        }

        private static readonly Dictionary<Object, Shown> shown = new Dictionary<Object, Shown>();

        /// <summary>Records what appeared and what went since the last frame.</summary>
        internal static void Capture()
        {
            var now = new Dictionary<Object, (string name, string text)>();
            var order = new List<Object>();
            var effects = new Dictionary<GameObject, Effect>();
            characters = CharacterParts();
            foreach (var ps in Object.LiveOfType<ParticleSystem>())
            {
                if (!ps.gameObject || !ps.gameObject.activeInHierarchy || ps.particleCount == 0) continue;
                var renderer = ps.GetComponent<ParticleSystemRenderer>();
                if (!renderer || !renderer.enabled) continue;
                Effect e = EffectOf(ps.transform, effects, order);
                e.systems++;
                e.colours.Add(ColourName(Tint(renderer.sharedMaterial) ?? ps.particleColor));
            }
            foreach (var light in Object.LiveOfType<Light>())
            {
                if (!light.enabled || !light.gameObject || !light.gameObject.activeInHierarchy) continue;
                Effect e = EffectOf(light.transform, effects, order);
                e.lights++;
                e.colours.Add(ColourName(light.color));
            }
            // The game's effects show while active, even with nothing drawn yet.
            foreach (var effect in Object.LiveOfType<RoR2.EffectComponent>())
                if (effect.gameObject && effect.gameObject.activeInHierarchy) EffectOf(effect.transform, effects, order);
            foreach (var pair in effects) now[pair.Key] = (pair.Key.name, pair.Value.Describe(pair.Key));
            foreach (var renderer in Object.LiveOfType<Renderer>())
            {
                if (renderer is ParticleSystemRenderer || !renderer.enabled || !renderer.gameObject || !renderer.gameObject.activeInHierarchy) continue;
                string glow = Glow(renderer);
                if (glow == null) continue;
                now[renderer] = (renderer.name + " glow", renderer.name + " glow " + glow);
                order.Add(renderer);
            }
            foreach (var animator in Object.LiveOfType<Animator>())
            {
                var go = animator.gameObject;
                if (!go || !go.activeInHierarchy) continue;
                if (!go.GetComponentsInChildren<Renderer>(false).Any(r => r.enabled && !(r is ParticleSystemRenderer) && !ItemDisplayed(r.transform))) continue;
                now[animator] = ("model " + go.name, "model " + go.name);
                order.Add(animator);
            }
            float time = Time.time;
            foreach (var key in shown.Keys.ToList())
            {
                if (now.ContainsKey(key)) continue;
                lines.Add("- " + shown[key].name + " after " + Format(time - shown[key].since) + " s");
                shown.Remove(key);
            }
            foreach (var key in order.Distinct())
            {
                if (shown.ContainsKey(key)) continue;
                lines.Add("+ " + now[key].text);
                shown[key] = new Shown { name = now[key].name, since = time };
            }
        }

        private sealed class Effect
        {
            public int systems, lights;
            public readonly SortedSet<string> colours = new SortedSet<string>();

            public string Describe(GameObject root)
            {
                var parts = new List<string>();
                if (systems > 0) parts.Add(systems + " particle system" + (systems > 1 ? "s" : ""));
                if (lights > 0) parts.Add(lights + " light" + (lights > 1 ? "s" : ""));
                var text = root.name + (parts.Count > 0 ? " (" + string.Join(", ", parts) + ")" : "")
                    + (colours.Count > 0 ? " " + string.Join("/", colours) : "") + " at " + Format(root.transform.position);
                float scale = root.transform.lossyScale.x;
                if (Mathf.Abs(scale - 1f) > 0.005f) text += " scale " + Format(scale);
                // The game's EffectComponent keeps the EffectData of an EffectManager spawn.
                var spawned = root.GetComponent<RoR2.EffectComponent>();
                if (spawned && spawned.effectData != null) text += " spawned by EffectManager (EffectData scale " + Format(spawned.effectData.scale) + ")";
                return text;
            }
        }

        private static HashSet<Transform> characters = new HashSet<Transform>();

        private static Effect EffectOf(Transform t, Dictionary<GameObject, Effect> effects, List<Object> order)
        {
            while (t.parent != null && !characters.Contains(t.parent)) t = t.parent;
            if (!effects.TryGetValue(t.gameObject, out var e))
            {
                effects[t.gameObject] = e = new Effect();
                order.Add(t.gameObject);
            }
            return e;
        }

        // The objects characters are made of: those with an Animator or a Collider, the bones of
        // skinned renderers, and everything above them.
        private static HashSet<Transform> CharacterParts()
        {
            var parts = new HashSet<Transform>();
            var anchors = Object.LiveOfType<Animator>().Select(a => a.transform)
                .Concat(Object.LiveOfType<Collider>().Select(c => c.transform))
                .Concat(Object.LiveOfType<SkinnedMeshRenderer>().SelectMany(r => r.bones));
            foreach (var anchor in anchors)
                for (var t = anchor; t != null && parts.Add(t); t = t.parent) { }
            return parts;
        }

        // An item display's renderers are the item's, not the model's.
        private static bool ItemDisplayed(Transform t)
        {
            for (; t != null; t = t.parent)
                if (t.GetComponent<RoR2.ItemDisplay>()) return true;
            return false;
        }

        private static Color? Tint(Material m)
        {
            if (!m) return null;
            foreach (var property in new[] { "_TintColor", "_Color" })
            {
                if (!m.HasProperty(property)) continue;
                Color c = m.GetColor(property);
                if (c.r + c.g + c.b > 0.01f) return c;
            }
            return null;
        }

        /// <summary>"brightened" and/or the colour of the tint the blocks set over the materials; null for none.</summary>
        private static string Glow(Renderer renderer)
        {
            var materials = renderer.sharedMaterials;
            bool brighter = false;
            Color? tint = null;
            for (int i = 0; i < materials.Length; i++)
            {
                var block = renderer.BlockAt(i);
                if (block == null || !materials[i]) continue;
                if (block.floats.TryGetValue("_Boost", out float boost) && boost > materials[i].GetFloat("_Boost") + 0.01f) brighter = true;
                if (block.colors.TryGetValue("_TintColor", out Color c) && c != materials[i].GetColor("_TintColor")) tint = c;
            }
            if (tint.HasValue) return ColourName(tint.Value);
            return brighter ? "brighter" : null;
        }

        private static string ColourName(Color c)
        {
            float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b)), min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
            if (max <= 0.05f) return "black";
            if ((max - min) / max < 0.25f) return "white";
            float hue = max == c.r ? (c.g - c.b) / (max - min) : max == c.g ? 2f + (c.b - c.r) / (max - min) : 4f + (c.r - c.g) / (max - min);
            hue *= 60f;
            if (hue < 0f) hue += 360f;
            if (hue < 15f || hue >= 345f) return "red";
            if (hue < 45f) return "orange";
            if (hue < 70f) return "yellow";
            if (hue < 170f) return "green";
            if (hue < 250f) return "blue";
            if (hue < 285f) return "purple";
            return "pink";
        }

        private static string Format(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

        private static string Format(Vector3 v) => "(" + Format(v.x) + ", " + Format(v.y) + ", " + Format(v.z) + ")";
    }
}
