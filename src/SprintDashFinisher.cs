using AcolyteAnimationTest;
using EntityStates;
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest
{
	/// <summary>
	/// The sprint-dash special. Mechanics come from the plugin physics layer;
	/// this file owns only the EntityState shell, which runs the dash on the
	/// authority and mirrors it on observers.
	/// </summary>
	public sealed class SprintDashFinisher : BaseState
	{
		public override void OnEnter()
		{
			base.OnEnter();
			// Observers only mirror the dash; physics runs on the authority.
			if (!isAuthority)
			{
				Plugin.ObserveEnter(this, true, attackSpeedStat, false);
				return;
			}
			// A refused dash leaves for the main state at once.
			if (!Plugin.BeginDash(this)) outer.SetNextStateToMain();
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// TickDash runs on every peer, before the authority-only exit checks.
			Plugin.TickDash(this);
			if (!isAuthority || outer.HasPendingState()) return;
			if (!Plugin.CanContinueDash(this) || fixedAge >= Plugin.DashDuration(this))
				outer.SetNextStateToMain();
		}

		public float EntryAttackSpeed {
			get {
				return attackSpeedStat;
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return Plugin.DashCancelable(this) ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
		}

		public override void OnExit()
		{
			// Ends the dash before base.OnExit, so its effects end with the state.
			if (isAuthority) Plugin.EndDash(this);
			else Plugin.ObserveExit(this);
			base.OnExit();
		}
	}
}
