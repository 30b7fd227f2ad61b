// Stand-in helper for the game's LilReaper states (the game is not available here).
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates.LilReaper
{
    /// <summary>
    /// Places a copy of a projectile prefab at the body's core, facing the aim, owned by the body.
    /// </summary>
    internal static class StormProjectile
    {
        internal static GameObject Launch(GameObject prefab, CharacterBody body, InputBankTest aim)
        {
            if (!prefab || !body) return null;
            Vector3 direction = aim ? aim.aimDirection : body.transform.forward;
            GameObject projectile = Object.Instantiate(prefab, body.corePosition, Util.QuaternionSafeLookRotation(direction));
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller) controller.owner = body.gameObject;
            return projectile;
        }
    }
}
