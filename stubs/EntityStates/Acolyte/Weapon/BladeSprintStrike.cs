// Stand-in for the game's EntityStates.Acolyte.Weapon.BladeSprintStrike (the game is not available here).
using UnityEngine;

namespace EntityStates.Acolyte.Weapon
{
    /// <summary>
    /// The sprinting Quickstrike: a repeating swing that drives the body along the aim (its
    /// height clamped to minY..maxY) with a small hop on entry. Each speed is scaled by its curve
    /// over the swing (a missing curve counts as 1).
    /// </summary>
    public class BladeSprintStrike : BaseBladeComboRepeating
    {
        public float forwardSpeed = 20f;
        public float upSpeed = 2f;
        public AnimationCurve forwardSpeedCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        public AnimationCurve upSpeedCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        public float exitVelocityCoefficient = 0.3f;
        public float minY = -0.2f;
        public float maxY = 0.4f;
        public float enterHopVelocity = 4f;
        public float hitHopVelocity = 6f;
        public string movementCollisionString = "SprintStrikeCollision";
        public float movementCollisionRadius = 1f;
        public float collisionSpeedMultiplier = 0.5f;
        public float verticalDampSmoothTime = 0.1f;
        public float verticalDampMaxSpeed = 20f;
        public GameObject hopEffectPrefab;

        private Vector3 direction;

        public override void OnEnter()
        {
            base.OnEnter();
            if (inputBank)
            {
                direction = inputBank.aimDirection;
                direction.y = Mathf.Clamp(direction.y, minY, maxY);
                direction = direction.normalized;
            }
            if (isAuthority) SmallHop(characterMotor, enterHopVelocity);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor || duration <= 0f) return;
            float t = Mathf.Clamp01(stopwatch / duration);
            characterMotor.velocity = direction * (forwardSpeed * Evaluate(forwardSpeedCurve, t))
                + Vector3.up * (upSpeed * Evaluate(upSpeedCurve, t));
        }

        public override void OnExit()
        {
            if (isAuthority && characterMotor) characterMotor.velocity *= exitVelocityCoefficient;
            base.OnExit();
        }

        private static float Evaluate(AnimationCurve curve, float t)
        {
            return curve != null ? curve.Evaluate(t) : 1f;
        }
    }
}
