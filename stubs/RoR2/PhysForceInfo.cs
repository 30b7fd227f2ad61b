// Stand-in for the game's RoR2.PhysForceInfo and RoR2.PhysForceFlags (the game is not available here).
using System;
using UnityEngine;

namespace RoR2
{
    /// <summary>How a push is applied to a body.</summary>
    [Flags]
    public enum PhysForceFlags : ushort
    {
        IgnoreGroundStick = 1,
        ResetVelocity = 4,
        MassIsOne = 8,
        DoNotExceed = 16,
        RespectKnockupImmune = 32,
    }

    /// <summary>A push on a body: the force and the flags that say how it is applied.</summary>
    public struct PhysForceInfo
    {
        public Vector3 force;
        internal PhysForceFlags flags;

        public bool ignoreGroundStick
        {
            get { return Has(PhysForceFlags.IgnoreGroundStick); }
            set { Set(PhysForceFlags.IgnoreGroundStick, value); }
        }

        public bool respectKnockupImmune
        {
            get { return Has(PhysForceFlags.RespectKnockupImmune); }
            set { Set(PhysForceFlags.RespectKnockupImmune, value); }
        }

        public bool doNotExceed
        {
            get { return Has(PhysForceFlags.DoNotExceed); }
            set { Set(PhysForceFlags.DoNotExceed, value); }
        }

        internal bool Has(PhysForceFlags flag)
        {
            return (flags & flag) != 0;
        }

        private void Set(PhysForceFlags flag, bool on)
        {
            if (on) flags |= flag;
            else flags &= ~flag;
        }
    }
}
