// Stand-in for the game's RoR2.DamageInfo (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>One hit: who dealt it, how much, where, and how it behaves.</summary>
    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 force;
        public Vector3 position;
        public HurtBox inflictedHurtbox;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
        public bool delayedDamageSecondHalf;
        public bool rejected;
        internal PhysForceFlags physForceFlags;
    }
}
