// Stand-in for the game's RoR2.ModelLocator (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>Points from a body to its visible model.</summary>
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;

        public Animator modelAnimator
        {
            get { return modelTransform ? modelTransform.GetComponent<Animator>() : null; }
        }
    }
}
