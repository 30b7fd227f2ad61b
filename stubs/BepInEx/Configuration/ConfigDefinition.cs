// Stand-in for BepInEx.Configuration.ConfigDefinition (the BepInEx loader is not available here).
using System;

namespace BepInEx.Configuration
{
    /// <summary>
    /// The place of a setting: its section and key. Two definitions are equal when both match.
    /// </summary>
    internal sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Check(section, nameof(section), "[]");
            Check(key, nameof(key), "=");
            Section = section;
            Key = key;
        }

        public string Section { get; }

        public string Key { get; }

        /// <summary>
        /// Rejects text that could not be written to one line of the file and read back the same.
        /// </summary>
        private static void Check(string value, string name, string forbidden)
        {
            if (value == null) throw new ArgumentNullException(name);
            if (value.Trim() != value) throw new ArgumentException("Cannot start or end with whitespace: \"" + value + "\"", name);
            if (value.IndexOfAny(("\n\r" + forbidden).ToCharArray()) >= 0)
                throw new ArgumentException("Cannot contain a line break or any of \"" + forbidden + "\": \"" + value + "\"", name);
        }

        public bool Equals(ConfigDefinition other)
        {
            return other is object && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigDefinition);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Section, Key);
        }

        public override string ToString()
        {
            return Section + "." + Key;
        }
    }
}
