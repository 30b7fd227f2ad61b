/*
 * Drives the sprint and jump utility combos. On the authority, a successful BeginUtility marks the
 * state owned and fixes a launch direction. Each fixed tick then writes motor velocity from tuning
 * curves until the stall or jump time is spent, scales velocity once on release, and returns to
 * main at the frame duration. Every peer runs the cosmetic fx and keeps native Blood Lance empty.
 * Observers only mirror the state through ObserveEnter and ObserveExit.
 */
using EntityStates;
using KinematicCharacterController;
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest
{
	// The shared body of the sprint and jump utility combos; only Kind changes.
	public abstract class UtilityComboState : BaseState
	{
		public abstract UtilityKind Kind {
			get;
		}

		/// <summary>Elapsed time of the combo state.</summary>
		public float Age {
			get {
				return fixedAge;
			}
		}

		public UtilityFrames Frames {
			get {
				return UtilityFrames.For(Kind);
			}
		}

		/// <summary>
		/// Launch direction chosen in OnEnter; it stays fixed for the whole state.
		/// </summary>
		private Vector3 dashVector;
		/// <summary>
		/// SmoothDamp's running velocity for the vertical channel, carried between ticks.
		/// </summary>
		private float verticalAcceleration;
		/// <summary>
		/// Vertical part of last tick's dash vector, subtracted from the motor's current vertical
		/// speed so the damping sees only the curve-driven lift.
		/// </summary>
		private float aimY;
		private Transform collision;
		private SphereSearch search;
		/// <summary>
		/// Set only after BeginUtility succeeds on the authority; it gates movement and EndUtility.
		/// </summary>
		private bool owned;
		/// <summary>
		/// Makes the exit velocity scaling happen once.
		/// </summary>
		private bool released;
		private UtilityFx fx;

		public override void OnEnter()
		{
			base.OnEnter();
			// Observers mirror with attack speed 1 and never become owned, so FixedUpdate does no
			// movement for them.
			if (!isAuthority)
			{
				Plugin.ObserveEnter(this, false, 1f, true);
				fx = Plugin.CreateUtilityFx(this);
				fx?.Enter();
				return;
			}
			// A refused start leaves owned false, so OnExit does not call EndUtility.
			if (!Plugin.BeginUtility(this))
			{
				outer.SetNextStateToMain();
				return;
			}
			owned = true;
			fx = Plugin.CreateUtilityFx(this);
			fx?.Enter();
			UtilityTuning t = Plugin.UtilityTuningNow;
			if (Kind == UtilityKind.Jump)
			{
				// Launch along the horizontal aim.
				if (inputBank) dashVector = Vector3.ProjectOnPlane(inputBank.aimDirection, Vector3.up).normalized;
				return;
			}
			if (inputBank)
			{
				if (!Plugin.Classic202 && inputBank.aimDirection.sqrMagnitude > 0.000001f)
				{
					// Current-release shape: the aim itself.
					dashVector = inputBank.aimDirection.normalized;
				}
				else
				{
					// Classic shape: the move vector, the horizontal aim when there is
					// no move, with the aim pitch clamped into the tuning band.
					Vector3 move = inputBank.moveVector;
					if (Vector3.ProjectOnPlane(move, Vector3.up).sqrMagnitude < 0.0001f)
						move = Vector3.ProjectOnPlane(inputBank.aimDirection, Vector3.up).normalized;
					dashVector = move;
					// Only the pitch is clamped into the tuning band; with a band of -0.2 to 0.3,
					// an aim y of 0.9 becomes 0.3 before normalizing.
					dashVector.y = Mathf.Clamp(inputBank.aimDirection.y, t.MinY, t.MaxY);
					dashVector = dashVector.normalized;
				}
			}
			if (characterMotor && t.EnterHop > 0f)
				SmallHop(characterMotor, t.EnterHop);
			// Forcing unground keeps the motor from snapping back to the floor on the first tick,
			// unless the dash points steeply downward.
			if (characterMotor && characterMotor.isGrounded && dashVector.y > -0.2f && characterMotor.Motor)
				characterMotor.Motor.ForceUnground(0.1f);
			if (!string.IsNullOrEmpty(t.CollisionChild)) collision = FindModelChild(t.CollisionChild);
			// Without a found child or a positive radius, no search exists and MoveSprint skips
			// the enemy slowdown.
			if (collision && t.CollisionRadius > 0f) search = new SphereSearch
			{
				radius = t.CollisionRadius,
				mask = LayerIndex.entityPrecise.mask,
				queryTriggerInteraction = QueryTriggerInteraction.Ignore
			};
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Cosmetics run on every peer.
			fx?.Tick(fixedAge);
			// Keep native Blood Lance empty while this sprint/jump state is active.
			Plugin.KeepNativeEmpty(this);
			if (!owned) return;
			Plugin.TickUtility(this);
			if (fx != null && Plugin.UtilityFirstStrikeHit(this)) fx.LungeArrival();
			// A pending exit keeps this tick's velocity; return before rewriting it.
			if (outer.HasPendingState()) return;
			UtilityTuning t = Plugin.UtilityTuningNow;
			if (Kind == UtilityKind.Jump)
			{
				// Jump release is unconditional at its own end.
				float duration = JumpDuration(t);
				if (fixedAge < duration) MoveJump(t, duration);
				else Release(t.JumpExitVelocityCoefficient);
			}
			else if (fixedAge < UtilityTiming.StallEnd)
			{
				MoveSprint(t);
			}
			else
			{
				Release(t.ExitVelocityCoefficient);
			}
			// Frames.Duration can outlast the stall, so after Release the state lingers until this
			// exit.
			if (fixedAge >= Frames.Duration) outer.SetNextStateToMain();
		}

		private void Release(float exitVelocityCoefficient)
		{
			// Applied once, when the stall (or jump) is spent.
			if (released) return;
			released = true;
			if (characterMotor) characterMotor.velocity *= exitVelocityCoefficient;
		}

		private void MoveSprint(UtilityTuning t)
		{
			if (!characterMotor) return;
			// Normalizes age to 0..1 for curve sampling; the 0.01 floor avoids division by zero.
			float currentTime = Mathf.Clamp01(fixedAge / Mathf.Max(0.01f, t.BaseDuration));
			Vector3 vector = dashVector * ((t.ForwardCurve != null ? t.ForwardCurve.Evaluate(currentTime) : 0f) * t.ForwardSpeed);
			float upSpeed = (t.UpCurve != null ? t.UpCurve.Evaluate(currentTime) : 0f) * t.UpSpeed;
			Vector3 velocity = new Vector3(vector.x, 0f, vector.z);
			// Damps toward the up-curve speed, then adds back this tick's dash vertical.
			velocity.y = Mathf.SmoothDamp(characterMotor.velocity.y - aimY, upSpeed, ref verticalAcceleration, t.DampSmoothTime, t.DampMaxSpeed, GetDeltaTime()) + vector.y;
			aimY = vector.y;
			// Slows the lunge only before the stab starts and only while an enemy hurtbox is
			// within the radius.
			if (search != null && collision && fixedAge < UtilityTiming.StabStart && teamComponent)
			{
				search.origin = collision.position;
				if (search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(teamComponent.teamIndex)).GetCandidatesCount() > 0)
					velocity *= t.CollisionSpeedMultiplier;
			}
			characterMotor.velocity = velocity;
			// Re-requested every tick, so aim mode stays active throughout the motion.
			StartAimMode(2f, false);
		}

		private float JumpDuration(UtilityTuning t)
		{
			// For example, a base of 0.4 s with a height root of 1.5 lasts 0.6 s; the 0.05 s floor
			// keeps MoveJump's division positive.
			return Mathf.Max(0.05f, t.JumpBaseDuration * Plugin.JumpHeightRoot);
		}

		private void MoveJump(UtilityTuning t, float duration)
		{
			if (!characterMotor) return;
			float currentTime = Mathf.Clamp01(fixedAge / duration);
			// Lift is scaled by the same height root as the duration, so both grow together.
			Vector3 vector = dashVector * ((t.JumpForwardCurve != null ? t.JumpForwardCurve.Evaluate(currentTime) : 0f) * t.JumpForwardSpeed) + Vector3.up * ((t.JumpUpCurve != null ? t.JumpUpCurve.Evaluate(currentTime) : 0f) * t.JumpUpSpeed * Plugin.JumpHeightRoot);
			if (inputBank) vector += inputBank.moveVector * ((t.JumpMoveCurve != null ? t.JumpMoveCurve.Evaluate(currentTime) : 0f) * t.JumpMoveSpeed);
			characterMotor.velocity = vector;
			StartAimMode(2f, false);
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return Plugin.UtilityInterruptPriority(this);
		}

		public override void OnExit()
		{
			// Fx is disposed on every peer before the plugin ends or observes the exit.
			fx?.Dispose();
			fx = null;

			if (owned) Plugin.EndUtility(this);
			else if (!isAuthority) Plugin.ObserveExit(this);
			base.OnExit();
		}
	}

	public sealed class SprintUtilityCombo : UtilityComboState {
		public override UtilityKind Kind {
			get {
				return UtilityKind.Sprint;
			}
		}
	}

	public sealed class JumpUtilityCombo : UtilityComboState {
		public override UtilityKind Kind {
			get {
				return UtilityKind.Jump;
			}
		}
	}

}
