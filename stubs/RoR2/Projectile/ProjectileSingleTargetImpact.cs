// Stand-in for the game's RoR2.Projectile.ProjectileSingleTargetImpact (the game is not available here).
using UnityEngine;

namespace RoR2.Projectile
{
    /// <summary>
    /// On touching the hurt box of a live enemy of its owner (within radius), the projectile
    /// deals its ProjectileDamage to it, once, and is destroyed.
    /// </summary>
    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
        public float radius = 1f;

        private bool impacted;

        private void FixedUpdate()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            if (impacted || !controller || !projectileDamage) return;
            TeamComponent ownerTeam = controller.owner ? controller.owner.GetComponent<TeamComponent>() : null;
            TeamIndex team = ownerTeam ? ownerTeam.teamIndex : TeamIndex.None;
            foreach (Collider collider in Physics.OverlapSphere(transform.position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
                TeamComponent victimTeam = victim ? victim.GetComponent<TeamComponent>() : null;
                if (!victim || !victim.alive || victim.gameObject == controller.owner || (victimTeam && victimTeam.teamIndex == team)) continue;
                impacted = true;
                // This stub always uses a proc coefficient of 1, while the game takes the value
                // from the projectile's controller.
                victim.TakeDamage(new DamageInfo
                {
                    attacker = controller.owner,
                    inflictor = gameObject,
                    damage = projectileDamage.damage,
                    crit = projectileDamage.crit,
                    damageType = projectileDamage.damageType,
                    position = transform.position,
                    inflictedHurtbox = hurtBox,
                    procCoefficient = 1f
                });
                Destroy(gameObject);
                return;
            }
        }
    }
}
