// Stand-in for the game's EntityStates.LilReaper.Weapon.SoulStorm (the game is not available here).
using UnityEngine;

namespace EntityStates.LilReaper.Weapon
{
    /// <summary>
    /// The Harvester's storm: fires projectileCount soul projectiles, one every fireInterval
    /// seconds, then returns to main.
    /// </summary>
    public class SoulStorm : BaseState
    {
        public static float projectileDamageCoefficient = 2f;
        public static GameObject projectilePrefab;
        public static int projectileCount = 6;
        public static float fireInterval = 0.25f;

        /// <summary>Damage of the last projectile fired.</summary>
        protected float projectileDamage;

        private int fired;
        private float fireTimer;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            fireTimer -= GetDeltaTime();
            if (fired < projectileCount && fireTimer <= 0f)
            {
                fired++;
                fireTimer += fireInterval / Mathf.Max(attackSpeedStat, 0.01f);
                Fire();
            }
            if (fired >= projectileCount && fireTimer <= 0f) outer.SetNextStateToMain();
        }

        protected void Fire()
        {
            projectileDamage = projectileDamageCoefficient * damageStat;
            StormProjectile.Launch(projectilePrefab, characterBody, inputBank);
        }
    }
}
