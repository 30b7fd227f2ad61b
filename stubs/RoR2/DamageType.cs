// Stand-in for the game's damage type flags RoR2.DamageType, RoR2.DamageTypeExtended and RoR2.DamageSource (the game is not available here).
using System;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0u,
        Stun1s = 32u,
        BypassBlock = 512u,
        WeakOnHit = 262144u,
        DoT = 524288u,
    }

    [Flags]
    public enum DamageTypeExtended : ulong
    {
        Generic = 0ul,
        IgnoreConfusion = 1ul,
        PrimarySkillShotExecute = 2ul,
    }

    [Flags]
    public enum DamageSource : byte
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8,
    }
}
