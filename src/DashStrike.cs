/*
 * Applies single-target damage on the server. Enemy accepts only a living hurtbox whose body is on
 * a hostile team that is neither Neutral nor None. Hit scales the attacker's damage, then calls
 * TakeDamage while briefly subscribed to onServerDamageDealt, which feeds a receipt. Only an
 * accepted, unrejected hit triggers the on-hit and on-hit-all events and returns true.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    public static class DashStrike
    {
        /// <summary>
        /// Returns false for self-hits, bodies without a team, the same team, Neutral or None, or
        /// any team outside the attacker's enemy mask.
        /// </summary>
        public static bool Enemy(CharacterBody attacker, HurtBox hurt)
        {
            if (!attacker || !attacker.teamComponent || !hurt || !hurt.healthComponent || !hurt.healthComponent.alive) return false;
            var owner = hurt.healthComponent.body;
            if (!owner || owner == attacker || !owner.teamComponent) return false;
            var team = attacker.teamComponent.teamIndex;
            var other = owner.teamComponent.teamIndex;
            return other != team && other != TeamIndex.Neutral && other != TeamIndex.None && TeamMask.GetEnemyTeams(team).HasTeam(other);
        }

        public static bool Hit(CharacterBody attacker, HurtBox hurt, float coefficient, float proc, out Vector3 contact)
        {
            return Hit(attacker, hurt, coefficient, proc, DamageType.Generic, out contact);
        }

        public static bool Hit(CharacterBody attacker, HurtBox hurt, float coefficient, float proc, DamageType extra, out Vector3 contact)
        {
            // contact is set before any early return, so callers always receive a position.
            contact = hurt ? hurt.transform.position : Vector3.zero;
            if (!NetworkServer.active || !attacker || !attacker.healthComponent || !attacker.healthComponent.alive || !Enemy(attacker, hurt)) return false;
            // For example, damage 12 and coefficient 1.5 give 18. A zero, negative or non-finite
            // result hits nothing.
            var damage = attacker.damage * coefficient;
            if (damage <= 0f || float.IsNaN(damage) || float.IsInfinity(damage)) return false;
            var victim = hurt.healthComponent;
            contact = ClawCombat.FeedbackContact(hurt, attacker.corePosition);
            var info = new DamageInfo
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                damage = damage,
                crit = Util.CheckRoll(attacker.crit, attacker.master),
                force = Vector3.zero,
                position = hurt.transform.position,
                inflictedHurtbox = hurt,
                procCoefficient = proc,
                damageColorIndex = (extra & DamageType.BypassBlock) != 0 ? NoGrace.ColorFor(true) : RoR2.DamageColorIndex.Default,
                damageType = new DamageTypeCombo(extra, DamageTypeExtended.Generic, DamageSource.Special)
            };
            var receipt = new AcolyteRebalance.DirectDamageReceipt(info, victim, 0d);
            // The handler reads info.rejected at report time, and ignores null reports.
            Action<DamageReport> observe = report => { if (report != null) receipt.ObserveReport(report.damageInfo, report.victim, info.rejected, report.damageDealt); };
            // The handler is subscribed only around this TakeDamage call. The finally removes it
            // even when TakeDamage throws, so it never sees later damage events.
            GlobalEventManager.onServerDamageDealt += observe;
            try { victim.TakeDamage(info); }
            finally { GlobalEventManager.onServerDamageDealt -= observe; }
            if (!receipt.Accepted || info.rejected) return false;
            // The victim may be destroyed by the hit, so on-hit events fire only while the object
            // still exists.
            if (victim)
            {
                GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
            }
            return true;
        }
    }
}
