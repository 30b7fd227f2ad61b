// Stand-in for BepInEx.Configuration.ConfigDescription (the BepInEx loader is not available here).
namespace BepInEx.Configuration
{
    /// <summary>
    /// What a setting is for, the values it accepts (null for any) and free tags.
    /// </summary>
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }

        public object[] Tags { get; }
    }
}
