// Stand-in for KinematicCharacterController.BaseCharacterController (the game is not available here).
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// Base of a character's movement logic; it drives the <see cref="KinematicCharacterMotor"/>
    /// on the same object.
    /// </summary>
    public class BaseCharacterController : MonoBehaviour
    {
        private KinematicCharacterMotor motor;

        public KinematicCharacterMotor Motor
        {
            get
            {
                if (!motor) motor = GetComponent<KinematicCharacterMotor>();
                return motor;
            }
        }
    }
}
