// Stand-in for the game's RoR2.CharacterMotor (the game is not available here).
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Moves a body: on the peer with authority, each fixed step applies gravity, moves by the
    /// velocity and the root motion, and finds the ground under the feet. Grounded bodies lose
    /// their sideways speed to friction.
    /// </summary>
    public class CharacterMotor : BaseCharacterController
    {
        private const float GroundFriction = 10f;
        private const float GroundProbeRadius = 0.1f;

        public Vector3 velocity;
        public Vector3 rootMotion;
        public float mass = 100f;
        public float airControl = 0.25f;
        public float gravityMultiplier = 1f;
        public bool useGravity = true;
        public bool isFlying;

        private Collider groundCollider;

        public bool isGrounded
        {
            get
            {
                KinematicCharacterMotor motor = Motor;
                return motor ? motor.GroundingStatus.GroundCollider : groundCollider;
            }
        }

        public bool hasEffectiveAuthority
        {
            get { return Util.HasEffectiveAuthority(gameObject); }
        }

        private void FixedUpdate()
        {
            if (!hasEffectiveAuthority) return;
            float dt = Time.fixedDeltaTime;
            if (isGrounded)
            {
                float keep = Mathf.Max(0f, 1f - GroundFriction * dt);
                velocity.x *= keep;
                velocity.z *= keep;
            }
            else if (useGravity && !isFlying)
            {
                velocity += Physics.gravity * (gravityMultiplier * dt);
            }
            transform.position += velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            UpdateGround();
        }

        /// <summary>Stands on the highest collider under the feet unless moving up.</summary>
        private void UpdateGround()
        {
            Collider ground = null;
            if (velocity.y <= 0f)
            {
                Vector3 feet = transform.position;
                foreach (Collider candidate in Physics.OverlapSphere(feet, GroundProbeRadius, -1, QueryTriggerInteraction.Ignore))
                {
                    if (!candidate || candidate.transform.IsChildOf(transform)) continue;
                    if (!ground || candidate.bounds.max.y > ground.bounds.max.y) ground = candidate;
                }
            }
            if (ground)
            {
                Vector3 position = transform.position;
                float top = ground.bounds.max.y;
                if (position.y < top) transform.position = new Vector3(position.x, top, position.z);
                if (velocity.y < 0f) velocity.y = 0f;
            }
            groundCollider = ground;
            KinematicCharacterMotor motor = Motor;
            if (motor) motor.GroundingStatus.GroundCollider = ground;
        }
    }
}
