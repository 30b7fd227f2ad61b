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
        // Damage numbers of every known index are drawn white.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Color FindColor(DamageColorIndex colorIndex)
        {
            return Color.white;
        }
    }
}
