// Stand-in for the game's RoR2.DestroyOnTimer (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>Destroys its object once it has been awake for duration seconds (effects end this way).</summary>
    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;

        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }
}
