// Stand-in for the game's RoR2.BuffCatalog (the game is not available here).
using System.Collections.Generic;

namespace RoR2
{
    /// <summary>
    /// Every known buff definition, numbered in the order it was entered: the game's own buffs,
    /// then those of the loaded content packs.
    /// </summary>
    public static class BuffCatalog
    {
        private static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        internal static void Register(BuffDef buffDef)
        {
            if (!buffDef || buffDefs.Contains(buffDef)) return;
            buffDef.buffIndex = (BuffIndex)buffDefs.Count;
            buffDefs.Add(buffDef);
        }
    }
}
