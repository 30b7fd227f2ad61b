// Stand-in for the game's RoR2.OverlapAttack (the game is not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// A melee attack: each Fire hits the enemy hurt boxes inside the hit boxes of its group,
    /// each health at most once over the attack's life.
    /// </summary>
    public class OverlapAttack
    {
        /// <summary>A hurt box about to be hit, and the direction it is pushed in.</summary>
        public struct OverlapInfo
        {
            public HurtBox hurtBox;
            internal Vector3 hitPosition;
            public Vector3 pushDirection;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public float damage = 1f;
        public bool isCrit;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public Vector3 forceVector;
        public float pushAwayForce;
        public PhysForceFlags physForceFlags;
        public HitBoxGroup hitBoxGroup;
        public GameObject hitEffectPrefab;
        public Action<List<OverlapInfo>> modifyOutgoingOverlapInfoCallback;

        /// <summary>
        /// Nothing here ever clears this list, so a health is hit at most once per attack object;
        /// the game's OverlapAttack offers ResetIgnoredHealthComponents to let the same targets be
        /// hit again.
        /// </summary>
        private readonly List<HealthComponent> ignoredHealthComponents = new List<HealthComponent>();
        private readonly Collider[] overlapBuffer = new Collider[64];

        /// <summary>
        /// Hits what is newly inside the hit boxes; the hurt boxes hit are added to the list.
        /// Returns whether anything was hit.
        /// </summary>
        public bool Fire(List<HurtBox> hitResults = null)
        {
            List<OverlapInfo> infos = Gather();
            if (infos.Count == 0) return false;
            modifyOutgoingOverlapInfoCallback?.Invoke(infos);
            foreach (OverlapInfo info in infos)
            {
                HurtBox hurtBox = info.hurtBox;
                if (!hurtBox || !hurtBox.healthComponent) continue;
                DamageInfo damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    procCoefficient = procCoefficient,
                    procChainMask = procChainMask,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                    force = forceVector + pushAwayForce * info.pushDirection,
                    position = info.hitPosition,
                    inflictedHurtbox = hurtBox,
                    physForceFlags = physForceFlags,
                };
                // Damage is applied right away here, whatever the network role; in the game, a
                // client's Fire sends its hits to the server, and the server applies them.
                hurtBox.healthComponent.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, hurtBox.healthComponent.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, hurtBox.healthComponent.gameObject);
                if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, info.hitPosition, info.pushDirection, true);
                if (hitResults != null) hitResults.Add(hurtBox);
            }
            return true;
        }

        private List<OverlapInfo> Gather()
        {
            List<OverlapInfo> infos = new List<OverlapInfo>();
            if (!hitBoxGroup) return infos;
            HealthComponent self = attacker ? attacker.GetComponent<HealthComponent>() : null;
            Vector3 from = attacker ? attacker.transform.position : Vector3.zero;
            foreach (HitBox hitBox in hitBoxGroup.hitBoxes)
            {
                if (!hitBox || !hitBox.gameObject.activeInHierarchy) continue;
                Transform box = hitBox.transform;
                int count = Physics.OverlapBoxNonAlloc(box.position, box.lossyScale * 0.5f, overlapBuffer, box.rotation,
                    LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
                for (int i = 0; i < count; i++)
                {
                    HurtBox hurtBox = overlapBuffer[i] ? overlapBuffer[i].GetComponent<HurtBox>() : null;
                    HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                    if (!health || health == self || ignoredHealthComponents.Contains(health) || !IsEnemy(health)) continue;
                    ignoredHealthComponents.Add(health);
                    Vector3 position = overlapBuffer[i].ClosestPoint(box.position);
                    Vector3 push = hurtBox.transform.position - from;
                    infos.Add(new OverlapInfo
                    {
                        hurtBox = hurtBox,
                        hitPosition = position,
                        pushDirection = push.sqrMagnitude > 0f ? push.normalized : Vector3.zero,
                    });
                }
            }
            return infos;
        }

        private bool IsEnemy(HealthComponent health)
        {
            TeamComponent team = health.body ? health.body.teamComponent : null;
            // Only a different team counts as an enemy in this stub; the game asks
            // FriendlyFireManager, which can let same-team hits through when friendly fire is on.
            return !team || teamIndex == TeamIndex.None || team.teamIndex != teamIndex;
        }
    }
}
