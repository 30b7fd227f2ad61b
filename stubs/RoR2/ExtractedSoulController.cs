// Stand-in for the game's RoR2.ExtractedSoulController (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>A soul pulled out of a body; it remembers its origin and belongs to its owner.</summary>
    public class ExtractedSoulController : MonoBehaviour
    {
        public CharacterBody originBody;

        public GenericOwnership genericOwnership { get; private set; }

        private void Awake()
        {
            genericOwnership = GetComponent<GenericOwnership>();
            if (!genericOwnership) genericOwnership = gameObject.AddComponent<GenericOwnership>();
        }
    }
}
