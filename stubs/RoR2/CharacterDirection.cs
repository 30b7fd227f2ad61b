// Stand-in for the game's RoR2.CharacterDirection (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>The direction a body faces.</summary>
    public class CharacterDirection : MonoBehaviour
    {
        private Vector3 facing = Vector3.forward;

        public Vector3 forward
        {
            get { return facing; }
            set
            {
                Vector3 flat = new Vector3(value.x, 0f, value.z);
                if (flat.sqrMagnitude > 0f) facing = flat.normalized;
            }
        }

        private void Awake()
        {
            forward = transform.forward;
        }
    }
}
