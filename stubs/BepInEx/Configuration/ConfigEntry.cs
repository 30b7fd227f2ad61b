// Stand-in for BepInEx.Configuration.ConfigEntry<T> (the BepInEx loader is not available here).
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A bound setting of type T. Setting Value clamps it to the accepted values; a real change
    /// raises SettingChanged and lets the file save itself.
    /// </summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            typedValue = ClampValue(defaultValue);
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return typedValue; }
            set
            {
                value = ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(typedValue, value)) return;
                typedValue = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                OnSettingChanged(this);
            }
        }

        internal override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }
}
