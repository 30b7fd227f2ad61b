/*
 * Adjusts Acolyte skills through Harmony patches and holds the configurable values they read. A
 * postfix on Return refunds special stock for each brand charge. The TakeDamage call in orb
 * arrival is redirected into SacrificeLifesteal, which watches the resulting damage report and
 * heals the attacker. A FixedUpdate transpiler removes the forced sprint stop, and a FireOrb
 * prefix sets the Sacrifice coefficient. PatchInstructions supplies the clone, search and
 * call-rewrite steps these transpilers share, while Settings wraps config providers so each read
 * falls back to a default and is clamped to a range.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RoR2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteRebalance
{
    // Harvester exit refund: on Return, each owned brand charge restores one special stock,
    // or one baseStock when the special is overridden, both clamped to their maximums.
    [HarmonyPatch(typeof(EntityStates.Acolyte.Return), "OnEnter")]
    internal static class HarvesterExitRefundPatch
    {
        internal const int RedCharges = 2; internal const int PinkCharges = 1;
        /// <summary>
        /// Returns 2 for the red brand buff, otherwise 1 for pink, otherwise 0. Red is checked
        /// first, so a body carrying both buffs counts as 2. A buff def that is still null is
        /// skipped.
        /// </summary>
        internal static int Charges(CharacterBody body)
        {
            if (body == null) return 0;
            if (BrandMoveSpeedPatch.RedBuff != null && body.HasBuff(BrandMoveSpeedPatch.RedBuff)) return RedCharges;
            if (BrandMoveSpeedPatch.PinkBuff != null && body.HasBuff(BrandMoveSpeedPatch.PinkBuff)) return PinkCharges;
            return 0;
        }
        private static void Postfix(EntityStates.Acolyte.Return __instance)
        {
            try
            {
                CharacterBody body = __instance.outer ? __instance.outer.GetComponent<CharacterBody>() : null;
                // Only the instance with effective authority over the body changes stock;
                // non-Acolyte bodies and bodies without a skill locator exit here.
                if (!Plugin.IsAcolyteBody(body) || !body.hasEffectiveAuthority || !body.skillLocator) return;
                GenericSkill skill = body.skillLocator.special;
                if (!skill) return;
                int charges = Charges(body); int before = skill.stock;
                // Each charge adds one stock. With the base special equipped at stock 1 of max 2,
                // a red brand (2 charges) raises stock to 2, and the second add is skipped by the
                // cap. While the special is overridden, baseStock rises instead, capped by
                // GetBaseMaxStock.
                for (int i = 0; i < charges; i++)
                    if (skill.skillDef == skill.baseSkill) { if (skill.stock < skill.maxStock) skill.AddOneStock(); }
                    else skill.baseStock = Math.Min(skill.baseStock + 1, skill.GetBaseMaxStock());
                if (Settings.Verbose) Plugin.Log.LogInfo("HARVESTER_EXIT_REFUND charges=" + charges + " stock " + before + " -> " + skill.stock + " baseStock=" + skill.baseStock + " skill=" + (skill.skillDef ? skill.skillDef.skillName : "?"));
            }
            catch (Exception e) { Plugin.Log.LogWarning("Harvester exit refund skipped: " + e.Message); }
        }
    }

    /// <summary>
    /// Heals the Acolyte for a share of the damage its Sacrifice orb deals, based on the server
    /// damage report for that exact hit.
    /// </summary>
    internal static class SacrificeLifesteal
    {
        /// <summary>
        /// Optional callback, run once per qualifying Sacrifice hit before damage is applied. It
        /// receives the attacker, the victim body (null if there is no victim) and the DamageInfo.
        /// Its exceptions are logged and do not stop the hit.
        /// </summary>
        internal static System.Action<RoR2.CharacterBody, RoR2.CharacterBody, RoR2.DamageInfo> NoGraceHook;

        /// <summary>
        /// Keyed by DamageInfo reference, it marks hits already inside ApplyOrbDamage so that a
        /// re-entrant call with the same info takes the plain TakeDamage path. The weak table does
        /// not keep the info alive.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<RoR2.DamageInfo,
            DirectDamageReceipt> pending =
            new System.Runtime.CompilerServices.ConditionalWeakTable<RoR2.DamageInfo, DirectDamageReceipt>();

        /// <summary>
        /// Stands in for the orb's victim.TakeDamage(info), with the orb added as an argument by
        /// the transpilers. Lifesteal applies only to server-side hits from an orb of exactly
        /// SacrificeOrb type (subclasses excluded) that are non-DoT, not a delayed second half,
        /// carry the Backlash proc, come from the Special source and are not already pending. Every
        /// other hit goes straight to TakeDamage.
        /// </summary>
        internal static void ApplyOrbDamage(RoR2.HealthComponent victim, RoR2.DamageInfo info,
                                            RoR2.Orbs.GenericDamageOrb orb)
        {
            if (!NetworkServer.active ||
                orb.GetType() != typeof(EntityStates.Acolyte.Weapon.Sacrifice.SacrificeOrb) ||
                info.dotIndex != RoR2.DotController.DotIndex.None || info.delayedDamageSecondHalf ||
                !info.procChainMask.HasProc(RoR2.ProcType.Backlash) || info.damageType.damageSource != DamageSource.Special ||
                pending.TryGetValue(info, out _))
            { victim.TakeDamage(info); return; }
            // An attacker object without a CharacterBody, or with a non-Acolyte body, also takes
            // the plain path.
            var attacker = info.attacker == null ? null : info.attacker.GetComponent<RoR2.CharacterBody>();
            if (!Plugin.IsAcolyteBody(attacker)) { victim.TakeDamage(info); return; }
            try { NoGraceHook?.Invoke(attacker, victim == null ? null : victim.body, info); }
            catch (Exception e) { Plugin.Log.LogWarning("No Grace (Sacrifice) skipped: " + e.Message); }
            // The receipt is built with the lifesteal fraction (the default 10 becomes 0.1) and is
            // fed the matching damage report; TryConsumeHealing then yields the heal, if any.
            DirectDamageReceipt receipt = new DirectDamageReceipt(info, victim, Settings.SacrificeLifesteal);
            // Forwards only the report whose DamageInfo and victim are these exact references, so
            // other damage dealt during the same TakeDamage call is ignored.
            pending.Add(info, receipt); System.Action<RoR2.DamageReport> report = r => {
                if (r != null && ReferenceEquals(r.damageInfo, info) && ReferenceEquals(r.victim, victim))
                    receipt.ObserveReport(r.damageInfo, r.victim, r.damageInfo.rejected, r.damageDealt); };
            // Subscribed only for the span of TakeDamage. The finally block unsubscribes and
            // clears the pending mark even if TakeDamage throws, so neither outlives this hit.
            RoR2.GlobalEventManager.onServerDamageDealt += report;
            try { victim.TakeDamage(info); }
            finally { RoR2.GlobalEventManager.onServerDamageDealt -= report; pending.Remove(info); }
            // Healing waits until damage is done. It is skipped when the hit was rejected, when
            // the attacker is dead or has no health component, or when the receipt yields nothing.
            if (NetworkServer.active && !info.rejected && attacker != null &&
                attacker.healthComponent != null && attacker.healthComponent.alive &&
                receipt.TryConsumeHealing(out float heal))
                attacker.healthComponent.Heal(heal, default(RoR2.ProcChainMask), true);
        }
    }

    [HarmonyPatch(typeof(RoR2.Orbs.GenericDamageOrb), "OnArrival")]
    internal static class SacrificeOrbDamagePatch
    {
        internal static bool Ready { get; private set; }
        /// <summary>
        /// Redirects the single HealthComponent.TakeDamage(DamageInfo) call in
        /// GenericDamageOrb.OnArrival to ApplyOrbDamage, pushing the orb as the extra argument.
        /// Finding zero or several such calls logs an error and leaves the method untouched, with
        /// Ready false.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = PatchInstructions.Clone(instructions);
            MethodInfo take = AccessTools.Method(typeof(RoR2.HealthComponent), "TakeDamage",
                new Type[] { typeof(RoR2.DamageInfo) });
            List<int> calls = PatchInstructions.FindCalls(code, take);
            Ready = false;
            if (calls.Count != 1)
            { Plugin.Log.LogError("Sacrifice lifesteal disabled: expected one direct GenericDamageOrb.TakeDamage call, found " + calls.Count + "."); return code; }
            PatchInstructions.AddArgumentAndReplaceCall(code, calls[0], System.Reflection.Emit.OpCodes.Ldarg_0,
                AccessTools.Method(typeof(SacrificeLifesteal), "ApplyOrbDamage"));
            Ready = true; return code;
        }
    }

    [HarmonyPatch(typeof(EntityStates.Acolyte.Weapon.Sacrifice.SacrificeOrb), "OnArrival")]
    internal static class SacrificeOrbArrivalPatch
    {
        internal static bool Applied { get; private set; }
        /// <summary>
        /// Applies the same rewrite to SacrificeOrb's own OnArrival. Zero calls returns silently
        /// with Applied false, while several calls log an error.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = PatchInstructions.Clone(instructions);
            MethodInfo take = AccessTools.Method(typeof(RoR2.HealthComponent), "TakeDamage",
                new Type[] { typeof(RoR2.DamageInfo) });
            List<int> calls = PatchInstructions.FindCalls(code, take);
            Applied = false;
            if (calls.Count == 0) return code;
            if (calls.Count != 1)
            { Plugin.Log.LogError("Sacrifice lifesteal (1.5.1 orb) disabled: expected one direct SacrificeOrb.TakeDamage call, found " + calls.Count + "."); return code; }
            PatchInstructions.AddArgumentAndReplaceCall(code, calls[0], System.Reflection.Emit.OpCodes.Ldarg_0,
                AccessTools.Method(typeof(SacrificeLifesteal), "ApplyOrbDamage"));
            Applied = true;
            return code;
        }
    }
    [HarmonyPatch(typeof(EntityStates.Acolyte.Weapon.Sacrifice), "FixedUpdate")]
    internal static class SacrificeAgilePatch
    {
        internal static bool Ready { get; private set; }
        /// <summary>
        /// Matches the characterBody getter, ldc.i4.0 and the isSprinting setter in that order, and
        /// swaps the setter for an empty static method. That method consumes the same body and bool
        /// from the stack, so sprint is no longer forced off. Any other shape keeps the vanilla
        /// method.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = PatchInstructions.Clone(instructions);
            MethodInfo setter = AccessTools.PropertySetter(typeof(RoR2.CharacterBody), "isSprinting");
            List<int> calls = PatchInstructions.FindCalls(code, setter);
            Ready = false;
            if (calls.Count != 1 || calls[0] < 2 || code[calls[0] - 1].opcode != System.Reflection.Emit.OpCodes.Ldc_I4_0 ||
                !code[calls[0] - 2].Calls(AccessTools.PropertyGetter(typeof(EntityStates.EntityState), "characterBody")))
            { Plugin.Log.LogError("Sacrifice Agile patch disabled: expected one characterBody.isSprinting = false pattern. Vanilla state is retained."); return code; }
            code[calls[0]].opcode = System.Reflection.Emit.OpCodes.Call;
            code[calls[0]].operand = AccessTools.Method(typeof(SacrificeAgilePatch), "IgnoreForcedSprintOff");
            Ready = true; return code;
        }
        /// <summary>
        /// Takes the body first and the value second, matching the instance setter's stack order so
        /// it can replace it; the body of the method does nothing.
        /// </summary>
        internal static void IgnoreForcedSprintOff(RoR2.CharacterBody body, bool value) { }
    }

    internal static class PatchInstructions
    {
        /// <summary>
        /// Copies each instruction with Harmony's copy constructor, so edits to opcodes, labels or
        /// blocks leave the input sequence untouched.
        /// </summary>
        internal static List<HarmonyLib.CodeInstruction> Clone(IEnumerable<HarmonyLib.CodeInstruction> instructions)
        { List<HarmonyLib.CodeInstruction> result = new List<HarmonyLib.CodeInstruction>(); foreach (var item in instructions) result.Add(new HarmonyLib.CodeInstruction(item)); return result; }
        /// <summary>
        /// Returns the index of every instruction that calls the method. A null method gives an
        /// empty list, which the transpilers treat as no match.
        /// </summary>
        internal static List<int> FindCalls(List<HarmonyLib.CodeInstruction> code, MethodInfo method)
        { List<int> found = new List<int>(); if (method == null) return found; for (int i = 0; i < code.Count; i++) if (code[i].Calls(method)) found.Add(i); return found; }
        /// <summary>
        /// True when the instruction before the call is an ldc.r4 whose boxed operand equals value
        /// exactly; a call at index 0 returns false.
        /// </summary>
        internal static bool FloatBefore(List<HarmonyLib.CodeInstruction> code, int call, float value)
        { return call > 0 && code[call - 1].opcode == System.Reflection.Emit.OpCodes.Ldc_R4 && object.Equals(code[call - 1].operand, value); }
        /// <summary>
        /// Covers only the ldloc forms listed, not ldloca, which loads an address.
        /// </summary>
        internal static bool LoadsLocal(HarmonyLib.CodeInstruction instruction)
        { var op = instruction.opcode; return op == System.Reflection.Emit.OpCodes.Ldloc || op == System.Reflection.Emit.OpCodes.Ldloc_S || op == System.Reflection.Emit.OpCodes.Ldloc_0 || op == System.Reflection.Emit.OpCodes.Ldloc_1 || op == System.Reflection.Emit.OpCodes.Ldloc_2 || op == System.Reflection.Emit.OpCodes.Ldloc_3; }
        /// <summary>
        /// Turns an instance call obj.M(arg) into a static call R(obj, arg, extra) by inserting the
        /// extra load just before the call, e.g. victim, info, ldarg.0, call ApplyOrbDamage. Labels
        /// and begin-block markers move to the inserted load, so jumps that targeted the call also
        /// push the new argument. EndExceptionBlock stays on the call.
        /// </summary>
        internal static void AddArgumentAndReplaceCall(List<HarmonyLib.CodeInstruction> code, int index, System.Reflection.Emit.OpCode argument, MethodInfo replacement)
        {
            HarmonyLib.CodeInstruction call = code[index];
            HarmonyLib.CodeInstruction added = new HarmonyLib.CodeInstruction(argument);
            added.labels.AddRange(call.labels); call.labels.Clear();
            for (int i = call.blocks.Count - 1; i >= 0; i--)
                if (call.blocks[i].blockType != HarmonyLib.ExceptionBlockType.EndExceptionBlock)
                { added.blocks.Insert(0, call.blocks[i]); call.blocks.RemoveAt(i); }
            call.opcode = System.Reflection.Emit.OpCodes.Call; call.operand = replacement;
            code.Insert(index, added);
        }
    }
    [HarmonyPatch(typeof(EntityStates.Acolyte.Weapon.Sacrifice), "FireOrb")]
    internal static class SacrificeDamagePatch
    {
        private static void Prefix(EntityStates.Acolyte.Weapon.Sacrifice __instance)
        {
            // Runs before FireOrb, so FireOrb reads the configured coefficient; the default 500
            // percent gives 5.0.
            if (Plugin.IsAcolyteBody(__instance.outer.commonComponents.characterBody)) __instance.damageCoefficient = Settings.SacrificeCoefficient;
        }
    }

    /// <summary>
    /// Properties call their provider on every access, so a changed config value applies at the
    /// next read.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Until a provider is assigned, each property returns its Default constant.
        /// </summary>
        internal static Func<float> armor, bladeSlice, bladeSling, javelin, sacrificeDamage,
            sacrificeCooldown, sacrificeLifesteal, clawDamage, dashBurst,
            dashSlash, dashFinal, harvesterArmor, torrential, storm, stormReactivated, litany, harvesterRecovery, lungeDamage, vortexDamage;
        internal static Func<int> sacrificeCharges;
        internal static Func<bool> verbose, classic202;
        public const float DefaultLungeDamage = 200f, DefaultVortexDamage = 400f, DefaultLungeFirstDamage = 250f; internal static Func<float> lungeFirstDamage;
        /// <summary>
        /// A null or throwing provider reads as false.
        /// </summary>
        public static bool Verbose { get { try { return verbose != null && verbose(); } catch { return false; } } }
        public static float LungeFirstDamage { get { return V(lungeFirstDamage, DefaultLungeFirstDamage, 0f, 10000f) / 100f; } }
        public static float LungeDamage { get { return V(lungeDamage, DefaultLungeDamage, 0f, 10000f) / 100f; } }
        public static float VortexDamage { get { return V(vortexDamage, DefaultVortexDamage, 0f, 10000f) / 100f; } }
        public static bool Classic202 { get { try { return classic202 != null && classic202(); } catch { return false; } } }
        /// <summary>
        /// A null provider, an exception, NaN or infinity returns the default d without clamping.
        /// Any other value is clamped to [min, max], so a sacrifice lifesteal of 150 becomes 100.
        /// </summary>
        private static float V(Func<float> provider, float d, float min, float max) { if (provider == null) return d; float v; try { v = provider(); } catch { return d; } return float.IsNaN(v) || float.IsInfinity(v) ? d : Math.Max(min, Math.Min(max, v)); }
        public static float AcolyteArmor { get { return V(armor, DefaultArmor, 0f, 1000f); } }
        public static float BladeSliceRecharge { get { return V(bladeSlice, DefaultBladeSlice, .5f, 60f); } }
        public static float BladeSlingCooldown { get { return V(bladeSling, DefaultBladeSling, .5f, 60f); } }
        public static float JavelinCooldown { get { return V(javelin, DefaultJavelin, .5f, 60f); } }
        /// <summary>
        /// Percent settings are divided by 100 to become coefficients, so DefaultSacrificeDamage
        /// 500 gives 5.0.
        /// </summary>
        public static float SacrificeCoefficient { get { return V(sacrificeDamage, DefaultSacrificeDamage, 0f, 10000f) / 100f; } }
        public static float SacrificeCooldown { get { return V(sacrificeCooldown, DefaultSacrificeCooldown, .5f, 60f); } }
        /// <summary>
        /// Clamped to 1–10 charges; a null or throwing provider falls back to 2.
        /// </summary>
        public static int SacrificeCharges { get { if (sacrificeCharges == null) return DefaultSacrificeCharges; try { return Math.Max(1, Math.Min(10, sacrificeCharges())); } catch { return DefaultSacrificeCharges; } } }
        /// <summary>
        /// Returned as a double fraction: 10 percent gives 0.1.
        /// </summary>
        public static double SacrificeLifesteal { get { return V(sacrificeLifesteal, DefaultSacrificeLifesteal, 0f, 100f) / 100d; } }
        public const float DefaultArmor = 20f, DefaultBladeSlice = 5.5f, DefaultBladeSling = 5.5f, DefaultJavelin = 5.5f,
            DefaultSacrificeDamage = 500f, DefaultSacrificeCooldown = 7f, DefaultSacrificeLifesteal = 10f; public const int DefaultSacrificeCharges = 2;
        public static float ClawCoefficient { get { return V(clawDamage, DefaultClawDamage, 0f, 10000f) / 100f; } }
        public static float DashBurstCoefficient { get { return V(dashBurst, DefaultDashBurst, 0f, 10000f) / 100f; } }
        public static float DashSlashCoefficient { get { return V(dashSlash, DefaultDashSlash, 0f, 10000f) / 100f; } }
        public static float DashFinalCoefficient { get { return V(dashFinal, DefaultDashFinal, 0f, 10000f) / 100f; } }
        public static float HarvesterArmor { get { return V(harvesterArmor, DefaultHarvesterArmor, 0f, 1000f); } }
        public static float TorrentialCoefficient { get { return V(torrential, DefaultTorrential, 0f, 10000f) / 100f; } }
        public static float StormCoefficient { get { return V(storm, DefaultStorm, 0f, 10000f) / 100f; } }
        public static float ReactivatedStormCoefficient { get { return V(stormReactivated, DefaultStormReactivated, 0f, 10000f) / 100f; } }
        /// <summary>
        /// Seconds, clamped to 1–120, with a default of 12.
        /// </summary>
        public static float LitanyDuration { get { return V(litany, DefaultLitany, 1f, 120f); } }
        /// <summary>
        /// A percent of dealt damage, so 7.5 yields 0.075.
        /// </summary>
        public static float HarvesterRecovery { get { return V(harvesterRecovery, DefaultHarvesterRecovery, 0f, 100f) / 100f; } }
        public const float DefaultClawDamage = 800f, DefaultDashBurst = 1200f, DefaultDashSlash = 40f, DefaultDashFinal = 440f,
            DefaultHarvesterArmor = 60f, DefaultTorrential = 250f, DefaultStorm = 200f, DefaultStormReactivated = 500f, DefaultLitany = 12f, DefaultHarvesterRecovery = 7.5f;
        internal static Func<float> pinkBrand, redBrand, pinkBrandSpeed, redBrandSpeed;
        public const float DefaultPinkBrand = 24f, DefaultRedBrand = 38f, DefaultPinkBrandSpeed = 10f, DefaultRedBrandSpeed = 20f;
        public static float PinkBrandDuration { get { return V(pinkBrand, DefaultPinkBrand, 1f, 600f); } }
        public static float RedBrandDuration { get { return V(redBrand, DefaultRedBrand, 1f, 600f); } }
        /// <summary>
        /// Move-speed bonuses are percentages clamped to 0–500, so the red default of 20 becomes
        /// 0.2.
        /// </summary>
        public static float PinkBrandMoveSpeed { get { return V(pinkBrandSpeed, DefaultPinkBrandSpeed, 0f, 500f) / 100f; } }
        public static float RedBrandMoveSpeed { get { return V(redBrandSpeed, DefaultRedBrandSpeed, 0f, 500f) / 100f; } }
        internal static Func<float> pinkBrandRecovery, redBrandRecovery;
        public const float DefaultPinkBrandRecovery = 20f, DefaultRedBrandRecovery = 40f;
        /// <summary>
        /// Brand recovery percentages are clamped to 0–100 and returned as fractions, so the pink
        /// default of 20 gives 0.2.
        /// </summary>
        public static float PinkBrandRecovery { get { return V(pinkBrandRecovery, DefaultPinkBrandRecovery, 0f, 100f) / 100f; } }
        public static float RedBrandRecovery { get { return V(redBrandRecovery, DefaultRedBrandRecovery, 0f, 100f) / 100f; } }
        internal static Func<float> pinkBrandLifesteal, redBrandLifesteal;
        public const float DefaultPinkBrandLifesteal = 3.25f, DefaultRedBrandLifesteal = 6.5f;
        /// <summary>
        /// Brand lifesteal follows the same rule, so the pink default of 3.25 gives 0.0325.
        /// </summary>
        public static float PinkBrandLifesteal { get { return V(pinkBrandLifesteal, DefaultPinkBrandLifesteal, 0f, 100f) / 100f; } }
        public static float RedBrandLifesteal { get { return V(redBrandLifesteal, DefaultRedBrandLifesteal, 0f, 100f) / 100f; } }
    }
}
