// Stand-in for UnityEngine.Material (Unity is not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        /// <summary>
        /// The queue is fixed at 2000 until set in this stub, unlike Unity, where a material that
        /// has not set its own queue reports its shader's queue.
        /// </summary>
        private int queue = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            queue = source.queue;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        // Used when a bundle creates the material.
        private Material()
        {
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get => queue;
            set => queue = value;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public bool HasProperty(string name) =>
            floats.ContainsKey(name) || colors.ContainsKey(name) || textures.ContainsKey(name)
            || (shader != null && shader.propertyNames.Contains(name));

        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;

        public void SetFloat(string name, float value) => floats[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : default;

        public void SetColor(string name, Color value) => colors[name] = value;

        public Texture GetTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;

        public void SetTexture(string name, Texture value) => textures[name] = value;

        internal override void AfterClone()
        {
            floats = new Dictionary<string, float>(floats);
            colors = new Dictionary<string, Color>(colors);
            textures = new Dictionary<string, Texture>(textures);
        }

        internal override bool ReadBundleProperties(BundleEntry entry)
        {
            if (entry.TryGet("shader", out var shaderName))
                shader = entry.Bundle.FindLoadable(shaderName, typeof(Shader)) as Shader;
            queue = entry.GetInt("renderQueue", queue);
            foreach (var pair in entry.Properties)
            {
                if (pair.Key == "color" && BundleEntry.TryParseColor(pair.Value, out var main)) colors["_Color"] = main;
                if (!pair.Key.StartsWith("_")) continue;
                if (BundleEntry.TryParseFloat(pair.Value, out var f)) floats[pair.Key] = f;
                else if (BundleEntry.TryParseColor(pair.Value, out var c)) colors[pair.Key] = c;
                else
                {
                    var texture = entry.Bundle.FindLoadable(pair.Value, typeof(Texture)) as Texture;
                    if (texture) textures[pair.Key] = texture;
                }
            }
            return true;
        }
    }
}
