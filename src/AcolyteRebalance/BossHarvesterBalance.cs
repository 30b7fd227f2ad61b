/*
 * Applies configurable Harvester balance to the Acolyte through Harmony patches. Prefixes
 * overwrite the armor and damage-recovery values before a body swap, and the Reaper activation
 * duration before that state enters. A projectile prefix strips the primary execute flag from
 * Acolyte-owned SlashStorm projectiles. Three transpilers share ReplaceCoefficient, which inserts
 * a helper call right after the static coefficient load in each Fire method. At run time the
 * helper returns the configured value only while the firing body is in Reaper form, so other
 * bodies keep the original coefficient.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Logging;
using EntityStates.LilReaper;
using EntityStates.LilReaper.Weapon;
using HarmonyLib;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;

namespace AcolyteRebalance
{
    /// <summary>
    /// Configurable Harvester combat balance: armor and recovery are set when the body swaps,
    /// the Reaper duration on activation, and the primary and storm coefficients through transpilers.
    /// </summary>
    internal static class HarvesterBalance
    {
        internal const float BaseArmor = 60f; internal const float RecoveryCoefficient = .075f;
        internal const float PrimaryCoefficient = 2.5f; internal const float StormCoefficient = 2f;
        internal const float EmpoweredStormCoefficient = 5f; internal const float FullSoulDuration = 12f;
        /// <summary>
        /// Harvester means an Acolyte body whose swap controller reports Reaper form; a body
        /// without that controller counts as not Harvester.
        /// </summary>
        internal static bool IsHarvester(CharacterBody body) { if (!Plugin.IsAcolyteBody(body)) return false; var controller = body.GetComponent<AcolyteBodySwapController>(); return controller != null && controller.isReaperForm; }
        /// <summary>
        /// Returns null when the state has no outer state machine, and callers pass that result
        /// straight into IsHarvester.
        /// </summary>
        internal static CharacterBody Body(EntityStates.EntityState state) { return state.outer == null ? null : state.outer.GetComponent<CharacterBody>(); }
        /// <summary>
        /// Receives the coefficient the transpiled Fire just loaded, plus the state. Settings are
        /// percentages, so the default 250 yields 2.5 in Reaper form; outside it the original value
        /// comes back unchanged.
        /// </summary>
        internal static float Primary(float original, SlashStorm state) { return IsHarvester(Body(state)) ? Settings.TorrentialCoefficient : original; }
        internal static float Storm(float original, SoulStorm state) { return IsHarvester(Body(state)) ? Settings.StormCoefficient : original; }
        internal static float EmpoweredStorm(float original, ReactivateSoulStorm state) { return IsHarvester(Body(state)) ? Settings.ReactivatedStormCoefficient : original; }
        /// <summary>
        /// Clears only the PrimarySkillShotExecute bit and keeps every other extended flag.
        /// </summary>
        internal static DamageTypeExtended WithoutPrimaryExecute(DamageTypeExtended original)
        {
            return original & ~DamageTypeExtended.PrimarySkillShotExecute;
        }

        /// <summary>
        /// Rewrites a method only when the field is read by exactly one ldsfld. With zero or
        /// several matches, or a null field or helper, ready is false and the cloned instructions
        /// are returned as they were. Otherwise ldarg.0 and a call to the helper are inserted after
        /// that load. The stack goes from (coefficient) to (coefficient, this), and the helper's
        /// float result takes the coefficient's place.
        /// </summary>
        internal static IEnumerable<CodeInstruction> ReplaceCoefficient(IEnumerable<CodeInstruction> instructions, FieldInfo field, MethodInfo helper, out bool ready)
        {
            List<CodeInstruction> code = PatchInstructions.Clone(instructions); List<int> loads = new List<int>();
            for (int i = 0; i < code.Count; i++) if (code[i].opcode == OpCodes.Ldsfld && object.Equals(code[i].operand, field)) loads.Add(i);
            ready = field != null && helper != null && loads.Count == 1;
            if (!ready) { Plugin.Log.LogError("Harvester balance disabled for " + field + ": expected one coefficient load; original instructions retained."); return code; }
            int index = loads[0];
            CodeInstruction replacement = new CodeInstruction(OpCodes.Call, helper);
            // Moving any EndExceptionBlock marker from the load onto the inserted call keeps the
            // load, ldarg.0 and call on the same side of the block end. Walking backwards while
            // inserting at position 0 keeps the markers in their first order.
            for (int i = code[index].blocks.Count - 1; i >= 0; i--) if (code[index].blocks[i].blockType == ExceptionBlockType.EndExceptionBlock) { replacement.blocks.Insert(0, code[index].blocks[i]); code[index].blocks.RemoveAt(i); }
            code.Insert(index + 1, new CodeInstruction(OpCodes.Ldarg_0));
            code.Insert(index + 2, replacement);
            return code;
        }
    }

    [HarmonyPatch(typeof(AcolyteBodySwapController), "SwapBodyInternal")]
    internal static class HarvesterSwapBalancePatch
    {
        /// <summary>
        /// Runs before SwapBodyInternal, so the swap reads the configured armor through the
        /// injected private baseArmor field. It applies to any Acolyte body whichever form is
        /// entered. Recovery is stored as a fraction, so 7.5 gives 0.075.
        /// </summary>
        private static void Prefix(AcolyteBodySwapController __instance, ref float ___baseArmor)
        {
            if (!Plugin.IsAcolyteBody(__instance.GetComponent<CharacterBody>())) return;
            ___baseArmor = Settings.HarvesterArmor;
            AcolyteFormController form = __instance.GetComponent<AcolyteFormController>();
            if (form != null) form.regainPercentOfDealtDamageReaper = Settings.HarvesterRecovery;
        }
    }
    [HarmonyPatch(typeof(EntityStates.Acolyte.Backpack.BaseBackpackState), "OnEnter")]
    internal static class HarvesterDurationPatch
    {
        private static void Prefix(EntityStates.Acolyte.Backpack.BaseBackpackState __instance)
        {
            // The patch sits on the base OnEnter, so exact type equality limits it to
            // ReaperActivate itself. Duration is set before OnEnter runs, in seconds clamped to
            // 1–120.
            if (__instance.GetType() == typeof(EntityStates.Acolyte.Backpack.ReaperActivate) && Plugin.IsAcolyteBody(HarvesterBalance.Body(__instance))) __instance.duration = Settings.LitanyDuration;
        }
    }
    [HarmonyPatch(typeof(SlashStorm), "Fire")]
    internal static class HarvesterPrimaryPatch
    {
        /// <summary>
        /// Set each time Harmony runs the transpiler; true only if the single coefficient load was
        /// found and rewritten.
        /// </summary>
        internal static bool Ready { get; private set; }
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            IEnumerable<CodeInstruction> result = HarvesterBalance.ReplaceCoefficient(instructions, AccessTools.Field(typeof(SlashStorm), "damageCoefficient"), AccessTools.Method(typeof(HarvesterBalance), "Primary"), out bool ready);
            Ready = ready;
            return result;
        }
    }
    [HarmonyPatch(typeof(SoulStorm), "Fire")]
    internal static class HarvesterStormPatch
    {
        internal static bool Ready { get; private set; }
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            IEnumerable<CodeInstruction> result = HarvesterBalance.ReplaceCoefficient(instructions, AccessTools.Field(typeof(SoulStorm), "projectileDamageCoefficient"), AccessTools.Method(typeof(HarvesterBalance), "Storm"), out bool ready);
            Ready = ready;
            return result;
        }
    }
    [HarmonyPatch(typeof(ReactivateSoulStorm), "Fire")]
    internal static class HarvesterEmpoweredStormPatch
    {
        internal static bool Ready { get; private set; }
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            IEnumerable<CodeInstruction> result = HarvesterBalance.ReplaceCoefficient(instructions, AccessTools.Field(typeof(ReactivateSoulStorm), "projectileDamageCoefficient"), AccessTools.Method(typeof(HarvesterBalance), "EmpoweredStorm"), out bool ready);
            Ready = ready;
            return result;
        }
    }

    [HarmonyPatch(typeof(ProjectileController), "DispatchOnInitialized")]
    internal static class HarvesterPrimaryExecutePatch
    {
        /// <summary>
        /// Matches SlashStorm projectiles by comparing catalog indexes, with the prefab's index
        /// looked up on every call. The projectile is left unchanged when the prefab is null, its
        /// index is negative, the projectile has no owner or a non-Acolyte owner, or the damage
        /// source is anything but Primary.
        /// </summary>
        private static void Prefix(ProjectileController __instance)
        {
            GameObject primary = EntityStates.LilReaper.SlashStorm.projectilePrefab;
            if (primary == null || __instance.owner == null) return;
            int primaryIndex = ProjectileCatalog.GetProjectileIndex(primary);
            if (primaryIndex < 0 || __instance.catalogIndex != primaryIndex ||
                !Plugin.IsAcolyteBody(__instance.owner.GetComponent<CharacterBody>())) return;
            ProjectileDamage damage = __instance.GetComponent<ProjectileDamage>();
            if (damage == null || damage.damageType.damageSource != DamageSource.Primary) return;
            // DamageTypeCombo is a struct, so the flag is cleared on a local copy and then stored
            // back into the ProjectileDamage component.
            DamageTypeCombo type = damage.damageType;
            type.damageTypeExtended = HarvesterBalance.WithoutPrimaryExecute(type.damageTypeExtended);
            damage.damageType = type;
        }
    }
}
