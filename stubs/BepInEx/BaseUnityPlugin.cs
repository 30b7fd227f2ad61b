// Stand-in for BepInEx.BaseUnityPlugin (the BepInEx loader is not available here).
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Base of every plug-in. Its constructor does the loader's set-up: Info from the class's
    /// BepInPlugin attribute and the assembly's path, Config from Paths.ConfigPath/GUID.cfg (loaded
    /// if it exists, not saved yet), and Logger, a log source named after the plug-in. A host
    /// therefore only sets Paths and adds the plug-in component to a game object.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Type type = GetType();
            BepInPlugin metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin), false);
            if (metadata == null)
                throw new InvalidOperationException("Plug-in type " + type.FullName + " has no BepInPlugin attribute.");
            Info = new PluginInfo(metadata, type.Assembly.Location);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
        }

        public PluginInfo Info { get; }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}
