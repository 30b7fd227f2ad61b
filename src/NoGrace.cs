/*
 * Defines the non-stacking No Grace debuff and the ways it is applied and removed. Apply, Expunge
 * and ExpungeForSacrifice act only while a network server is active. EnsureIcon copies the
 * WakeTarget icon and a darkened colour once that buff exists. PatchColor adds a Harmony prefix to
 * DamageColor.FindColor so a custom colour index draws green numbers, and ColorFor returns that
 * index only after the patch succeeds. ExpungeForSacrifice strips the debuff, turns the hit into a
 * coloured DoT, disables healing, and refunds one utility stock per attacker at most once per
 * window. Everything is off while Plugin.Classic202 is set.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    public static class NoGrace
    {
        /// <summary>Grave-green debuff; its icon is borrowed from the native WakeTarget buff.</summary>
        public static BuffDef Buff;
        public static readonly Color FallbackColor = new Color(.10f, .42f, .12f);
        public static readonly Color ExpungeColor = new Color(.16f, .62f, .20f);
        /// <summary>
        /// A value cast outside the named indices, which only has meaning once the FindColor prefix
        /// intercepts it.
        /// </summary>
        public const DamageColorIndex ExpungeColorIndex = (DamageColorIndex)200;
        private static bool iconSet;
        private static bool colorPatched;

        public static BuffDef Create()
        {
            Buff = ScriptableObject.CreateInstance<BuffDef>();
            Buff.name = "No Grace";
            // Used until EnsureIcon copies and darkens the WakeTarget colour.
            Buff.buffColor = FallbackColor;
            Buff.canStack = false;
            Buff.isDebuff = true;
            Buff.isCooldown = false;
            Buff.isHidden = false;
            return Buff;
        }

        public static void EnsureIcon()
        {
            // A missing source returns without setting iconSet, so later calls retry. A thrown
            // exception sets it, so a failing lookup is tried only once.
            if (iconSet || !Buff) return;
            try
            {
                BuffDef source = DLC4Content.Buffs.WakeTarget;
                if (!source || !source.iconSprite) return;
                Buff.iconSprite = source.iconSprite;
                // Moves the colour toward black by the fraction NoGraceRules.Darken, then forces
                // it fully opaque.
                Buff.buffColor = Color.Lerp(source.buffColor, Color.black, NoGraceRules.Darken);
                Buff.buffColor.a = 1f;
                iconSet = true;
            }
            catch { iconSet = true; }
        }

        public static DamageColorIndex ColorFor(bool expunged)
        {
            // Without the patch the default index is returned, so no hit carries an index that
            // FindColor does not know.
            return expunged && colorPatched ? ExpungeColorIndex : DamageColorIndex.Default;
        }

        /// <summary>Green damage numbers come from a FindColor prefix for the Expunge colour index.</summary>
        public static void PatchColor(Harmony harmony, Action<string> warn)
        {
            try
            {
                System.Reflection.MethodInfo find = AccessTools.DeclaredMethod(
                    typeof(DamageColor), "FindColor", new[] { typeof(DamageColorIndex) });
                // The signature is checked so a renamed or changed method falls back to white
                // numbers instead of receiving the wrong prefix.
                if (find == null || find.ReturnType != typeof(Color))
                {
                    if (warn != null) warn("No Grace damage colour: DamageColor.FindColor not found; numbers stay white");
                    return;
                }
                // BeforeFindColor is private, so the lookup needs NonPublic together with Static.
                harmony.Patch(find, prefix: new HarmonyMethod(typeof(NoGrace).GetMethod(
                    "BeforeFindColor",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)));
                colorPatched = true;
            }
            catch (Exception e) { if (warn != null) warn("No Grace damage colour unavailable: " + e.Message); }
        }

        /// <summary>
        /// Harmony binds the first argument to __0 and the return value to __result. Returning
        /// false skips the original for the custom index only.
        /// </summary>
        private static bool BeforeFindColor(DamageColorIndex __0, ref Color __result)
        {
            if (__0 != ExpungeColorIndex) return true;
            __result = ExpungeColor;
            return false;
        }

        public static bool Enabled { get { return !Plugin.Classic202; } }

        public static bool Has(CharacterBody b)
        {
            return Enabled && Buff && b && b.HasBuff(Buff);
        }

        /// <summary>Starts or refreshes the debuff window and nothing else.</summary>
        public static void Apply(CharacterBody victim)
        {
            if (!Enabled || !Buff || !victim || !NetworkServer.active
                || !victim.healthComponent || !victim.healthComponent.alive) return;
            victim.AddTimedBuff(Buff, NoGraceRules.Seconds);
        }

        public static bool Expunge(CharacterBody victim)
        {
            if (!NetworkServer.active || !Has(victim)) return false;
            // Clearing the timers alone can leave stacks behind, so the loop removes stacks until
            // HasBuff is false.
            victim.ClearTimedBuffs(Buff);
            while (victim.HasBuff(Buff)) victim.RemoveBuff(Buff);
            return true;
        }

        private static readonly Dictionary<CharacterBody, float> lastSacrificeRefund =
            new Dictionary<CharacterBody, float>();

        /// <summary>Sacrifice's Expunge: clears the debuff, blocks healing and refunds a utility stock.</summary>
        public static bool ExpungeForSacrifice(CharacterBody attacker, CharacterBody victim,
            DamageInfo info)
        {
            if (info == null || !Expunge(victim)) return false;
            // The DoT flag is ORed in, so existing damage-type bits are kept.
            info.damageType |= DamageType.DoT;
            info.damageColorIndex = ColorFor(true);

            if (victim.healthComponent && victim.healthComponent.alive)
                victim.AddTimedBuff(RoR2Content.Buffs.HealingDisabled, NoGraceRules.ExpungeHealingDisabledSeconds);
            if (attacker)
            {
                float now = Time.time;
                float last;
                // Example with a window of W seconds: a refund at t=10 blocks refunds for this
                // attacker until just after t=10+W.
                if (!lastSacrificeRefund.TryGetValue(attacker, out last) || now - last > NoGraceRules.SacrificeStockWindow)
                {
                    lastSacrificeRefund[attacker] = now;
                    // The timestamp is stored even when GiveStock adds nothing because the utility
                    // slot is missing or already full.
                    GiveStock(attacker.skillLocator ? attacker.skillLocator.utility : null);
                }
            }
            return true;
        }

        public static bool GiveStock(GenericSkill s)
        {
            // A missing skill or a full stock returns false without adding a stock.
            if (!s || s.stock >= s.maxStock) return false;
            s.AddOneStock();
            return true;
        }
    }
}
