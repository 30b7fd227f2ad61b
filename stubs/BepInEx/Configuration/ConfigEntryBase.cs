// Stand-in for BepInEx.Configuration.ConfigEntryBase (the BepInEx loader is not available here).
using System;
using System.IO;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A bound setting of a ConfigFile, without its value type.
    /// </summary>
    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile ?? throw new ArgumentNullException(nameof(configFile));
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            SettingType = settingType ?? throw new ArgumentNullException(nameof(settingType));
            Description = configDescription ?? new ConfigDescription("");
            if (Description.AcceptableValues != null && Description.AcceptableValues.ValueType != settingType)
                throw new ArgumentException("The acceptable values are for " + Description.AcceptableValues.ValueType + ", the setting is " + settingType + ".", nameof(configDescription));
            DefaultValue = defaultValue;
        }

        internal ConfigFile ConfigFile { get; }

        internal ConfigDefinition Definition { get; }

        internal ConfigDescription Description { get; }

        internal Type SettingType { get; }

        internal object DefaultValue { get; }

        internal abstract object BoxedValue { get; set; }

        /// <summary>The value as written in the file.</summary>
        internal string GetSerializedValue()
        {
            return ValueText.ToText(BoxedValue, SettingType);
        }

        /// <summary>Sets the value from its text in the file; text that does not convert is ignored.</summary>
        internal void SetSerializedValue(string value)
        {
            object converted;
            try { converted = ValueText.FromText(value, SettingType); }
            catch (Exception) { return; }
            BoxedValue = converted;
        }

        /// <summary>The value brought into the accepted values, when the description has a rule.</summary>
        private protected T ClampValue<T>(T value)
        {
            AcceptableValueBase rule = Description.AcceptableValues;
            return rule == null ? value : (T)rule.Clamp(value);
        }

        /// <summary>Tells the file that the value changed.</summary>
        private protected void OnSettingChanged(object sender)
        {
            ConfigFile.OnSettingChanged(sender, this);
        }

        /// <summary>Writes the comment lines above the setting's line.</summary>
        internal void WriteDescription(TextWriter writer)
        {
            if (!string.IsNullOrEmpty(Description.Description))
                foreach (string line in Description.Description.Replace("\r\n", "\n").Split('\n'))
                    writer.WriteLine("## " + line);
            writer.WriteLine("# Setting type: " + SettingType.Name);
            writer.WriteLine("# Default value: " + ValueText.ToText(DefaultValue, SettingType));
            if (Description.AcceptableValues != null)
                writer.WriteLine(Description.AcceptableValues.ToDescriptionString());
            else if (SettingType.IsEnum)
                writer.WriteLine(ValueText.EnumValuesLine(SettingType));
        }
    }
}
