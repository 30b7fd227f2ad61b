// Stand-in for BepInEx.Configuration.ConfigFile (the BepInEx loader is not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A .cfg file of settings. It is read when created if it exists: "[Section]" lines open a
    /// section, "Key = Value" lines give values, lines starting with '#' are comments. A value
    /// whose setting is bound is applied to it; the others are kept as orphaned entries and written
    /// back on Save. Save writes every section with each setting's description, type, default and
    /// accepted values.
    /// </summary>
    public class ConfigFile
    {
        private readonly object gate = new object();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly BepInPlugin ownerMetadata;
        private bool applyingFile;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null)
        {
        }

        internal ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            this.ownerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Load();
            else if (saveOnInit) Save();
        }

        /// <summary>The full path of the file.</summary>
        public string ConfigFilePath { get; }

        /// <summary>When true (the default), binding a setting or changing a value saves the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Values read from the file that no Bind has claimed yet, as their text.</summary>
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        /// <summary>
        /// Returns the setting at the definition, creating it with the default when new. A new
        /// setting takes the value the file gave for it, if any.
        /// </summary>
        private ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (configDefinition == null) throw new ArgumentNullException(nameof(configDefinition));
            if (!ValueText.Supports(typeof(T)))
                throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system.");
            lock (gate)
            {
                if (entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
                {
                    if (existing is ConfigEntry<T> typed) return typed;
                    throw new ArgumentException("Setting " + configDefinition + " is already bound as " + existing.SettingType + ".");
                }
                ConfigEntry<T> entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                entries[configDefinition] = entry;
                if (OrphanedEntries.TryGetValue(configDefinition, out string text))
                {
                    applyingFile = true;
                    try { entry.SetSerializedValue(text); }
                    finally { applyingFile = false; }
                    OrphanedEntries.Remove(configDefinition);
                }
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        /// <summary>Writes all settings and orphaned entries to the file, creating its folder.</summary>
        public void Save()
        {
            lock (gate)
            {
                string directory = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                using (StreamWriter writer = new StreamWriter(ConfigFilePath, false, new UTF8Encoding(false)))
                {
                    if (ownerMetadata != null)
                    {
                        writer.WriteLine("## Settings file was created by plugin " + ownerMetadata.Name + " v" + ownerMetadata.Version);
                        writer.WriteLine("## Plugin GUID: " + ownerMetadata.GUID);
                        writer.WriteLine();
                    }
                    IEnumerable<string> sections = entries.Keys.Select(d => d.Section)
                        .Concat(OrphanedEntries.Keys.Select(d => d.Section))
                        .Distinct().OrderBy(s => s, StringComparer.Ordinal);
                    foreach (string section in sections)
                    {
                        writer.WriteLine("[" + section + "]");
                        foreach (ConfigEntryBase entry in entries.Values.Where(e => e.Definition.Section == section))
                        {
                            writer.WriteLine();
                            entry.WriteDescription(writer);
                            writer.WriteLine(entry.Definition.Key + " = " + entry.GetSerializedValue());
                        }
                        foreach (KeyValuePair<ConfigDefinition, string> orphan in OrphanedEntries.Where(o => o.Key.Section == section))
                        {
                            writer.WriteLine();
                            writer.WriteLine(orphan.Key.Key + " = " + orphan.Value);
                        }
                        writer.WriteLine();
                    }
                }
            }
        }

        /// <summary>Called by an entry whose value changed; saves when SaveOnConfigSet is on.</summary>
        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            if (SaveOnConfigSet && !applyingFile) Save();
        }

        /// <summary>Reads the file, applying values to bound settings and keeping the rest as orphans.</summary>
        private void Load()
        {
            lock (gate)
            {
                applyingFile = true;
                try
                {
                    string section = "";
                    foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
                    {
                        string line = rawLine.Trim();
                        if (line.Length == 0 || line.StartsWith("#")) continue;
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            section = line.Substring(1, line.Length - 2);
                            continue;
                        }
                        int equals = line.IndexOf('=');
                        if (equals < 0) continue;
                        string key = line.Substring(0, equals).Trim();
                        string value = line.Substring(equals + 1).Trim();
                        ConfigDefinition definition;
                        try { definition = new ConfigDefinition(section, key); }
                        catch (ArgumentException) { continue; }
                        if (entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                        else OrphanedEntries[definition] = value;
                    }
                }
                finally
                {
                    applyingFile = false;
                }
            }
        }
    }
}
