// Stand-in for KinematicCharacterController.CharacterGroundingReport (the game is not available here).
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>What a motor stands on; no collider when it is airborne.</summary>
    public struct CharacterGroundingReport
    {
        public Collider GroundCollider;
    }
}
