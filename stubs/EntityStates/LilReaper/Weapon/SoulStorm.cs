// Stand-in for the game's EntityStates.LilReaper.Weapon.SoulStorm (the game is not available here).
using UnityEngine;

namespace EntityStates.LilReaper.Weapon
{
    /// <summary>
    /// The Harvester's storm: fires projectileCount soul projectiles, one every fireInterval /
    /// attack speed seconds, then returns to main. Pressing the skill's button again during the
    /// storm reactivates it (ReactivateSoulStorm).
    /// </summary>
    public class SoulStorm : BaseState
    {
        public static float projectileDamageCoefficient = 1.5f;
        public static GameObject projectilePrefab;
        public static int projectileCount = 6;
        public static float fireInterval = 0.25f;

        private int fired;
        private float fireTimer;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            if (fired > 0 && inputBank && inputBank.skill3.justPressed)
            {
                inputBank.skill3.hasPressBeenClaimed = true;
                outer.SetNextState(new ReactivateSoulStorm());
                return;
            }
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
            StormProjectile.Launch(projectilePrefab, characterBody, inputBank, projectileDamageCoefficient * damageStat);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
