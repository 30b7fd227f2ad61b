using System;
using KinematicCharacterController;
using RoR2;
using RoR2.Networking;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
	/// <summary>
	/// The shared physics layer for the sprint-dash finisher.
	///
	/// It moves through the body's own CharacterMotor (rootMotion plus an
	/// optional hop). Invulnerability uses the engine's HiddenInvincibility buff
	/// on the server; elsewhere it is reported through RemoteInvulnerable.
	/// Character layers are removed from the motor's collidable layers for the
	/// movement window.
	/// </summary>
	public sealed class SprintDash : IDisposable
	{
		private readonly CharacterBody body;
		private readonly CharacterMotor motor;
		private readonly Vector3 direction;
		private readonly float distance;
		private readonly float speed;
		private readonly float previousGravity;
		private readonly float appliedGravity;
		private float travelled;
		private bool gravityHeld;
		private bool invulnerable;
		private bool dashStarted;
		private bool dashEnded;
		private bool disposed;
		private bool layersHeld;
		private int previousLayers;
		private int appliedLayers;
		public Func<bool> KeepInvulnerable;
		public Action<bool> RemoteInvulnerable;

		public float Travelled
		{
			get
			{
				return travelled;
			}
		}

		/// <summary>The translation applied on the last fixed update.</summary>
		public Vector3 LastStep { get; private set; }

		/// <summary>The dash ended still invulnerable (late hit extension).</summary>
		public bool Extended { get; private set; }

		public bool Hopped { get; private set; }

		public bool Invulnerable
		{
			get
			{
				return invulnerable;
			}
		}

		public Vector3 Direction
		{
			get
			{
				return direction;
			}
		}

		public SprintDash(CharacterBody body, Vector3 aim, float metres, float rate,
			float stallGravity)
		{
			this.body = body;
			motor = body ? body.characterMotor : null;
			// Throws without an authoritative motor, so callers must build this only on the
			// authority.
			if (!body || !motor || !motor.hasEffectiveAuthority)
				throw new InvalidOperationException("Authoritative motor required");
			// A near-zero aim falls back to the body's facing, so direction is always unit length.
			direction = aim.sqrMagnitude > 1e-8f ? aim.normalized : body.transform.forward;
			distance = DashTiming.BoundDistance(metres);
			speed = DashTiming.Speed(distance, rate);
			previousGravity = motor.gravityMultiplier;
			appliedGravity = previousGravity * AerialMovement.BoundGravity(stallGravity);
			// Hold the suspension only while airborne: a grounded dash stays a pure
			// ground burst.
			if (!GroundContact.OnTerrain(motor))
			{
				motor.gravityMultiplier = appliedGravity;
				gravityHeld = true;
				// Starts the airborne suspension with no vertical speed, so an ongoing fall is not
				// carried in.
				Vector3 velocity = motor.velocity;
				velocity.y = 0f;
				motor.velocity = velocity;
			}
		}

		/// <summary>One fixed update. Motion happens only while the windup is full.</summary>
		public void Tick(float source, float dt)
		{
			if (disposed) return;
			// Losing the motor, the body or authority disposes, which undoes invulnerability,
			// layers and gravity.
			if (!motor || !body || !motor.hasEffectiveAuthority)
			{
				Dispose();
				return;
			}
			LastStep = Vector3.zero;
			if (DashTiming.Dashing(source) && travelled < distance)
			{
				// Invulnerability and pass-through begin on the first dashing tick, not at
				// construction.
				if (!dashStarted)
				{
					dashStarted = true;
					SetInvulnerable(true);
					PassThroughCharacters(true);
					// Leaves the ground unless the dash points steeply down (y at or below -0.2).
					if (motor.isGrounded && direction.y > -0.2f && motor.Motor)
						motor.Motor.ForceUnground(0.1f);
				}
				float step = DashTiming.Step(travelled, distance, speed, dt);
				LastStep = direction * step;
				// Velocity is zeroed so rootMotion alone moves the body along the dash.
				motor.velocity = Vector3.zero;
				motor.rootMotion += direction * step;
				travelled += step;
				Vector3 flat = Vector3.ProjectOnPlane(direction, Vector3.up);
				if (body.characterDirection && flat.sqrMagnitude > 1e-6f)
					body.characterDirection.forward = flat.normalized;
			}
			else if (source >= DashTiming.DashEnd && !dashEnded)
			{
				dashEnded = true;
				// A stranded velocity must never leak into the next state.
				motor.velocity = Vector3.zero;
				// The closing tick first steps what is left, so a frame lost at either end of the
				// window never shortens the dash.
				float rest = Mathf.Max(0f, distance - travelled);
				LastStep = direction * rest;
				motor.rootMotion += LastStep;
				travelled += rest;
				// When KeepInvulnerable reports true, invulnerability outlives the dash until
				// Dispose removes it.
				Extended = KeepInvulnerable != null && KeepInvulnerable();
				if (!Extended) SetInvulnerable(false);
				PassThroughCharacters(false);
				ReleaseGravity();
			}
			// Hop fires once when the source reaches 0.6, whether or not the dash has ended.
			if (!Hopped && source >= 0.6f) Hop();
		}

		/// <summary>
		/// The hop lift, applied once; it raises the vertical velocity only while
		/// the body is off terrain.
		/// </summary>
		public void Hop()
		{
			// Hopped is set even on terrain, so a grounded hop is spent and never retried.
			if (disposed || Hopped || HopSpeed <= 0f || !motor) return;
			Hopped = true;
			if (!GroundContact.OnTerrain(motor))
			{
				GroundContact.ReleaseFromCharacter(motor);
				Vector3 velocity = motor.velocity;
				velocity.y = Mathf.Max(velocity.y, HopSpeed);
				motor.velocity = velocity;
			}
		}
		public float HopSpeed;

		private void SetInvulnerable(bool on)
		{
			// Repeated calls are ignored; the server changes the buff, other peers only report
			// through RemoteInvulnerable.
			if (on == invulnerable || !body) return;
			if (NetworkServer.active)
			{
				if (on) body.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
				else body.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
			}
			else
			{
				RemoteInvulnerable?.Invoke(on);
			}
			invulnerable = on;
		}

		/// <summary>
		/// Removes the character-body layers from the motor's collidable layers
		/// for exactly the movement window, so allies and enemies do not block
		/// this body.
		/// </summary>
		private void PassThroughCharacters(bool on)
		{
			KinematicCharacterMotor kinematicMotor = motor ? motor.Motor : null;
			if (!kinematicMotor) return;
			if (on && !layersHeld)
			{
				previousLayers = kinematicMotor.CollidableLayers.value;
				appliedLayers = previousLayers & ~LayerIndex.CommonMasks.characterBodies.value;
				kinematicMotor.CollidableLayers = (LayerMask)appliedLayers;
				layersHeld = true;
			}
			else if (!on && layersHeld)
			{
				layersHeld = false;
				// Release only the exact mask installed here.
				if (kinematicMotor.CollidableLayers.value == appliedLayers)
					kinematicMotor.CollidableLayers = (LayerMask)previousLayers;
			}
		}

		public bool PassingThrough {
			get {
				return layersHeld;
			}
		}
		private void ReleaseGravity()
		{
			if (!gravityHeld) return;
			gravityHeld = false;
			// Another movement profile may own gravity by now; only undo this
			// dash's suspension.
			if (motor && motor.gravityMultiplier == appliedGravity)
				motor.gravityMultiplier = previousGravity;
		}

		/// <summary>
		/// Nested finally blocks make each restore run even if an earlier one throws.
		/// </summary>
		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			try
			{
				SetInvulnerable(false);
			}
			finally
			{
				try
				{
					PassThroughCharacters(false);
				}
				finally
				{
					ReleaseGravity();
				}
			}
		}
	}
}
