// Stand-in helper for the game's LilReaper states (the game is not available here).
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates.LilReaper
{
    /// <summary>
    /// Fires a copy of a projectile prefab from the body's core along the aim, owned by the body
    /// and carrying the given damage and a crit roll.
    /// </summary>
    internal static class StormProjectile
    {
        internal static GameObject Launch(GameObject prefab, CharacterBody body, InputBankTest aim, float damage)
        {
            if (!prefab || !body) return null;
            Vector3 direction = aim ? aim.aimDirection : body.transform.forward;
            GameObject projectile = Object.Instantiate(prefab, body.corePosition, Util.QuaternionSafeLookRotation(direction));
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller) controller.owner = body.gameObject;
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            if (projectileDamage)
            {
                projectileDamage.damage = damage;
                projectileDamage.crit = body.RollCrit();
            }
            projectile.SetActive(true);
            return projectile;
        }
    }
}
