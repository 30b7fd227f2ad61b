/*
 * Carries regainable health to a target as an orb: Begin sets the travel time and spawns the
 * health-orb visual, and OnArrival turns the carried amount into healing.
 */
using RoR2;
using RoR2.Orbs;
using UnityEngine;

namespace AcolyteAnimationTest
{
    // Arrival spends the target's regainable health and heals by the same amount.
    public sealed class FavorLifestealOrb : Orb
    {
        public float regainHealthAmount;
        const float speed = 100f;
        public override void Begin()
        {
            // Travel time at 100 m/s, floored at .01 s so a zero distance still gives a positive
            // duration.
            duration = Mathf.Max(distanceToTarget / speed, .01f);
            // The effect scale is the carried amount as a share of full health, so 50 against 200
            // full health gives .25; it is 0 without a target health component.
            var eff = new EffectData
            {
                origin = origin,
                genericFloat = duration,
                scale = target && target.healthComponent
                    ? regainHealthAmount / target.healthComponent.fullHealth : 0f
            };
            eff.SetHurtBoxReference(target);
            EffectManager.SpawnEffect(
                OrbStorageUtility.Get("Prefabs/Effects/OrbEffects/HealthOrbEffect"),
                eff, true);
        }
        public override void OnArrival()
        {
            if (!target || !target.healthComponent)
            {
                return;
            }
            var h = target.healthComponent;
            // Heals no more than was carried, than the target has banked, or than it is missing.
            // Example: carried 40, banked 25 and missing 60 consumes 25.
            float consume = Mathf.Min(new[]
            {
                regainHealthAmount, h.regainableHealth, h.missingHealth
            });
            if (consume <= 0f)
            {
                return;
            }
            h.SpendRegainableHealthServer(consume);
            var mask = new ProcChainMask();
            mask.AddProc(ProcType.HealPack);
            h.Heal(consume, mask, true);
        }
    }
}
