// Stand-in for the game's RoR2.Orbs.GenericDamageOrb (the game is not available here).
using UnityEngine;

namespace RoR2.Orbs
{
    /// <summary>
    /// An orb that deals one hit to its target's health component when it arrives.
    /// </summary>
    public class GenericDamageOrb : Orb
    {
        public float damageValue;
        public GameObject attacker;
        public bool isCrit;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;

        // Builds the hit from the orb's fields and applies it with a single TakeDamage call.
        public override void OnArrival()
        {
            if (!target) return;
            HealthComponent healthComponent = target.healthComponent;
            if (!healthComponent) return;
            DamageInfo damageInfo = new DamageInfo();
            damageInfo.damage = damageValue;
            damageInfo.attacker = attacker;
            damageInfo.crit = isCrit;
            damageInfo.procChainMask = procChainMask;
            damageInfo.procCoefficient = procCoefficient;
            damageInfo.damageColorIndex = damageColorIndex;
            damageInfo.damageType = damageType;
            damageInfo.position = target.transform.position;
            damageInfo.inflictedHurtbox = target;
            healthComponent.TakeDamage(damageInfo);
        }
    }
}
