/*
 * Entity state for the aerial claw finisher, whose work all goes through Plugin. The authority
 * copy begins the finisher and leaves at once if that fails. It then ticks it, returns to main
 * when it can no longer continue or its duration passes, and ends it on exit. Other copies only
 * report enter and exit.
 */
#pragma warning disable IDE0055, IDE0022
namespace AcolyteAnimationTest
{
    public sealed class AerialClawFinisher : EntityStates.BaseState
    {
        /// <summary>
        /// The attack speed this state entered with.
        /// </summary>
        public float EntryAttackSpeed { get { return attackSpeedStat; } }
        public override void OnEnter()
        {
            base.OnEnter();
            if (!base.isAuthority)
            {
                Plugin.ObserveEnter(this, false, attackSpeedStat, false);
                return;
            }
            if (!Plugin.BeginFinisher(this))
            {
                outer.SetNextStateToMain();
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Plugin.TickFinisher(this, base.fixedAge);
            // Skipped while a transition is already queued, so main does not overwrite it.
            if (base.isAuthority && !outer.HasPendingState())
            {
                if (!Plugin.CanContinue(this) || base.fixedAge >= Plugin.FinisherDuration(this))
                {
                    outer.SetNextStateToMain();
                }
            }
        }
        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return Plugin.ClawCancelable(this) ? EntityStates.InterruptPriority.Any : EntityStates.InterruptPriority.PrioritySkill;
        }
        public override void OnExit()
        {
            if (base.isAuthority) { Plugin.EndFinisher(this); }
            else { Plugin.ObserveExit(this); }
            base.OnExit();
        }
    }
}
