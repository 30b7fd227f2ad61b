// Stand-in for the game's EntityStates.LilReaper.Weapon.ReactivateSoulStorm (the game is not available here).
using UnityEngine;

namespace EntityStates.LilReaper.Weapon
{
    /// <summary>
    /// The storm's reactivation: fires one large soul projectile on entry, then returns to main
    /// after baseDuration.
    /// </summary>
    public class ReactivateSoulStorm : BaseState
    {
        public static float projectileDamageCoefficient = 4f;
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
            if (isAuthority && fixedAge >= baseDuration) outer.SetNextStateToMain();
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
