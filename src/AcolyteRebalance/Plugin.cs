/*
 * Rebalances the Acolyte survivor through Harmony patches and direct edits to skill definitions.
 * Plugin rewrites matching SkillDefs (cooldowns, Sacrifice charges, sprint flags, keyword cards)
 * at load, at each Acolyte body start and at each skill assignment, and sets the Acolyte's base
 * armour. Transpilers on RecalculateStats and HealthComponent.Heal splice static calls into the
 * game's IL at one verified site each. Each transpiler sets its own Ready flag only when its
 * pattern matched, and Initialize folds eight of those flags into Validated. GraceAttackSpeed
 * keeps per-body dictionaries of fractional carry and untimed stacks, pruned of destroyed bodies.
 * DirectDamageReceipt pairs one damage report with one victim and yields healing from it at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Logging;
using EntityStates.Acolyte;
using EntityStates.Acolyte.Backpack;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Items;
using RoR2.Skills;

namespace AcolyteRebalance
{
    /// <summary>
    /// Holds the shared logger and instance, subscribes to body-start and load events, and applies
    /// the skill-definition changes.
    /// </summary>
    internal sealed class Plugin : IDisposable
    {
        internal static Plugin Instance { get; private set; }
        internal static ManualLogSource Log { get; private set; }
        internal const float SacrificeCooldown = 7f;
        /// <summary>
        /// True only after a patch run in which every listed transpiler found its pattern; stays
        /// false if patching throws.
        /// </summary>
        internal bool Validated { get; private set; }

        /// <summary>
        /// Instance and Log are assigned before PatchAll because the transpilers write to
        /// Plugin.Log while PatchAll runs. The event hooks are added before patching, so they stay
        /// active even when patching fails.
        /// </summary>
        internal void Initialize(ManualLogSource logger, Harmony harmony)
        {
            Instance = this;
            Log = logger;
            CharacterBody.onBodyStartGlobal += OnBodyStart;
            RoR2Application.onLoad += PatchLoadedSkills;

            try
            {
                harmony.PatchAll(typeof(Plugin).Assembly);
                // Must follow PatchAll: the Ready flags are set by the transpilers during that
                // call, so reading them earlier would see false.
                Validated = SacrificeAgilePatch.Ready && SacrificeOrbDamagePatch.Ready
                    && AcolytePassiveArmorPatch.Ready && HarvesterPrimaryPatch.Ready
                    && HarvesterStormPatch.Ready && HarvesterEmpoweredStormPatch.Ready
                    && BrandMoveSpeedPatch.Ready && GraceHealPatch.Ready;
                if (Validated) Log.LogInfo("Acolyte Rebalance patches applied.");
                else Log.LogError("Acolyte Rebalance: one or more verified patch patterns were not found. Check the preceding errors; do not treat this installation as validated.");
            }
            catch (Exception exception)
            {
                Log.LogError("Could not install Acolyte Rebalance patches: " + exception);
            }
        }

        /// <summary>
        /// Only removes the two event handlers; the Harmony patches stay in place.
        /// </summary>
        public void Dispose()
        {
            CharacterBody.onBodyStartGlobal -= OnBodyStart;
            RoR2Application.onLoad -= PatchLoadedSkills;
        }

        internal static bool IsOriginalAcolyte(CharacterBody body)
        {
            // Narrows IsAcolyteBody with the display-name token, so a body that shares the object
            // name but uses a different token is not treated as the original Acolyte.
            return IsAcolyteBody(body) && body.baseNameToken == "ACOLYTE_BODY_NAME";
        }

        internal static bool IsAcolyteBody(CharacterBody body)
        {
            // Accepts both the prefab name and the name Unity gives an instantiated copy.
            return body != null && (body.name == "AcolyteBody" || body.name == "AcolyteBody(Clone)");
        }

        /// <summary>
        /// The skill pass runs again here so that SkillDefs loaded after onLoad still get patched.
        /// Repeating it is harmless because the keyword helpers skip duplicates and cooldowns are
        /// only written when they differ.
        /// </summary>
        private void OnBodyStart(CharacterBody body)
        {
            if (!IsOriginalAcolyte(body)) return;
            body.baseArmor = Settings.AcolyteArmor;
            // Recalculates at once so the new base armour shows up in the body's stats without
            // waiting for another stat refresh.
            body.RecalculateStats();
            PatchLoadedSkills();
        }

        private void PatchLoadedSkills()
        {
            // FindObjectsOfTypeAll also returns loaded assets that are not in a scene, which
            // covers SkillDefs that no body is using yet.
            foreach (SkillDef definition in Resources.FindObjectsOfTypeAll<SkillDef>()) PatchSkill(definition);
        }

        /// <summary>
        /// A null keyword array counts as empty, and an absent token leaves the array untouched, so
        /// a null array stays null. When the token is present, every copy of it is removed.
        /// </summary>
        internal static void RemoveKeyword(SkillDef def, string token)
        {
            string[] old = def.keywordTokens ?? Array.Empty<string>();
            if (Array.IndexOf(old, token) < 0) return;
            def.keywordTokens = Array.FindAll(old, keyword => keyword != token);
        }

        /// <summary>
        /// Appends at the end and does nothing if the token is already there. For example, ["A"]
        /// plus "B" gives ["A","B"], and adding "B" again leaves it unchanged.
        /// </summary>
        internal static void AddKeyword(SkillDef def, string token)
        {
            string[] old = def.keywordTokens ?? Array.Empty<string>();
            if (Array.IndexOf(old, token) >= 0) return;
            string[] grown = new string[old.Length + 1];
            Array.Copy(old, grown, old.Length);
            grown[old.Length] = token;
            def.keywordTokens = grown;
        }

        /// <summary>
        /// Records the description token for SkillTextPatch, then adds or removes the lunge and
        /// vortex cards depending on Classic202. Because both directions are handled, rerunning
        /// after the setting changes brings the cards into line.
        /// </summary>
        internal static void UtilityCards(SkillDef def)
        {
            if (!string.IsNullOrEmpty(def.skillDescriptionToken)) SkillTextPatch.UtilityDescriptionTokens.Add(def.skillDescriptionToken);
            if (Settings.Classic202)
            {
                RemoveKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_LUNGE");
                RemoveKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_VORTEX");
            }
            else
            {
                AddKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_LUNGE");
                AddKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_VORTEX");
            }
        }

        /// <summary>
        /// Keeps the NKUHANA and NOGRACE cards mutually exclusive: Classic202 shows NKUHANA,
        /// otherwise NOGRACE.
        /// </summary>
        internal static void PassiveCards(SkillDef def)
        {
            if (Settings.Classic202)
            {
                RemoveKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_NOGRACE");
                AddKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_NKUHANA");
            }
            else
            {
                RemoveKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_NKUHANA");
                AddKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_NOGRACE");
            }
        }

        /// <summary>
        /// Matches on the name token and then checks the activation state type, so a definition
        /// that reuses a token with a different state is left alone. The passive cases only change
        /// cards and return before the cooldown step.
        /// </summary>
        internal static void PatchSkill(SkillDef def)
        {
            if (def == null) return;

            Type state = def.activationState.stateType;
            float cooldown;
            switch (def.skillNameToken)
            {
                case "ACOLYTE_PRIMARY_NAME":
                    if (state != typeof(EntityStates.Acolyte.Weapon.BladeCombo)) return;
                    cooldown = Settings.BladeSliceRecharge;
                    break;
                case "ACOLYTE_UTILITY_NAME":
                    if (state != typeof(BladeSling)) return;
                    cooldown = Settings.BladeSlingCooldown;
                    UtilityCards(def);
                    break;
                case "ACOLYTE_UTILITY_ALT_NAME":
                    if (state != typeof(ThrowJavelin)) return;
                    cooldown = Settings.JavelinCooldown;
                    UtilityCards(def);
                    break;
                case "ACOLYTE_PASSIVE_NAME":
                    PassiveCards(def);
                    AddKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_REAP_FAVOR");
                    return;
                case "ACOLYTE_ALTPASSIVE_NAME":
                    PassiveCards(def);
                    AddKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_REAP_GRACE");
                    return;
                case "ACOLYTE_SPECIAL_NAME":
                    if (state != typeof(EntityStates.Acolyte.Weapon.AimSacrifice)) return;
                    // Lets Sacrifice be used while sprinting without ending the sprint, and stops
                    // sprinting from cancelling it.
                    def.cancelSprintingOnActivation = false;
                    def.canceledFromSprinting = false;
                    // The stock is written only when it differs, so the log line appears only when
                    // a value actually changes.
                    if (def.baseMaxStock != Settings.SacrificeCharges)
                    {
                        def.baseMaxStock = Settings.SacrificeCharges;
                        if (Settings.Verbose) Log.LogInfo("Set " + def.skillName + " max stock to " + def.baseMaxStock + ".");
                    }
                    // Attack speed no longer speeds up Sacrifice's restock, and the rapid and
                    // agile cards are swapped for this mod's claw and dash cards.
                    def.attackSpeedBuffsRestockSpeed = false;
                    RemoveKeyword(def, "KEYWORD_RAPID");
                    RemoveKeyword(def, "KEYWORD_AGILE");
                    AddKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_CLAW");
                    AddKeyword(def, "ACOLYTE_REBALANCE_KEYWORD_DASH");
                    cooldown = Settings.SacrificeCooldown;
                    break;
                default:
                    return;
            }

            // The 0.001 tolerance treats values such as 7.0004 and 7 as equal, which avoids
            // rewriting and logging on float noise.
            if (Math.Abs(def.baseRechargeInterval - cooldown) > 0.001f)
            {
                def.baseRechargeInterval = cooldown;
                if (Settings.Verbose) Log.LogInfo("Set " + def.skillName + " base cooldown to " + cooldown + " seconds.");
            }
        }
    }

    /// <summary>
    /// The prefix rewrites the incoming definition before GenericSkill applies it, so the assigned
    /// skill already carries the new values. The postfix only logs diagnostics.
    /// </summary>
    [HarmonyPatch(typeof(GenericSkill), "AssignSkill")]
    internal static class AcolyteSkillAssignmentPatch
    {
        private static void Prefix(SkillDef newSkillDef) { Plugin.PatchSkill(newSkillDef); }
        private static void Postfix(GenericSkill __instance, SkillDef newSkillDef)
        {
            if (newSkillDef == null || newSkillDef.skillNameToken != "ACOLYTE_PRIMARY_NAME" || newSkillDef.activationState.stateType != typeof(EntityStates.Acolyte.Weapon.BladeCombo)) return;
            if (Settings.Verbose) Plugin.Log.LogInfo("Blade Combo runtime assignment: " + newSkillDef.skillName + "; base=" + newSkillDef.baseRechargeInterval + "s; effective interval=" + __instance.GetFinalRechargeInterval() + "s; recharge rate=" + __instance.rechargeRate + ". Attack speed and cooldown modifiers remain active.");
        }
    }

    [HarmonyPatch(typeof(AcolyteBodySwapController), "CacheFields")]
    internal static class AcolyteArmorCachePatch
    {
        /// <summary>
        /// Runs before CacheFields, so anything that method reads from the body already sees the
        /// configured armour.
        /// </summary>
        private static void Prefix(AcolyteBodySwapController __instance)
        {
            CharacterBody body = __instance.GetComponent<CharacterBody>();
            if (Plugin.IsOriginalAcolyte(body)) body.baseArmor = Settings.AcolyteArmor;
        }
    }

    [HarmonyPatch(typeof(CharacterBody), nameof(CharacterBody.RecalculateStats))]
    internal static class AcolytePassiveArmorPatch
    {
        internal static bool Ready { get; private set; }

        /// <summary>
        /// First finds the single local that stores the item count of ConvertHealingToAttackSpeed.
        /// It then looks for armor += (count &gt; 0 ? 20 : 0), checking that both branch labels
        /// land where expected. The anchor is the ldc.r4 20, which only the count &gt; 0 path
        /// reaches.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> list = PatchInstructions.Clone(instructions);
            FieldInfo item = AccessTools.Field(typeof(DLC4Content.Items), "ConvertHealingToAttackSpeed");
            MethodInfo count = AccessTools.Method(typeof(Inventory), nameof(Inventory.GetItemCountEffective), new[] { typeof(ItemDef) });
            MethodInfo armorGet = AccessTools.PropertyGetter(typeof(CharacterBody), nameof(CharacterBody.armor));
            MethodInfo armorSet = AccessTools.PropertySetter(typeof(CharacterBody), nameof(CharacterBody.armor));
            List<int> matches = new List<int>();
            for (int i = 0; i + 2 < list.Count; i++)
            {
                if (list[i].opcode == OpCodes.Ldsfld && object.Equals(list[i].operand, item) && list[i + 1].Calls(count) && LocalIndex(list[i + 2], false) >= 0) matches.Add(LocalIndex(list[i + 2], false));
            }
            List<int> anchors = new List<int>();
            // The second search runs only when exactly one count local was found; otherwise
            // anchors stays empty and the patch is skipped.
            if (matches.Count == 1) for (int i = 0; i + 8 < list.Count; i++)
            {
                if (list[i].Calls(armorGet) && LocalIndex(list[i + 1], true) == matches[0] &&
                    list[i + 2].opcode == OpCodes.Ldc_I4_0 && (list[i + 3].opcode == OpCodes.Bgt || list[i + 3].opcode == OpCodes.Bgt_S) &&
                    IsFloat(list[i + 4], 0f) && (list[i + 5].opcode == OpCodes.Br || list[i + 5].opcode == OpCodes.Br_S) &&
                    IsFloat(list[i + 6], 20f) && list[i + 7].opcode == OpCodes.Add && list[i + 8].Calls(armorSet) &&
                    list[i + 3].operand is Label skip && list[i + 6].labels.Contains(skip) &&
                    list[i + 5].operand is Label end && list[i + 7].labels.Contains(end)) anchors.Add(i + 6);
            }
            // Reset before deciding, so a repeated patch run cannot leave a stale true flag.
            Ready = false;
            if (anchors.Count != 1)
            {
                Plugin.Log.LogError("Armour correction disabled: expected one verified Favor armour contribution. Original stat calculation retained.");
                return list;
            }
            int bonus = anchors[0];
            CodeInstruction adjust = new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(AcolytePassiveArmorPatch), nameof(AdjustBonus)));
            // Exception-block end markers are moved from the constant to the inserted call,
            // walking backwards and inserting at the front so their order is kept. A block that
            // used to close after the constant now closes after the new code.
            for (int i = list[bonus].blocks.Count - 1; i >= 0; i--) if (list[bonus].blocks[i].blockType == ExceptionBlockType.EndExceptionBlock)
                {
                    adjust.blocks.Insert(0, list[bonus].blocks[i]);
                    list[bonus].blocks.RemoveAt(i);
                }
            // Pushes the body after the 20, so the stack matches AdjustBonus(float,
            // CharacterBody), and its result feeds the existing add. The zero branch jumps
            // straight to the add and is not adjusted.
            list.Insert(bonus + 1, new CodeInstruction(OpCodes.Ldarg_0));
            list.Insert(bonus + 2, adjust);
            Ready = true;
            return list;
        }

        /// <summary>
        /// Non-Acolyte bodies keep the original 20. For an Acolyte, the swap controller's
        /// isReaperForm decides the form, and IsOriginalAcolyte is used only when there is no
        /// controller. For example, original form gives 0 and reaper form keeps 20.
        /// </summary>
        internal static float AdjustBonus(float original, CharacterBody body)
        {
            if (!Plugin.IsAcolyteBody(body)) return original;
            AcolyteBodySwapController swap = body.GetComponent<AcolyteBodySwapController>();
            bool originalForm = swap != null ? !swap.isReaperForm : Plugin.IsOriginalAcolyte(body);
            return GameplayRules.PassiveArmorContribution(original, originalForm);
        }

        private static bool IsFloat(CodeInstruction instruction, float value)
        {
            // Compares the boxed operand exactly, so a constant that differs in the last bit does
            // not match.
            return instruction.opcode == OpCodes.Ldc_R4 && object.Equals(instruction.operand, value);
        }

        /// <summary>
        /// Returns the local slot used by an ldloc (load true) or stloc (load false) instruction,
        /// or -1 for any other opcode. Short forms encode the slot in the opcode; the long forms
        /// carry it as a LocalBuilder, a LocalVariableInfo or a raw integer operand.
        /// </summary>
        internal static int LocalIndex(CodeInstruction instruction, bool load)
        {
            OpCode code = instruction.opcode;
            if (load)
            {
                if (code == OpCodes.Ldloc_0) return 0;
                if (code == OpCodes.Ldloc_1) return 1;
                if (code == OpCodes.Ldloc_2) return 2;
                if (code == OpCodes.Ldloc_3) return 3;
                if (code != OpCodes.Ldloc && code != OpCodes.Ldloc_S) return -1;
            }
            else
            {
                if (code == OpCodes.Stloc_0) return 0;
                if (code == OpCodes.Stloc_1) return 1;
                if (code == OpCodes.Stloc_2) return 2;
                if (code == OpCodes.Stloc_3) return 3;
                if (code != OpCodes.Stloc && code != OpCodes.Stloc_S) return -1;
            }
            if (instruction.operand is System.Reflection.Emit.LocalBuilder builder) return builder.LocalIndex;
            if (instruction.operand is System.Reflection.LocalVariableInfo info) return info.LocalIndex;
            if (instruction.operand is byte || instruction.operand is ushort || instruction.operand is int) return Convert.ToInt32(instruction.operand);
            return -1;
        }
    }

    [HarmonyPatch(typeof(CharacterBody), nameof(CharacterBody.RecalculateStats))]
    internal static class BrandMoveSpeedPatch
    {
        /// <summary>
        /// The constant the transpiler searches for. It must appear exactly once in
        /// RecalculateStats, or the patch is skipped.
        /// </summary>
        internal const float Anchor = 0.84000003f;
        /// <summary>
        /// Assigned outside this class. While either one is null, Bonus treats that buff as absent.
        /// </summary>
        internal static BuffDef PinkBuff;
        internal static BuffDef RedBuff;
        internal static bool Ready { get; private set; }

        /// <summary>
        /// After the unique anchor, it takes the first add within eight instructions and requires
        /// that the next instruction stores to a local. It then inserts ldarg.0, a call to Bonus
        /// and another add before that store, so the stored value becomes the original sum plus
        /// Bonus(this).
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> list = PatchInstructions.Clone(instructions);
            List<int> anchors = new List<int>();
            for (int i = 0; i < list.Count; i++) if (list[i].opcode == OpCodes.Ldc_R4 && object.Equals(list[i].operand, Anchor)) anchors.Add(i);
            int add = -1;
            if (anchors.Count == 1) for (int i = anchors[0] + 1; i < list.Count && i <= anchors[0] + 8; i++) if (list[i].opcode == OpCodes.Add) { add = i; break; }
            Ready = false;
            if (add < 0 || AcolytePassiveArmorPatch.LocalIndex(list[add + 1], false) < 0)
            {
                Plugin.Log.LogError("Brand movement speed disabled: expected one verified movement-speed term. Original stat calculation retained.");
                return list;
            }
            list.Insert(add + 1, new CodeInstruction(OpCodes.Ldarg_0));
            list.Insert(add + 2, new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(BrandMoveSpeedPatch), nameof(Bonus))));
            list.Insert(add + 3, new CodeInstruction(OpCodes.Add));
            Ready = true;
            return list;
        }

        /// <summary>
        /// Red takes precedence over pink: a body with both buffs gets only the red value, not the
        /// two added together. A null body gets 0.
        /// </summary>
        internal static float Bonus(CharacterBody body)
        {
            if (body == null) return 0f;
            if (RedBuff != null && body.HasBuff(RedBuff)) return Settings.RedBrandMoveSpeed;
            if (PinkBuff != null && body.HasBuff(PinkBuff)) return Settings.PinkBrandMoveSpeed;
            return 0f;
        }
    }

    [HarmonyPatch(typeof(BackpackActivate), nameof(BackpackActivate.OnEnter))]
    internal static class EchoCooldownResetPatch
    {
        /// <summary>
        /// Runs after the backpack state enters and acts only for an Acolyte body with authority
        /// and a skill locator. It resets every skill, then fills Sacrifice's base stock to its
        /// base maximum.
        /// </summary>
        private static void Postfix(BackpackActivate __instance)
        {
            CharacterBody body = __instance.outer ? __instance.outer.commonComponents.characterBody : null;
            // The null body is already rejected by IsAcolyteBody, so body.gameObject is only
            // reached for a real body.
            if (!Plugin.IsAcolyteBody(body) || !Util.HasEffectiveAuthority(body.gameObject) || !body.skillLocator) return;
            body.skillLocator.ResetSkills();
            GenericSkill sacrifice = body.skillLocator.special;
            if (sacrifice && sacrifice.baseSkill && sacrifice.baseSkill.skillNameToken == "ACOLYTE_SPECIAL_NAME")
                sacrifice.baseStock = sacrifice.GetBaseMaxStock();
            if (Settings.Verbose) Plugin.Log?.LogInfo("ECHO_ENTER all skill cooldowns reset; Sacrifice baseStock=" + (sacrifice ? sacrifice.baseStock + "/" + sacrifice.GetBaseMaxStock() : "none") + " activeSkill=" + (sacrifice && sacrifice.skillDef ? sacrifice.skillDef.skillName : "none"));
        }
    }

    /// <summary>
    /// Pure decision helpers with no state.
    /// </summary>
    internal static class GameplayRules
    {
        /// <summary>
        /// The original form gets no passive armour; any other form keeps the original amount.
        /// </summary>
        internal static float PassiveArmorContribution(float original, bool originalAcolyteForm)
        {
            return originalAcolyteForm ? 0f : original;
        }

        internal static bool ProtectUtilityTravel(bool server, bool alive, bool utilityDash, bool hasDestination, bool pendingExit, bool atDestination)
        {
            // True only when all of these hold: running on the server, alive, in a utility dash
            // with a destination, no exit pending, and not yet arrived.
            return server && alive && utilityDash && hasDestination && !pendingExit && !atDestination;
        }
    }

    internal static class GraceAttackSpeed
    {
        /// <summary>
        /// Each favour-equivalent is worth half a buff stack; Grant carries the leftover halves
        /// between heals.
        /// </summary>
        internal const float Fraction = 0.5f;
        /// <summary>
        /// Fractional stacks left over from earlier grants, per body.
        /// </summary>
        private static readonly Dictionary<CharacterBody, float> carry = new Dictionary<CharacterBody, float>();
        /// <summary>
        /// How many untimed buff stacks ServerTick itself has added to each body.
        /// </summary>
        private static readonly Dictionary<CharacterBody, int> baseStacks = new Dictionary<CharacterBody, int>();
        private static FieldInfo timedBuffsField;

        internal static bool IsGrace(CharacterBody body)
        {
            return body != null && body.inventory != null && body.inventory.GetItemCountEffective(DLC4Content.Items.StealBackHealth) > 0;
        }

        private static BuffDef Buff
        {
            get { return DLC4Content.Buffs.AcoStealBackHealthBuff; }
        }

        /// <summary>
        /// Converts heal into an attack value relative to level-scaled base maximum health, then
        /// divides it more as the pool grows. For example, attack 40 with 10 stacks gives pool
        /// 20+20-50 = -10, divisor 1, result 40. With 40 stacks the pool is 50, the divisor 3.5,
        /// and the result floor(11.43) = 11.
        /// </summary>
        internal static int FavorEquivalentCount(float heal, CharacterBody body)
        {
            if (heal <= Mathf.Epsilon || body == null) return 0;
            float maxHealth = body.baseMaxHealth + body.levelMaxHealth * (body.level - 1f);
            if (maxHealth <= 0f) return 0;
            float attack = heal / maxHealth * 100f * ConvertHealingToAttackSpeedBehavior.healPercentToAttackSpeedConversion;
            float pool = body.GetBuffCount(Buff) / Fraction + attack / 2f - 50f;
            float divisor = 1f + Mathf.Max(0f, pool * 0.01f * 5f);
            float equivalents = attack / divisor;
            // Guarantees at least one equivalent when attack exceeds 1. For example, attack 3 with
            // divisor 4 gives 0.75, which is raised to 1.
            if (equivalents <= 1f && attack > 1f) equivalents = 1f;
            return Mathf.FloorToInt(equivalents);
        }

        /// <summary>
        /// Replaces the grant call inside Heal. The health is always granted first, and any failure
        /// in the buff logic only logs a warning, so the heal result is returned regardless.
        /// </summary>
        internal static float Grant(HealthComponent health, float amount, bool nonRegen)
        {
            float granted = health.GrantRegainableHealthServer(amount);
            try
            {
                CharacterBody body = health ? health.body : null;
                if (nonRegen && Plugin.IsAcolyteBody(body) && IsGrace(body) && Buff != null)
                {
                    int count = FavorEquivalentCount(amount, body) + 1;
                    float remainder;
                    carry.TryGetValue(body, out remainder);
                    // For example, count 3 adds 1.5 to an empty carry, giving one stack and
                    // leaving 0.5. A later count of 1 brings the carry to 1.0, giving one more
                    // stack and leaving 0.
                    remainder += count * Fraction;
                    int whole = Mathf.FloorToInt(remainder);
                    carry[body] = remainder - whole;
                    // Slot s is remapped from s/0.5 on a 0..100 scale to the behaviour's
                    // minimum..maximum duration, so slot 0 gets the minimum and higher slots last
                    // longer.
                    for (int slot = whole - 1; slot >= 0; slot--)
                    {
                        float duration = Util.Remap(slot / Fraction, 0f, 100f, ConvertHealingToAttackSpeedBehavior.minBuffDuration, ConvertHealingToAttackSpeedBehavior.maxBuffDuration);
                        body.AddTimedBuff(Buff, duration);
                    }
                }
            }
            catch (Exception exception) { Plugin.Log.LogWarning("Grace attack speed skipped: " + exception.Message); }
            return granted;
        }

        /// <summary>
        /// Off the server, or when the buff is missing, both dictionaries are cleared. Otherwise
        /// each Acolyte's untimed stack count is moved to floor(equivalents of regen × 2.5 × 0.5),
        /// or to 0 without Grace. Removal stops once the body has no stacks left, and the count
        /// reached is what gets stored.
        /// </summary>
        internal static void ServerTick()
        {
            if (!NetworkServer.active || Buff == null) { baseStacks.Clear(); carry.Clear(); return; }
            var bodies = CharacterBody.readOnlyInstancesList;
            for (int index = 0; index < bodies.Count; index++)
            {
                CharacterBody body = bodies[index];
                if (!body || !Plugin.IsAcolyteBody(body)) continue;
                int current;
                baseStacks.TryGetValue(body, out current);
                int target = IsGrace(body) ? Mathf.FloorToInt(FavorEquivalentCount(body.regen * 2.5f, body) * Fraction) : 0;
                for (; current < target; current++) body.AddBuff(Buff);
                for (; current > target && body.GetBuffCount(Buff) > 0; current--) body.RemoveBuff(Buff);
                // A body whose target is 0 is dropped from the dictionary instead of being stored
                // with 0.
                if (target == 0) baseStacks.Remove(body); else baseStacks[body] = current;
            }
            Prune(baseStacks);
            Prune(carry);
        }

        /// <summary>
        /// Destroyed bodies compare false in Unity. They are collected first and removed
        /// afterwards, because removing keys while enumerating them throws.
        /// </summary>
        private static void Prune<T>(Dictionary<CharacterBody, T> dictionary)
        {
            if (dictionary.Count == 0) return;
            List<CharacterBody> dead = null;
            foreach (CharacterBody body in dictionary.Keys) if (!body) (dead ?? (dead = new List<CharacterBody>())).Add(body);
            if (dead != null) foreach (CharacterBody body in dead) dictionary.Remove(body);
        }

        /// <summary>
        /// Only under Classic202, and only while the body has regainable health: adds deltaTime to
        /// every timed Grace buff's timer just before UpdateBuffs runs with the same deltaTime.
        /// </summary>
        internal static void Freeze(CharacterBody body, float deltaTime)
        {
            if (!Settings.Classic202) return;
            if (!Plugin.IsAcolyteBody(body) || !IsGrace(body) || Buff == null || deltaTime <= 0f) return;
            if (!body.healthComponent || body.healthComponent.regainableHealth <= 0f) return;
            // The private timedBuffs field is looked up once and cached for later frames.
            if (timedBuffsField == null) timedBuffsField = AccessTools.Field(typeof(CharacterBody), "timedBuffs");
            var timed = timedBuffsField?.GetValue(body) as List<CharacterBody.TimedBuff>;
            if (timed == null) return;
            BuffIndex index = Buff.buffIndex;
            for (int slot = 0; slot < timed.Count; slot++) if (timed[slot] != null && timed[slot].buffIndex == index) timed[slot].timer += deltaTime;
        }
    }

    [HarmonyPatch(typeof(HealthComponent), nameof(HealthComponent.Heal))]
    internal static class GraceHealPatch
    {
        internal static bool Ready { get; private set; }
        /// <summary>
        /// Requires exactly one call to GrantRegainableHealthServer. It pushes argument 3 of Heal
        /// (argument 0 is the instance) and turns the call into a static call to Grant. The stack
        /// then holds instance, amount and that flag, and the float return type is unchanged.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var list = PatchInstructions.Clone(instructions);
            MethodInfo grant = AccessTools.Method(typeof(HealthComponent), nameof(HealthComponent.GrantRegainableHealthServer));
            var matches = new List<int>();
            for (int i = 0; i < list.Count; i++) if (list[i].Calls(grant)) matches.Add(i);
            Ready = false;
            if (grant == null || matches.Count != 1)
            {
                Plugin.Log.LogError("Grace attack speed disabled: expected one recoverable-health grant in Heal. Native Grace kept.");
                return list;
            }
            int anchor = matches[0];
            list.Insert(anchor, new CodeInstruction(OpCodes.Ldarg_3));
            list[anchor + 1].opcode = OpCodes.Call;
            list[anchor + 1].operand = AccessTools.Method(typeof(GraceAttackSpeed), nameof(GraceAttackSpeed.Grant));
            Ready = true;
            return list;
        }
    }

    [HarmonyPatch(typeof(StealBackHealthBehaviour), "FixedUpdate")]
    internal static class GracePoolSpeedPatch
    {
        /// <summary>
        /// Returning false skips the game's FixedUpdate for every instance, leaving stack handling
        /// to GraceAttackSpeed; when the heal transpiler found no pattern, native Grace runs.
        /// </summary>
        private static bool Prefix() { return !GraceHealPatch.Ready; }
    }

    [HarmonyPatch(typeof(CharacterBody), "UpdateBuffs")]
    internal static class GraceFreezePatch
    {
        /// <summary>
        /// Exceptions are swallowed so that a failure here never stops the body's buff update.
        /// </summary>
        private static void Prefix(CharacterBody __instance, float deltaTime)
        {
            try { GraceAttackSpeed.Freeze(__instance, deltaTime); }
            catch { }
        }
    }

    /// <summary>
    /// Ties one damage event to one victim and turns the first accepted damage report into a single
    /// healing amount.
    /// </summary>
    internal sealed class DirectDamageReceipt
    {
        private readonly object damageIdentity;
        private readonly object victimIdentity;
        private float calculatedDamage;
        private bool reported;
        private bool reportAccepted;
        private bool consumed;
        private readonly double healingFraction;

        internal bool Accepted { get { return reportAccepted; } }

        /// <summary>
        /// The default fraction 0.1 means a reported 250 damage yields 25 healing.
        /// </summary>
        internal DirectDamageReceipt(object damageIdentity, object victimIdentity, double healingFraction = 0.1)
        {
            this.damageIdentity = damageIdentity;
            this.victimIdentity = victimIdentity;
            this.healingFraction = healingFraction;
        }

        /// <summary>
        /// Identities are compared by reference. Only the first matching report counts: a rejected,
        /// non-finite or non-positive value marks it reported but not accepted.
        /// </summary>
        internal void ObserveReport(object damage, object victim, bool rejected, float reportedDamage)
        {
            if (damageIdentity != damage || victimIdentity != victim || reported) return;
            reported = true;
            reportAccepted = !rejected && Finite(reportedDamage) && reportedDamage > 0f;
            if (reportAccepted) calculatedDamage = reportedDamage;
        }

        /// <summary>
        /// The first call consumes the receipt whatever the outcome, so every later call returns
        /// false with amount 0.
        /// </summary>
        internal bool TryConsumeHealing(out float amount)
        {
            amount = 0f;
            if (consumed) return false;
            consumed = true;
            if (!reportAccepted) return false;
            // Multiplied in double, then cast back; the finite and positive check catches a result
            // that overflows float.
            amount = (float)(calculatedDamage * healingFraction);
            return Finite(amount) && amount > 0f;
        }

        private static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }
    }
}
