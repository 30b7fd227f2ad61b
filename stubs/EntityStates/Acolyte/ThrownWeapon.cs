// Stand-in helper for the game's thrown Acolyte weapons (the game is not available here).
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates.Acolyte
{
    /// <summary>
    /// A thrown blade or javelin: a projectile owned by the body that flies along the aim until it
    /// has covered its range, then stays where it landed until it is caught or its lifetime ends.
    /// </summary>
    internal sealed class ThrownWeapon : MonoBehaviour
    {
        private Vector3 direction;
        private float speed;
        private float range;
        private float travelled;
        private float lifetime;

        internal static GameObject Throw(string name, CharacterBody body, Vector3 aim, float speed, float range, float lifetime)
        {
            if (!body) return null;
            GameObject projectile = new GameObject(name);
            projectile.transform.position = body.corePosition;
            projectile.transform.rotation = Util.QuaternionSafeLookRotation(aim);
            projectile.AddComponent<ProjectileController>().owner = body.gameObject;
            ThrownWeapon weapon = projectile.AddComponent<ThrownWeapon>();
            weapon.direction = aim.normalized;
            weapon.speed = speed;
            weapon.range = range;
            weapon.lifetime = lifetime;
            return projectile;
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (travelled < range)
            {
                float step = Mathf.Min(speed * dt, range - travelled);
                transform.position += direction * step;
                travelled += step;
            }
            lifetime -= dt;
            if (lifetime <= 0f) Destroy(gameObject);
        }
    }
}
