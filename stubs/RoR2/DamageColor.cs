// Stand-in for the game's RoR2.DamageColorIndex and RoR2.DamageColor (the game is not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public enum DamageColorIndex : byte
    {
        Default,
    }

    public static class DamageColor
    {
        /// <summary>The colour of each known index, in index order.</summary>
        private static readonly Color[] colors = { Color.white };

        /// <summary>The colour damage numbers of the index are drawn in; an unknown index is drawn white.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Color FindColor(DamageColorIndex colorIndex)
        {
            return (int)colorIndex < colors.Length ? colors[(int)colorIndex] : Color.white;
        }
    }
}
