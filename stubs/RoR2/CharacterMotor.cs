// Stand-in for the game's RoR2.CharacterMotor (the game is not available here).
using System.Collections.Generic;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Moves a body: on the peer with authority, each fixed step applies gravity, moves by the
    /// velocity and the root motion (blocked sideways by the colliders of the motor's collidable
    /// layers, such as other bodies), and finds the ground under the feet. Grounded bodies lose
    /// their sideways speed to friction.
    /// </summary>
    public class CharacterMotor : BaseCharacterController
    {
        private const float GroundFriction = 10f;
        private const float GroundProbeRadius = 0.1f;
        private const float StepHeight = 0.3f;
        private const float SweepStep = 0.25f;

        public Vector3 velocity;
        public Vector3 rootMotion;
        public float mass = 100f;
        public float airControl = 0.25f;
        public float gravityMultiplier = 1f;
        public bool useGravity = true;
        public bool isFlying;

        private Collider groundCollider;
        private readonly Collider[] overlaps = new Collider[64];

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
            Move(velocity * dt + rootMotion);
            rootMotion = Vector3.zero;
            UpdateGround();
        }

        /// <summary>
        /// Moves by the offset. The sideways part stops in front of the first collider of the
        /// collidable layers that the capsule would newly touch above stepping height (another
        /// body's capsule, a wall); the vertical part always applies.
        /// </summary>
        private void Move(Vector3 offset)
        {
            Vector3 start = transform.position;
            Vector3 sideways = new Vector3(offset.x, 0f, offset.z);
            int steps = Mathf.Clamp(Mathf.CeilToInt(sideways.magnitude / SweepStep), 1, 400);
            Vector3 reached = start;
            KinematicCharacterMotor motor = Motor;
            CapsuleCollider capsule = motor ? motor.Capsule : null;
            List<Collider> before = capsule && sideways != Vector3.zero ? Touching(capsule, start, motor.CollidableLayers.value) : null;
            for (int i = 1; i <= steps && before != null; i++)
            {
                Vector3 next = start + sideways * (i / (float)steps);
                if (Blocked(capsule, before, next, motor.CollidableLayers.value))
                {
                    velocity.x = 0f;
                    velocity.z = 0f;
                    break;
                }
                reached = next;
            }
            if (before == null) reached = start + sideways;
            transform.position = reached + Vector3.up * offset.y;
        }

        /// <summary>True when the capsule at the position touches a blocking collider it did not touch before.</summary>
        private bool Blocked(CapsuleCollider capsule, List<Collider> before, Vector3 position, int layers)
        {
            foreach (Collider other in Touching(capsule, position, layers))
                if (other.bounds.max.y > position.y + StepHeight && !before.Contains(other)) return true;
            return false;
        }

        /// <summary>The solid colliders of the layers that the capsule touches with its feet at the position.</summary>
        private List<Collider> Touching(CapsuleCollider capsule, Vector3 feet, int layers)
        {
            float radius = capsule.radius;
            Vector3 centre = feet + capsule.center;
            Vector3 half = Vector3.up * Mathf.Max(0f, capsule.height * 0.5f - radius);
            int count = Physics.OverlapCapsuleNonAlloc(centre - half, centre + half, radius, overlaps, layers, QueryTriggerInteraction.Ignore);
            List<Collider> touching = new List<Collider>();
            for (int i = 0; i < count; i++)
                if (overlaps[i] && !overlaps[i].transform.IsChildOf(transform)) touching.Add(overlaps[i]);
            return touching;
        }

        /// <summary>
        /// Stands on the highest collider of the collidable layers under the feet unless moving
        /// up or forced off the ground.
        /// </summary>
        private void UpdateGround()
        {
            Collider ground = null;
            KinematicCharacterMotor kinematic = Motor;
            if (velocity.y <= 0f && !(kinematic && kinematic.mustUnground))
            {
                Vector3 feet = transform.position;
                int layers = kinematic ? kinematic.CollidableLayers.value : -1;
                foreach (Collider candidate in Physics.OverlapSphere(feet, GroundProbeRadius, layers, QueryTriggerInteraction.Ignore))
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
