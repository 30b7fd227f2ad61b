// Stand-in for KinematicCharacterController.KinematicCharacterMotor (the game is not available here).
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// The physics motor under a character: its capsule, the layers it collides with and what it
    /// currently stands on.
    /// </summary>
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CharacterGroundingReport GroundingStatus;
        public LayerMask CollidableLayers = -1;

        private CapsuleCollider capsule;
        private float ungroundedUntil;

        public CapsuleCollider Capsule
        {
            get
            {
                if (!capsule) capsule = GetComponent<CapsuleCollider>();
                return capsule;
            }
        }

        /// <summary>
        /// True while a ForceUnground is in effect; whatever moves the motor should not ground it
        /// until then.
        /// </summary>
        internal bool mustUnground => Time.time < ungroundedUntil;

        /// <summary>Leaves the ground and stays off it for <paramref name="time"/> seconds.</summary>
        public void ForceUnground(float time)
        {
            GroundingStatus = new CharacterGroundingReport();
            ungroundedUntil = Time.time + time;
        }
    }
}
