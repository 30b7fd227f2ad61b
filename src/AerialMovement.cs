#pragma warning disable IDE0055
using UnityEngine;

namespace AcolyteAnimationTest
{
    /// <summary>
    /// The aerial feel of the strike in one owned adjustment: air control and a reduced gravity multiplier
    /// while the strike is held, then a single upward hop once the swipe ends.
    ///
    /// Every adjustment belongs to this object alone. Each value is restored only if the value this object
    /// installed still stands, so a value another owner has since written is left to them.
    /// </summary>
    public sealed class AerialMovement : System.IDisposable
    {
        public const float DefaultHopSpeed = 12f;
        public const float MinimumHopSpeed = 3f;
        public const float MaximumHopSpeed = 12f;
        public const float DefaultGravityMultiplier = 0.1f;

        readonly RoR2.CharacterMotor motor;
        readonly float previousAirControl;
        readonly float appliedAirControl;
        readonly float previousGravity;
        readonly float appliedGravity;
        readonly float hopSpeed;
        bool gravityHeld;
        bool disposed;
        bool hopped;

        /// <summary>
        /// The gravity floor keeps a hostile value from installing zero gravity.
        /// </summary>
        public static float BoundGravity(float value)
        {
            // The ceiling of 1 means this can only lower gravity: 2 becomes 1, and 0 or -1 becomes
            // 0.01.
            return float.IsNaN(value) || float.IsInfinity(value) ? DefaultGravityMultiplier : Mathf.Clamp(value, 0.01f, 1f);
        }

        public static float BoundHopSpeed(float value)
        {
            // 20 becomes 12, 1 becomes 3, and NaN becomes 12.
            return float.IsNaN(value) || float.IsInfinity(value) ? MaximumHopSpeed : Mathf.Clamp(value, MinimumHopSpeed, MaximumHopSpeed);
        }

        public AerialMovement(RoR2.CharacterMotor motor, float gravityMultiplier, float hopSpeed, float airControl)
        {
            this.motor = motor;
            // Bounded even when nothing is armed.
            this.hopSpeed = BoundHopSpeed(hopSpeed);
            if (!motor || !motor.hasEffectiveAuthority || GroundContact.OnTerrain(motor))
            {
                // Without a motor, without authority or on the ground, nothing is armed.
                disposed = true;
                return;
            }
            GroundContact.ReleaseFromCharacter(motor);

            previousAirControl = motor.airControl;
            appliedAirControl = airControl;
            motor.airControl = appliedAirControl;

            previousGravity = motor.gravityMultiplier;
            // Scales the current multiplier rather than setting it: 1 becomes 0.1, and 0.5 becomes
            // 0.05.
            appliedGravity = previousGravity * BoundGravity(gravityMultiplier);
            motor.gravityMultiplier = appliedGravity;
            gravityHeld = true;

            // The strike starts with no vertical speed.
            SetVertical(0f);
        }

        /// <summary>
        /// Vector3 is a struct, so the whole velocity is read and written back. Horizontal speed is
        /// kept.
        /// </summary>
        void SetVertical(float y)
        {
            Vector3 v = motor.velocity;
            v.y = y;
            motor.velocity = v;
        }

        /// <summary>
        /// Once the age reaches hopAt, the end of the startup hold, hops once and releases the
        /// gravity hold.
        /// </summary>
        public void Tick(float age, float hopAt)
        {
            if (disposed)
            {
                return;
            }
            if (!motor || !motor.hasEffectiveAuthority || GroundContact.OnTerrain(motor))
            {
                // Authority handed away or terrain regained before release. Do not hop in either case.
                Dispose();
                return;
            }
            if (float.IsNaN(age) || float.IsInfinity(age))
            {
                // An unusable age waits instead of hopping.
                return;
            }
            if (age < hopAt)
            {
                return;
            }
            if (hopped)
            {
                return;
            }

            hopped = true;
            // The strike's own hop releases the terrain the skill started grounded on, so the jump
            // actually leaves the floor instead of being grounded away the same frame.
            GroundContact.ReleaseFromCharacter(motor);
            // A faster upward speed is kept: 15 stays 15, and -4 becomes the hop speed of 12.
            SetVertical(Mathf.Max(motor.velocity.y, hopSpeed));
            // Gravity goes now, with the hop.
            ReleaseGravity();
        }

        void ReleaseGravity()
        {
            if (!gravityHeld)
            {
                return;
            }
            // Cleared before the motor check, so a destroyed motor still counts as released and is
            // never retried.
            gravityHeld = false;
            if (!motor)
            {
                return;
            }
            // The adjustment is restored only if it still stands; a value another owner has since written is
            // theirs to restore.
            if (motor.gravityMultiplier == appliedGravity)
            {
                motor.gravityMultiplier = previousGravity;
            }
        }

        /// <summary>
        /// Restores only this component's own adjustments, each one only while the value this component
        /// installed still stands: a value another owner has since written is theirs to restore, and writing the
        /// old value back over it would undo their start. A destroyed motor is not written at all.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;

            // After the hop gravity is already released and this returns at once. Air control
            // stays held until Dispose.
            ReleaseGravity();
            if (motor && motor.airControl == appliedAirControl)
            {
                motor.airControl = previousAirControl;
            }
        }

    }
}
