// Stand-in for the game's RoR2.HealthComponent (the game is not available here).
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// The health of a body: takes damage reduced by armour, heals (and regenerates), and keeps
    /// a pool of regainable health that drains over time unless something holds it.
    /// </summary>
    public class HealthComponent : NetworkBehaviour
    {
        /// <summary>Share of full health the regainable pool loses per second while draining.</summary>
        private const float RegainableDrainPerSecond = 0.05f;

        /// <summary>Share of full health below which a primary skill shot executes its target.</summary>
        private const float PrimarySkillShotExecuteFraction = 0.25f;

        public float health;
        public int regainableHealthDepleteDisabledCounter;

        private CharacterBody bodyValue;

        public CharacterBody body
        {
            get
            {
                if (!bodyValue && gameObject) bodyValue = GetComponent<CharacterBody>();
                return bodyValue;
            }
        }

        public float regainableHealth { get; private set; }

        public bool alive
        {
            get { return health > 0f; }
        }

        public float fullHealth
        {
            get { return body ? body.maxHealth : health; }
        }

        public float missingHealth
        {
            get { return Mathf.Max(0f, fullHealth - health); }
        }

        private void FixedUpdate()
        {
            // Regeneration is a regen heal (nonRegen false) of the body's regen each step.
            if (NetworkServer.active && alive && body && body.regen > 0f && health < fullHealth)
                Heal(body.regen * Time.fixedDeltaTime, default(ProcChainMask), false);
            if (regainableHealth > missingHealth) regainableHealth = missingHealth;
            if (regainableHealthDepleteDisabledCounter > 0 || regainableHealth <= 0f) return;
            regainableHealth = Mathf.Max(0f, regainableHealth - fullHealth * RegainableDrainPerSecond * Time.fixedDeltaTime);
        }

        /// <summary>Deals the damage of the hit to this health.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(DamageInfo damageInfo)
        {
            TakeDamageProcess(damageInfo);
        }

        /// <summary>
        /// Applies a hit: a rejected hit or one on a dead or invincible body does nothing;
        /// otherwise the damage, doubled by a critical hit, is reduced by armour, taken from
        /// health, its force pushes the body, and the result is reported to
        /// GlobalEventManager.onServerDamageDealt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamageProcess(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive) return;
            if (!damageInfo.rejected && body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) damageInfo.rejected = true;
            if (damageInfo.rejected) return;
            float armor = body ? body.armor : 0f;
            float multiplier = armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            float dealt = Mathf.Max(0f, damageInfo.damage * (damageInfo.crit ? 2f : 1f) * multiplier);
            health = Mathf.Max(0f, health - dealt);
            // A primary skill shot executes what it leaves below the execute fraction of full health.
            if ((damageInfo.damageType.damageTypeExtended & DamageTypeExtended.PrimarySkillShotExecute) != 0
                && health < fullHealth * PrimarySkillShotExecuteFraction) health = 0f;
            if (damageInfo.force != Vector3.zero) TakeDamageForce(new PhysForceInfo { force = damageInfo.force, flags = damageInfo.physForceFlags });
            GlobalEventManager.ServerDamageDealt(new DamageReport(damageInfo, this, dealt));
        }

        /// <summary>
        /// Pushes the body's motor: the force is divided by the motor's mass unless the mass
        /// counts as one, and either replaces or adds to the velocity.
        /// </summary>
        public void TakeDamageForce(PhysForceInfo forceInfo)
        {
            CharacterMotor motor = body ? body.characterMotor : null;
            if (!motor) return;
            if (forceInfo.respectKnockupImmune && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            Vector3 change = forceInfo.Has(PhysForceFlags.MassIsOne) ? forceInfo.force : forceInfo.force / Mathf.Max(1f, motor.mass);
            Vector3 velocity = motor.velocity;
            if (forceInfo.Has(PhysForceFlags.ResetVelocity))
            {
                velocity = change;
            }
            else if (forceInfo.doNotExceed)
            {
                // Each axis is raised toward the pushed value but not past it.
                velocity.x = Accumulate(velocity.x, change.x);
                velocity.y = Accumulate(velocity.y, change.y);
                velocity.z = Accumulate(velocity.z, change.z);
            }
            else
            {
                velocity += change;
            }
            motor.velocity = velocity;
            if (forceInfo.ignoreGroundStick && change.y > 0f && motor.Motor) motor.Motor.ForceUnground(0.1f);
        }

        private static float Accumulate(float current, float push)
        {
            if (push > 0f) return current < push ? Mathf.Min(current + push, push) : current;
            if (push < 0f) return current > push ? Mathf.Max(current + push, push) : current;
            return current;
        }

        /// <summary>
        /// Heals up to full health and returns the amount healed. Nothing is healed while healing
        /// is disabled. A body holding N'kuhana's Grace also gains regainable health.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen)
        {
            if (!alive || amount <= 0f) return 0f;
            if (body && body.HasBuff(RoR2Content.Buffs.HealingDisabled)) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            if (body && body.inventory && body.inventory.GetItemCountEffective(DLC4Content.Items.StealBackHealth) > 0)
            {
                GrantRegainableHealthServer(amount);
            }
            return health - before;
        }

        /// <summary>
        /// Adds to the regainable pool, which never exceeds the missing health. Returns the
        /// amount added.
        /// </summary>
        public float GrantRegainableHealthServer(float amount)
        {
            float room = Mathf.Max(0f, missingHealth - regainableHealth);
            float granted = Mathf.Clamp(amount, 0f, room);
            regainableHealth += granted;
            return granted;
        }

        /// <summary>Takes from the regainable pool and returns the amount taken.</summary>
        public float SpendRegainableHealthServer(float amount)
        {
            float spent = Mathf.Clamp(amount, 0f, regainableHealth);
            regainableHealth -= spent;
            return spent;
        }
    }
}
