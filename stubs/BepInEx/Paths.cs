// Stand-in for BepInEx.Paths (the BepInEx loader is not available here).
using System;
using System.IO;

namespace BepInEx
{
    /// <summary>
    /// The loader's folders. A host sets them before it creates plug-ins. Each folder not set
    /// explicitly lies under BepInExRootPath (config, cache), and BepInExRootPath itself
    /// defaults to a BepInEx folder beside the running program.
    /// </summary>
    public static class Paths
    {
        private static string root;
        private static string config;
        private static string cache;

        public static string BepInExRootPath
        {
            get { return root ?? Path.Combine(AppContext.BaseDirectory, "BepInEx"); }
            set { root = value; }
        }

        /// <summary>Where plug-ins keep their .cfg files.</summary>
        public static string ConfigPath
        {
            get { return config ?? Path.Combine(BepInExRootPath, "config"); }
            set { config = value; }
        }

        /// <summary>Where plug-ins keep throw-away files.</summary>
        public static string CachePath
        {
            get { return cache ?? Path.Combine(BepInExRootPath, "cache"); }
            set { cache = value; }
        }
    }
}
