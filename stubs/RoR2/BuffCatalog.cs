// Stand-in for the game's RoR2.BuffCatalog (the game is not available here).
using System.Collections.Generic;

namespace RoR2
{
    /// <summary>Every buff definition, numbered in the order the definitions were created.</summary>
    public static class BuffCatalog
    {
        private static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        internal static void Register(BuffDef buffDef)
        {
            buffDef.buffIndex = (BuffIndex)buffDefs.Count;
            buffDefs.Add(buffDef);
        }
    }
}
