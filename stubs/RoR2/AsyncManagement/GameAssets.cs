// Stand-in for the game's asset lookup by GUID (addressable assets; the game is not available here).
// Host entry: the game's content registers each of its prefabs under its asset GUID with
// GameAssets.Register; an EntityStateGameObject with that GUID then loads it.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.AsyncManagement
{
    /// <summary>The game's assets by GUID.</summary>
    public static class GameAssets
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string guid, Object asset)
        {
            assets[guid] = asset;
        }

        /// <summary>The asset with the GUID, or null when there is none (or it was destroyed).</summary>
        internal static Object Load(string guid)
        {
            return guid != null && assets.TryGetValue(guid, out Object asset) && asset ? asset : null;
        }
    }
}
