// Stand-in for the game's EntityStates.Acolyte.Weapon.BladeJumpStrike (the game is not available here).
using UnityEngine;

namespace EntityStates.Acolyte.Weapon
{
    /// <summary>
    /// The jumping Quickstrike: a repeating swing that carries the body forward along the aim and
    /// upward, steered by the move input. Each speed is scaled by its curve over the swing (a
    /// missing curve counts as 1).
    /// </summary>
    public class BladeJumpStrike : BaseBladeComboRepeating
    {
        public float knockbackHeight = 5f;
        public bool respectKnockupImmune = true;
        public float forwardSpeed = 10f;
        public float upSpeed = 12f;
        public AnimationCurve forwardSpeedCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        public AnimationCurve upSpeedCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        public float exitVelocityCoefficient = 0.5f;
        public AnimationCurve moveInputSpeedCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        public float moveInputSpeed = 4f;

        private Vector3 forward;

        public override void OnEnter()
        {
            base.OnEnter();
            if (inputBank) forward = Vector3.ProjectOnPlane(inputBank.aimDirection, Vector3.up).normalized;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor || duration <= 0f) return;
            float t = Mathf.Clamp01(stopwatch / duration);
            Vector3 velocity = forward * (forwardSpeed * Evaluate(forwardSpeedCurve, t))
                + Vector3.up * (upSpeed * Evaluate(upSpeedCurve, t));
            if (inputBank) velocity += inputBank.moveVector * (moveInputSpeed * Evaluate(moveInputSpeedCurve, t));
            characterMotor.velocity = velocity;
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
