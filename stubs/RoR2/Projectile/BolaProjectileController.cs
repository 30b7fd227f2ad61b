// Stand-in for the game's RoR2.Projectile.BolaProjectileController (the game is not available here).
using UnityEngine;

namespace RoR2.Projectile
{
    /// <summary>
    /// The Bola projectile: carries the soul prefab it leaves behind and its capture and pull
    /// effects.
    /// </summary>
    public class BolaProjectileController : MonoBehaviour
    {
        public GameObject soulPrefab;

        private GameObject impactEffect;
        private GameObject pullEffect;
    }
}
