// Stand-in for UnityEngine.AssetBundle (Unity is not available here).
//
// Bundle format of this stand-in: a UTF-8 text file, one asset per line:
//
//     <TypeName> <assetName> [key=value ...]
//
// <TypeName> is a UnityEngine type deriving from Object (AnimationClip, Mesh, TextAsset, Shader,
// Material, Texture2D, GameObject, ...). <assetName> is the asset path the code asks for, e.g.
// Assets/Experiment/Alrilio_JumpM1Special_NativeBindings.anim; the object's name is the file name
// without extension unless name=... is given. Lookups by full path or by that short name ignore case.
// Values containing spaces are written in double quotes. Blank lines and lines starting with '#' are
// skipped. Keys by type:
//
//   AnimationClip  length=<seconds> frameRate=<fps> legacy=<bool> events=<time>:<function>[,...]
//                  position:<bone path>="<time>:<x>,<y>,<z> ..."  rotation:<bone path>="<time>:<x>,<y>,<z> ..."
//                    curves: a bone's local position, or local rotation in Euler degrees, at key
//                    times (linear between keys); the bone path is relative to the animated model
//   Mesh           vertexCount=<n> indexCount=<n> | subMeshes=<n>[,<n>...] readable=<bool>
//                  file=<mesh data file next to the bundle>, whose lines are
//                    v <x> <y> <z>                          vertex
//                    w <bone0> <w0> <bone1> <w1> <bone2> <w2> <bone3> <w3>   bone weight of a vertex
//                    p <m00> <m01> ... <m33>               bind pose, row by row
//                    submesh                               starts the next submesh
//                    i <index> ...                         triangle indices of the current submesh
//                  Without a file, vertexCount vertices at the origin and indexCount zero indices;
//                  a file without i lines takes indexCount zero indices.
//   TextAsset      file=<file next to the bundle> (its UTF-8 text) or text="..."
//   Shader         supported=<bool> properties=<name>[,<name>...]
//   Material       shader=<asset name or name of a Shader in this bundle> renderQueue=<n>
//                  color=<r>,<g>,<b>[,<a>]  and any _Property=<float> or _Property=<r>,<g>,<b>[,<a>]
//   Texture2D      width=<n> height=<n>
//   RuntimeAnimatorController  layers="<layer>|<layer>|..." weights=<w>|<w>|...
//                  states.<layerIndex>="<state>[:<seconds>]|..."   (first state = default state)
//   Avatar         valid=<bool>
//   GameObject     layer=<n>   (a prefab: not in the scene until instantiated)
//
// LoadFromFile returns null when the file is missing, unreadable or not in this format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<BundleEntry> entries = new List<BundleEntry>();
        private readonly Dictionary<BundleEntry, Object> loaded = new Dictionary<BundleEntry, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            string[] lines;
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
                var text = new UTF8Encoding(false, true).GetString(File.ReadAllBytes(path));
                lines = text.Split('\n');
            }
            catch (Exception)
            {
                return null;
            }

            var bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var entry = BundleEntry.Parse(line, directory);
                if (entry == null)
                {
                    DestroyImmediate(bundle);
                    return null;
                }
                bundle.entries.Add(entry);
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        internal Object LoadAsset(string name, Type type)
        {
            if (isDestroyed || name == null) return null;
            foreach (var entry in entries)
            {
                if (!entry.Matches(name) || entry.AssetType == null || !type.IsAssignableFrom(entry.AssetType)) continue;
                var asset = Load(entry);
                if (asset) return asset;
            }
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var asset in loaded.Values)
                    if (asset) DestroyImmediate(asset);
            loaded.Clear();
            DestroyImmediate(this);
        }

        private Object Load(BundleEntry entry)
        {
            if (loaded.TryGetValue(entry, out var existing) && existing) return existing;
            if (entry.AssetType == null) return null;
            Object asset;
            if (entry.AssetType == typeof(GameObject))
            {
                var go = new GameObject(entry.ObjectName);
                go.isPrefabAsset = true;
                asset = go;
            }
            else
            {
                asset = (Object)Activator.CreateInstance(entry.AssetType, true);
                asset.name = entry.ObjectName;
            }
            entry.Bundle = this;
            if (!asset.ReadBundleProperties(entry))
            {
                DestroyImmediate(asset);
                return null;
            }
            loaded[entry] = asset;
            return asset;
        }

        internal Object FindLoadable(string name, Type type) => LoadAsset(name, type) ?? entries
            .Where(e => e.AssetType != null && type.IsAssignableFrom(e.AssetType) && e.ObjectName == name)
            .Select(Load).FirstOrDefault(a => a);
    }

    // One line of a stand-in bundle.
    internal sealed class BundleEntry
    {
        public string TypeName;
        public Type AssetType;
        public string Path;
        public string ObjectName;
        public string Directory;
        public AssetBundle Bundle;
        public readonly Dictionary<string, string> Properties = new Dictionary<string, string>();

        public static BundleEntry Parse(string line, string directory)
        {
            var tokens = Tokenize(line);
            if (tokens == null || tokens.Count < 2) return null;
            var entry = new BundleEntry { TypeName = tokens[0], Path = tokens[1], Directory = directory };
            for (int i = 2; i < tokens.Count; i++)
            {
                int eq = tokens[i].IndexOf('=');
                if (eq <= 0) return null;
                entry.Properties[tokens[i].Substring(0, eq)] = tokens[i].Substring(eq + 1);
            }
            entry.AssetType = ResolveType(entry.TypeName);
            entry.ObjectName = entry.Get("name", System.IO.Path.GetFileNameWithoutExtension(entry.Path.Replace('\\', '/')));
            return entry;
        }

        private static Type ResolveType(string typeName)
        {
            var type = typeof(Object).Assembly.GetType("UnityEngine." + typeName) ?? typeof(Object).Assembly.GetType(typeName);
            return type != null && typeof(Object).IsAssignableFrom(type) && !type.IsAbstract
                   && !typeof(Component).IsAssignableFrom(type) ? type : null;
        }

        private static List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (!quoted && char.IsWhiteSpace(c))
                {
                    if (any) tokens.Add(current.ToString());
                    current.Clear();
                    any = false;
                    continue;
                }
                current.Append(c);
                any = true;
            }
            if (quoted) return null;
            if (any) tokens.Add(current.ToString());
            return tokens;
        }

        public bool Matches(string name)
        {
            var n = name.Replace('\\', '/');
            return string.Equals(Path, n, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(ObjectName, n, StringComparison.OrdinalIgnoreCase);
        }

        public bool TryGet(string key, out string value) => Properties.TryGetValue(key, out value);

        public string Get(string key, string fallback) => Properties.TryGetValue(key, out var v) ? v : fallback;

        public float GetFloat(string key, float fallback) =>
            Properties.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : fallback;

        public int GetInt(string key, int fallback) =>
            Properties.TryGetValue(key, out var v) && int.TryParse(v, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var i) ? i : fallback;

        public bool GetBool(string key, bool fallback) =>
            Properties.TryGetValue(key, out var v) && bool.TryParse(v, out var b) ? b : fallback;

        public static bool TryParseFloat(string s, out float value) =>
            float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);

        public static bool TryParseColor(string s, out Color color)
        {
            color = default;
            var parts = s.Split(',');
            if (parts.Length < 3 || parts.Length > 4) return false;
            var f = new float[4] { 0f, 0f, 0f, 1f };
            for (int i = 0; i < parts.Length; i++)
                if (!TryParseFloat(parts[i], out f[i])) return false;
            color = new Color(f[0], f[1], f[2], f[3]);
            return true;
        }

        public string SideFilePath(string relative) => System.IO.Path.Combine(Directory, relative);

        public bool TryReadSideFile(string relative, out string text)
        {
            try
            {
                text = File.ReadAllText(SideFilePath(relative), Encoding.UTF8);
                return true;
            }
            catch (Exception)
            {
                text = null;
                return false;
            }
        }
    }
}
