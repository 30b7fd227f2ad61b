// Stand-in for BepInEx.Configuration.KeyboardShortcut (the BepInEx loader is not available here).
using System;
using System.Linq;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A key with optional modifier keys, written as "Key + Modifier + ..." ("None" when empty).
    /// The stand-in has no keyboard, so a shortcut is never down.
    /// </summary>
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        private const string NoneText = "None";
        private readonly string[] keys;

        private KeyboardShortcut(string[] keys)
        {
            this.keys = keys;
        }

        /// <summary>True only in the frame the shortcut is pressed; no key is ever pressed here.</summary>
        public bool IsDown()
        {
            return false;
        }

        public override string ToString()
        {
            return keys == null || keys.Length == 0 ? NoneText : string.Join(" + ", keys);
        }

        /// <summary>Reads the text form; "None" or blank gives Empty.</summary>
        internal static KeyboardShortcut Parse(string text)
        {
            string[] parts = (text ?? "").Split('+').Select(part => part.Trim()).Where(part => part.Length > 0).ToArray();
            if (parts.Length == 0 || (parts.Length == 1 && parts[0].Equals(NoneText, StringComparison.OrdinalIgnoreCase))) return Empty;
            return new KeyboardShortcut(parts);
        }

        public bool Equals(KeyboardShortcut other)
        {
            return ToString() == other.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is KeyboardShortcut other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
