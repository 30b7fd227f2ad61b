// Stand-in for the game's RoR2.Orbs.OrbStorageUtility (the game is not available here).
using UnityEngine;

namespace RoR2.Orbs
{
    /// <summary>
    /// Looks up orb effect prefabs by resource path. The game's asset files are not present
    /// here, so no path resolves and the result is null (callers treat that as "no effect").
    /// </summary>
    public static class OrbStorageUtility
    {
        public static GameObject Get(string path)
        {
            return null;
        }
    }
}
