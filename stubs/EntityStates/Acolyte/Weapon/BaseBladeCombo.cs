// Stand-in for the game's EntityStates.Acolyte.Weapon.BaseBladeCombo (the game is not available here).
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace EntityStates.Acolyte.Weapon
{
    /// <summary>
    /// A melee swing. The clock (stopwatch) runs to duration = baseDuration / attack speed and
    /// stops during hit pauses. Between attackStartTime and attackEndTime (fractions of duration)
    /// the authority hits with the model's hit box group named hitBoxGroupName. At duration the
    /// state returns to main.
    /// </summary>
    public class BaseBladeCombo : BaseState
    {
        public float baseDuration = 0.6f;
        public float damageCoefficient = 2f;
        public float procCoefficient = 1f;
        public float hitPauseDuration = 0.05f;
        public string hitBoxGroupName = "Blade";
        public GameObject swingEffectPrefab;
        public string swingEffectMuzzleString;
        public GameObject hitEffectPrefab;
        public string attackSoundString;

        /// <summary>Start of the hit window, as a fraction of duration.</summary>
        public float attackStartTime = 0.2f;

        /// <summary>End of the hit window, as a fraction of duration.</summary>
        public float attackEndTime = 0.6f;

        protected float stopwatch;
        protected float duration;
        protected bool hasFired;
        protected bool inHitPause;

        /// <summary>The hit of the current swing; cleared to let the next swing hit again.</summary>
        protected OverlapAttack attack;

        private float hitPauseTimer;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / Mathf.Max(attackSpeedStat, 0.01f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (inHitPause)
            {
                hitPauseTimer -= GetDeltaTime();
                if (hitPauseTimer <= 0f) inHitPause = false;
            }
            else
            {
                stopwatch += GetDeltaTime();
            }
            if (isAuthority) AuthorityFixedUpdate();
        }

        /// <summary>Runs the hit window and the exit on the authority.</summary>
        protected void AuthorityFixedUpdate()
        {
            if (!inHitPause && stopwatch >= attackStartTime * duration && stopwatch < attackEndTime * duration)
            {
                if (!hasFired)
                {
                    hasFired = true;
                    if (!string.IsNullOrEmpty(attackSoundString) && characterBody) Util.PlaySound(attackSoundString, characterBody.gameObject);
                }
                if (FireAttack())
                {
                    inHitPause = true;
                    hitPauseTimer = hitPauseDuration / Mathf.Max(attackSpeedStat, 0.01f);
                }
            }
            if (stopwatch >= duration) outer.SetNextStateToMain();
        }

        /// <summary>Fires the swing's hit; true when it hit something new.</summary>
        protected bool FireAttack()
        {
            CharacterBody body = characterBody;
            if (!body) return false;
            if (attack == null)
            {
                HitBoxGroup group = FindHitBoxGroup(body);
                if (!group) return false;
                attack = new OverlapAttack
                {
                    attacker = body.gameObject,
                    inflictor = body.gameObject,
                    teamIndex = teamComponent ? teamComponent.teamIndex : TeamIndex.None,
                    damage = damageStat * damageCoefficient,
                    procCoefficient = procCoefficient,
                    hitEffectPrefab = hitEffectPrefab,
                    hitBoxGroup = group,
                    isCrit = body.RollCrit()
                };
            }
            return attack.Fire(new List<HurtBox>());
        }

        private HitBoxGroup FindHitBoxGroup(CharacterBody body)
        {
            if (!body.modelLocator || !body.modelLocator.modelTransform) return null;
            foreach (HitBoxGroup group in body.modelLocator.modelTransform.GetComponents<HitBoxGroup>())
                if (group.groupName == hitBoxGroupName) return group;
            return null;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
