/*
 * Classifies what a character motor is standing on. Ground counts as a character when its collider
 * has a CharacterBody in its parents or is itself a HurtBox. ReleaseFromCharacter briefly forces
 * the motor off such ground.
 */
using KinematicCharacterController;
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest
{
    public static class GroundContact
    {
        public static bool OnTerrain(CharacterMotor motor)
        {
            return motor && motor.isGrounded && !OnCharacter(motor);
        }

        public static bool OnCharacter(CharacterMotor motor)
        {
            // Without effective authority this returns false, so OnTerrain then reports true
            // whenever the motor is grounded.
            if (!motor || !motor.isGrounded || !motor.hasEffectiveAuthority || !motor.Motor) return false;
            return IsCharacter(motor.Motor.GroundingStatus.GroundCollider);
        }

        public static bool IsCharacter(Collider ground)
        {
            return ground && (ground.GetComponentInParent<CharacterBody>() || ground.GetComponent<HurtBox>());
        }

        public static bool ReleaseFromCharacter(CharacterMotor motor)
        {
            if (!OnCharacter(motor)) return false;
            // Ungrounds the motor for 0.1 s.
            motor.Motor.ForceUnground(.1f);
            return true;
        }
    }
}
