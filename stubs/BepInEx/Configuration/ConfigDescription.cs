// Stand-in for BepInEx.Configuration.ConfigDescription (the BepInEx loader is not available here).
namespace BepInEx.Configuration
{
    /// <summary>
    /// What a setting is for and the values it accepts (null for any).
    /// </summary>
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }

        internal string Description { get; }

        internal AcceptableValueBase AcceptableValues { get; }
    }
}
