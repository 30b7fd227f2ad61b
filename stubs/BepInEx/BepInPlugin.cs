// Stand-in for BepInEx.BepInPlugin (the BepInEx loader is not available here).
using System;

namespace BepInEx
{
    /// <summary>
    /// Marks a BaseUnityPlugin class as a plug-in and names it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out System.Version parsed) ? parsed : null;
        }

        /// <summary>The unique id of the plug-in.</summary>
        public string GUID { get; protected set; }

        /// <summary>The display name of the plug-in.</summary>
        public string Name { get; protected set; }

        /// <summary>The version of the plug-in; null when the text was not a version.</summary>
        public Version Version { get; protected set; }
    }
}
