// Stand-in for the game's RoR2.Projectile.ProjectileDamage (the game is not available here).
using UnityEngine;

namespace RoR2.Projectile
{
    /// <summary>
    /// The damage a projectile carries to whatever it hits.
    /// </summary>
    public class ProjectileDamage : MonoBehaviour
    {
        public DamageTypeCombo damageType { get; set; }
    }
}
