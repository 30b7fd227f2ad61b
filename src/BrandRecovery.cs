/*
 * Makes the pink and red brands defensive on the server. Damage taken by a branded Acolyte partly
 * comes back as regainable health, and regainable-health decay stops while the brand lasts.
 * Install hooks Dealt into the server damage event, and Dealt runs Taken and then Steal for every
 * report. ServerTick keeps at most one decay-pause counter per branded body in drainHeld.
 * Uninstall unhooks the event and lowers each counter still held on a live body.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    public static partial class BrandRecovery
    {
        public const float NativeGraceLifesteal = .065f;
        /// <summary>
        /// Guards against subscribing Dealt twice, which would grant recovery twice per hit, and
        /// against unsubscribing when never installed.
        /// </summary>
        static bool installed;
        static readonly Dictionary<CharacterBody, bool> drainHeld =
            new Dictionary<CharacterBody, bool>();

        public static void Install()
        {
            if (installed)
            {
                return;
            }
            installed = true;
            GlobalEventManager.onServerDamageDealt += Dealt;
        }
        public static void Uninstall()
        {
            if (!installed)
            {
                return;
            }
            installed = false;
            GlobalEventManager.onServerDamageDealt -= Dealt;
            // Every counter this class raised is lowered again, so the decay resumes.
            foreach (var b in drainHeld.Keys)
            {
                if (b && b.healthComponent)
                {
                    b.healthComponent.regainableHealthDepleteDisabledCounter--;
                }
            }
            drainHeld.Clear();
        }
        /// <summary>
        /// Red takes priority over pink; a body with neither brand gets 0.
        /// </summary>
        public static float Fraction(CharacterBody b)
        {
            return Brand.Red(b) ? AcolyteRebalance.Settings.RedBrandRecovery
                   : Brand.Pink(b) ? AcolyteRebalance.Settings.PinkBrandRecovery : 0f;
        }
        public static float Lifesteal(CharacterBody b)
        {
            return Brand.Red(b) ? AcolyteRebalance.Settings.RedBrandLifesteal
                   : Brand.Pink(b) ? AcolyteRebalance.Settings.PinkBrandLifesteal : 0f;
        }
        /// <summary>
        /// False when the body has no AcolyteFormController.
        /// </summary>
        static bool InForm(CharacterBody b)
        {
            var c = b.GetComponent<AcolyteFormController>();
            return c && c.inTransformation;
        }
        /// <summary>
        /// True when the inventory holds at least one effective ConvertHealingToAttackSpeed; false
        /// without an inventory.
        /// </summary>
        static bool Favor(CharacterBody b)
        {
            return b.inventory
                   && b.inventory.GetItemCountEffective(
                       DLC4Content.Items.ConvertHealingToAttackSpeed) > 0;
        }
        static void Dealt(DamageReport report)
        {
            if (!NetworkServer.active || report == null)
            {
                return;
            }
            try { Taken(report); }
            // Dealing defensive recovery or lifesteal must never prevent the
            // remaining independent branch for the same hit from running.
            catch (Exception) { }
            try { Steal(report); }
            catch (Exception) { }
        }
        /// <summary>
        /// Only a living Acolyte victim outside transformation gains anything. Example: 80 damage
        /// with fraction .25 grants 20 regainable health, while no brand or zero damage grants
        /// none.
        /// </summary>
        static void Taken(DamageReport report)
        {
            var b = report.victimBody;
            if (!b || !AcolyteRebalance.Plugin.IsAcolyteBody(b) || !b.healthComponent
                || !b.healthComponent.alive || InForm(b))
            {
                return;
            }
            float fraction = Fraction(b);
            if (fraction <= 0f || report.damageDealt <= 0f)
            {
                return;
            }
            // GrantRegainableHealthServer is the game's native server-side
            // regainable-health gain API; no stat or item state is added.
            b.healthComponent.GrantRegainableHealthServer(report.damageDealt * fraction);
        }
        /// <summary>
        /// The drainHeld flag means each body raises the counter at most once however long it stays
        /// branded, and lowers it once when the brand ends.
        /// </summary>
        public static void ServerTick()
        {
            if (!NetworkServer.active)
            {
                // Off the server, the record is dropped without touching any counters.
                drainHeld.Clear();
                return;
            }
            foreach (var b in CharacterBody.readOnlyInstancesList)
            {
                if (!b || !b.healthComponent || !AcolyteRebalance.Plugin.IsAcolyteBody(b))
                {
                    continue;
                }
                bool branded = Brand.Pink(b) || Brand.Red(b);
                bool held;
                drainHeld.TryGetValue(b, out held);
                if (branded && !held)
                {
                    // Native hidden mechanism: pauses regainable-health decay
                    // while the body stays branded.
                    b.healthComponent.regainableHealthDepleteDisabledCounter++;
                    drainHeld[b] = true;
                }
                else if (!branded && held)
                {
                    b.healthComponent.regainableHealthDepleteDisabledCounter--;
                    drainHeld.Remove(b);
                }
            }
            // Destroyed bodies are dropped from the record through a separate list, because the
            // keys are being enumerated.
            if (drainHeld.Count > 0)
            {
                List<CharacterBody> dead = null;
                foreach (var b in drainHeld.Keys)
                {
                    if (!b)
                    {
                        (dead = dead ?? new List<CharacterBody>()).Add(b);
                    }
                }
                if (dead != null)
                {
                    foreach (var b in dead)
                    {
                        drainHeld.Remove(b);
                    }
                }
            }
        }
    }
}
