using RoR2;
using RoR2.Orbs;
using UnityEngine;

namespace AcolyteAnimationTest
{
    public static partial class BrandRecovery
    {
        /// <summary>
        /// The four skill slots: Primary, Secondary, Utility and Special. Damage with any other
        /// source (items, equipment, hazards, damage over time) is not skill damage.
        /// </summary>
        const DamageSource SkillSources = DamageSource.Primary | DamageSource.Secondary
            | DamageSource.Utility | DamageSource.Special;

        /// <summary>
        /// Server side, from Dealt. The Brand's share is sent on top of the passive's own
        /// lifesteal (N'kuhana's Grace NativeGraceLifesteal, N'kuhana's Favor none), which the
        /// game pays by itself; only the extra share travels in the orb.
        /// </summary>
        static void Steal(DamageReport report)
        {
            var b = report.attackerBody;
            if (!b || !AcolyteRebalance.Plugin.IsAcolyteBody(b) || !b.healthComponent
                || !b.healthComponent.alive || InForm(b) || report.victimBody == b)
            {
                return;
            }
            if (report.damageInfo == null
                || (report.damageInfo.damageType.damageSource & SkillSources) == 0)
            {
                return;
            }
            float fraction = Lifesteal(b);
            if (fraction <= 0f || report.damageDealt <= 0f)
            {
                return;
            }
            // The heal comes out of recoverable health, so it never exceeds the pool held now;
            // the orb checks the pool again when it arrives.
            float amount = Mathf.Min(report.damageDealt * fraction, b.healthComponent.regainableHealth);
            if (amount <= 0f)
            {
                return;
            }
            var target = MainHurtBox(b);
            if (!target)
            {
                return;
            }
            OrbManager.instance.AddOrb(new FavorLifestealOrb
            {
                origin = report.victimBody ? report.victimBody.corePosition
                                           : report.damageInfo.position,
                target = target,
                regainHealthAmount = amount
            });
        }
        static HurtBox MainHurtBox(CharacterBody b)
        {
            // The model's main hurt box stands for the body; without one, any hurt box of the
            // body will do.
            var model = b.modelLocator ? b.modelLocator.modelTransform : null;
            var group = model ? model.GetComponent<HurtBoxGroup>() : null;
            if (group && group.mainHurtBox)
            {
                return group.mainHurtBox;
            }
            var any = model ? model.GetComponentInChildren<HurtBox>() : null;
            return any ? any : b.GetComponentInChildren<HurtBox>();
        }
    }
}
