// Stand-in for BepInEx.PluginInfo (the BepInEx loader is not available here).
namespace BepInEx
{
    /// <summary>
    /// What the loader knows about a loaded plug-in.
    /// </summary>
    public class PluginInfo
    {
        internal PluginInfo(BepInPlugin metadata, string location)
        {
            Metadata = metadata;
            Location = location;
        }

        /// <summary>The plug-in's BepInPlugin attribute.</summary>
        public BepInPlugin Metadata { get; }

        /// <summary>The path of the assembly holding the plug-in.</summary>
        public string Location { get; }

        public override string ToString()
        {
            return Metadata.Name + " " + Metadata.Version;
        }
    }
}
