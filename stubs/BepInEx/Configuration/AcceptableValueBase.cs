// Stand-in for BepInEx.Configuration.AcceptableValueBase (the BepInEx loader is not available here).
using System;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A rule for the values a setting of ValueType accepts.
    /// </summary>
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        internal Type ValueType { get; }

        /// <summary>The nearest accepted value.</summary>
        public abstract object Clamp(object value);

        /// <summary>The comment line describing the rule in the config file.</summary>
        internal abstract string ToDescriptionString();
    }
}
