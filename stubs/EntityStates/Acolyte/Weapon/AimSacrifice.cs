// Stand-in for the game's EntityStates.Acolyte.Weapon.AimSacrifice (the game is not available here).
using UnityEngine;

namespace EntityStates.Acolyte.Weapon
{
    /// <summary>
    /// The Sacrifice skill's wind-up; when it is over the authority moves on to Sacrifice.
    /// </summary>
    public class AimSacrifice : BaseState
    {
        public float baseDuration = 0.2f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= baseDuration / Mathf.Max(attackSpeedStat, 0.01f))
                outer.SetNextState(new Sacrifice());
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
