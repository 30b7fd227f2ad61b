// Stand-in for the game's RoR2.Projectile.ProjectileSimple (the game is not available here).
using UnityEngine;

namespace RoR2.Projectile
{
    /// <summary>
    /// Moves the projectile straight ahead at desiredForwardSpeed and destroys it after lifetime
    /// seconds.
    /// </summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 60f;
        public float lifetime = 2f;

        private float age;

        private void FixedUpdate()
        {
            transform.position += transform.forward * (desiredForwardSpeed * Time.fixedDeltaTime);
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Destroy(gameObject);
        }
    }
}
