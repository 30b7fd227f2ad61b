// Stand-in for the value text conversion of BepInEx's config files (the BepInEx loader is not available here).
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Converts setting values to and from their one-line text in a config file: strings with
    /// backslash escapes, bools as true/false, numbers in the invariant culture, enums by name,
    /// keyboard shortcuts by key names.
    /// </summary>
    internal static class ValueText
    {
        /// <summary>
        /// Answers false for Unity types such as Color, Vector3 and Quaternion, which BepInEx's
        /// TomlTypeConverter can also store.
        /// </summary>
        internal static bool Supports(Type type)
        {
            if (type == typeof(string) || type == typeof(bool) || type == typeof(KeyboardShortcut) || type.IsEnum) return true;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        internal static string ToText(object value, Type type)
        {
            if (value == null) return "";
            if (type == typeof(string)) return Escape((string)value);
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (type.IsEnum || type == typeof(KeyboardShortcut)) return value.ToString();
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object FromText(string text, Type type)
        {
            if (type == typeof(string)) return Unescape(text);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>The comment line listing an enum's names, with the flags note when it has one.</summary>
        internal static string EnumValuesLine(Type type)
        {
            string line = "# Acceptable values: " + string.Join(", ", Enum.GetNames(type));
            if (type.IsDefined(typeof(FlagsAttribute), false))
                line += Environment.NewLine + "# Multiple values can be set at the same time by separating them with , (e.g. Debug, Warning)";
            return line;
        }

        /// <summary>
        /// Escapes only backslash, newline, carriage return and tab, while BepInEx's converter also
        /// escapes characters such as double quotes and the null character.
        /// </summary>
        private static string Escape(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': result.Append("\\\\"); break;
                    case '\n': result.Append("\\n"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\t': result.Append("\\t"); break;
                    default: result.Append(c); break;
                }
            }
            return result.ToString();
        }

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length) { result.Append(c); continue; }
                char next = text[++i];
                switch (next)
                {
                    case 'n': result.Append('\n'); break;
                    case 'r': result.Append('\r'); break;
                    case 't': result.Append('\t'); break;
                    case '\\': result.Append('\\'); break;
                    default: result.Append('\\').Append(next); break;
                }
            }
            return result.ToString();
        }
    }
}
