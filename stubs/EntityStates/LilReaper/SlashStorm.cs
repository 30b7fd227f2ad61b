// Stand-in for the game's EntityStates.LilReaper.SlashStorm (the game is not available here).
using UnityEngine;

namespace EntityStates.LilReaper
{
    /// <summary>
    /// The Harvester's primary: fires one slash projectile (projectilePrefab) along the aim on
    /// entry, then returns to main after baseDuration / attack speed.
    /// </summary>
    public class SlashStorm : BaseState
    {
        public static float damageCoefficient = 2f;
        public static GameObject projectilePrefab;
        public static float baseDuration = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority) Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= baseDuration / Mathf.Max(attackSpeedStat, 0.01f)) outer.SetNextStateToMain();
        }

        protected void Fire()
        {
            StormProjectile.Launch(projectilePrefab, characterBody, inputBank, damageCoefficient * damageStat);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
