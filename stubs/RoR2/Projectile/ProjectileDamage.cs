// Stand-in for the game's RoR2.Projectile.ProjectileDamage (the game is not available here).
using UnityEngine;

namespace RoR2.Projectile
{
    /// <summary>
    /// The damage a projectile carries to whatever it hits: the amount and crit given when it is
    /// fired, and the prefab's damage type.
    /// </summary>
    public class ProjectileDamage : MonoBehaviour
    {
        public DamageTypeCombo damageType { get; set; }

        internal float damage;
        internal bool crit;
    }
}
