// Stand-in for the game's EntityStates.Acolyte.Weapon.Sacrifice (the game is not available here).
using System.Collections.Generic;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates.Acolyte.Weapon
{
    /// <summary>
    /// The Sacrifice strike. Sprinting stays off while it runs; once, at fireTime (a fraction of
    /// duration), the server sends a SacrificeOrb to the nearest enemy within maxDistance, worth
    /// damageCoefficient times the body's damage. At duration the state returns to main.
    /// </summary>
    public class Sacrifice : BaseState
    {
        public float damageCoefficient = 4f;
        public float baseDuration = 0.5f;
        public float fireTime = 0.3f;
        public float maxDistance = 40f;

        private float duration;
        private bool hasFiredOrb;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / Mathf.Max(attackSpeedStat, 0.01f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterBody) characterBody.isSprinting = false;
            if (!hasFiredOrb && fixedAge >= fireTime * duration)
            {
                hasFiredOrb = true;
                if (NetworkServer.active) FireOrb();
            }
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        protected void FireOrb()
        {
            CharacterBody body = characterBody;
            if (!body) return;
            HurtBox target = FindTarget(body);
            if (!target) return;
            ProcChainMask mask = default(ProcChainMask);
            mask.AddProc(ProcType.Backlash);
            SacrificeOrb orb = new SacrificeOrb
            {
                origin = body.corePosition,
                target = target,
                attacker = body.gameObject,
                damageValue = damageCoefficient * damageStat,
                isCrit = body.RollCrit(),
                procChainMask = mask,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special)
            };
            OrbManager.instance.AddOrb(orb);
        }

        private HurtBox FindTarget(CharacterBody body)
        {
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            SphereSearch search = new SphereSearch
            {
                origin = body.corePosition,
                radius = maxDistance,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.Ignore
            };
            List<HurtBox> found = new List<HurtBox>();
            search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(team))
                .OrderCandidatesByDistance().FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes(found);
            return found.Count > 0 ? found[0] : null;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// Sacrifice's damage orb: flies to its target at a fixed speed and deals its damage in
        /// one hit on arrival.
        /// </summary>
        public class SacrificeOrb : GenericDamageOrb
        {
            public float speed = 60f;

            public override void Begin()
            {
                duration = distanceToTarget / speed;
            }

            public override void OnArrival()
            {
                if (!target || !target.healthComponent) return;
                DamageInfo damageInfo = new DamageInfo();
                damageInfo.damage = damageValue;
                damageInfo.attacker = attacker;
                damageInfo.inflictor = attacker;
                damageInfo.crit = isCrit;
                damageInfo.procChainMask = procChainMask;
                damageInfo.procCoefficient = procCoefficient;
                damageInfo.damageColorIndex = damageColorIndex;
                damageInfo.damageType = damageType;
                damageInfo.position = target.transform.position;
                damageInfo.inflictedHurtbox = target;
                target.healthComponent.TakeDamage(damageInfo);
            }
        }
    }
}
