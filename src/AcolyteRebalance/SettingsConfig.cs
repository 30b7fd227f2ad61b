/*
 * Connects the mod's settings to BepInEx. Bind registers each config entry and stores in Settings
 * a delegate that reads the entry's value at each call, so later reads see values set after
 * binding. RemoveOldEntries drops entries the file still holds but nothing binds. SkillTextPatch
 * runs after every Language token lookup and builds or rewrites keyword panels and skill
 * descriptions from those live values, with several branches switched by the 2.0.2 Mode setting.
 * AcolyteUtilityTravelProtectionPatch runs on the server before damage is processed and can mark a
 * hit on the Acolyte rejected during a blade dash.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using EntityStates;
using EntityStates.Acolyte;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteRebalance
{
    /// <summary>
    /// Static holder for config binding and cleanup; its only state is the lazily made Hidden file.
    /// </summary>
    public static class SettingsConfig
    {
        static ConfigFile hidden;
        public static ConfigFile Hidden
        {
            get
            {
                // A separate file in the cache folder that is not saved on every change.
                if (hidden == null)
                {
                    // The name carries a fresh GUID, so each process gets its own new file.
                    // Passing false for saveOnInit keeps the constructor from writing it to disk,
                    // so entries bound here start at their defaults.
                    hidden = new ConfigFile(System.IO.Path.Combine(BepInEx.Paths.CachePath, "AcolyteRebalance.unused-" + Guid.NewGuid().ToString("N") + ".cfg"), false)
                    {
                        SaveOnConfigSet = false,
                    };
                }
                return hidden;
            }
        }

        /// <summary>
        /// F, FI and FB capture the entry, not its value: each returned delegate reads e.Value when
        /// called, so a value set on the entry after Bind is picked up on the next read without
        /// rebinding.
        /// </summary>
        static Func<float> F(ConfigEntry<float> e) { return () => e.Value; }
        static Func<int> FI(ConfigEntry<int> e) { return () => e.Value; }
        static Func<bool> FB(ConfigEntry<bool> e) { return () => e.Value; }

        /// <summary>
        /// Binds each setting in c under its section and key, using the Settings default when the
        /// file has no value, and replaces the matching Settings delegate. Until this runs, those
        /// Settings fields keep whatever they were initialised with.
        /// </summary>
        public static void Bind(ConfigFile c)
        {
            Settings.verbose = FB(c.Bind("Debug", "Detailed Logging", false,
                "Write detailed diagnostic lines to the log, for bug reports. Off by default."));

            // Read through Settings.Classic202 by SkillTextPatch to choose between the 2.0.2 texts
            // and the current ones for the claw, dash, Reap keywords, utility line and Sacrifice
            // text.
            Settings.classic202 = FB(c.Bind("Mode", "2.0.2 Mode", false,
                "true = play the 2.0.2 kit: no Lunge or Vortex, no No Grace, and the claw's Weaken and the dash's healing disabled on every hit again."));

            // Labelled as percent for the user, but SkillTextPatch multiplies the sum of
            // Settings.LungeFirstDamage and Settings.LungeDamage by 100 before showing it, so
            // those getters are read as coefficients.
            Settings.lungeFirstDamage = F(c.Bind("Lunge and Vortex", "Lunge First Strike Damage", Settings.DefaultLungeFirstDamage,
                "Damage of Lunge's first strike (the stab), percent."));
            Settings.lungeDamage = F(c.Bind("Lunge and Vortex", "Lunge Damage", Settings.DefaultLungeDamage,
                "Damage of Lunge's second strike (the sweep), percent."));
            Settings.vortexDamage = F(c.Bind("Lunge and Vortex", "Vortex Damage", Settings.DefaultVortexDamage,
                "Damage of Vortex's hit (Jump Quickstrike, then Utility), percent."));

            Settings.armor = F(c.Bind("Acolyte", "Base Armor", Settings.DefaultArmor,
                "Base armour, the same with either passive."));
            Settings.bladeSlice = F(c.Bind("Acolyte", "Quickstrike Recharge", Settings.DefaultBladeSlice,
                "Seconds for a Blade Slice (Quickstrike) charge to recharge."));
            Settings.bladeSling = F(c.Bind("Acolyte", "Blade Sling Cooldown", Settings.DefaultBladeSling, "Seconds."));
            Settings.javelin = F(c.Bind("Acolyte", "Javelin Cooldown", Settings.DefaultJavelin, "Seconds."));

            // Shown as Pct(Settings.SacrificeCoefficient), which replaces the literal 500% in the
            // Sacrifice description.
            Settings.sacrificeDamage = F(c.Bind("Sacrifice", "Damage", Settings.DefaultSacrificeDamage, "Normal Sacrifice damage, percent."));
            Settings.sacrificeCooldown = F(c.Bind("Sacrifice", "Cooldown", Settings.DefaultSacrificeCooldown,
                "Seconds per charge (shared by Sacrifice, the claw and the dash)."));
            Settings.sacrificeCharges = FI(c.Bind("Sacrifice", "Charges", Settings.DefaultSacrificeCharges, "Sacrifice charges."));
            Settings.sacrificeLifesteal = F(c.Bind("Sacrifice", "Healing", Settings.DefaultSacrificeLifesteal,
                "Percent of the damage Sacrifice's orbs deal that heals you."));
            Settings.clawDamage = F(c.Bind("Sacrifice", "Claw Damage", Settings.DefaultClawDamage,
                "Claw (Sacrifice during a jump Quickstrike) damage, percent."));
            Settings.dashBurst = F(c.Bind("Sacrifice", "Dash Burst Damage", Settings.DefaultDashBurst,
                "Dash (Sacrifice during a sprint Quickstrike) burst damage on one enemy, percent. Reduced by a twelfth per extra enemy, never below half."));
            Settings.dashSlash = F(c.Bind("Sacrifice", "Dash Slash Damage", Settings.DefaultDashSlash,
                "Damage of each of the dash's quick slashes, percent."));
            Settings.dashFinal = F(c.Bind("Sacrifice", "Dash Final Slash Damage", Settings.DefaultDashFinal,
                "Damage of the dash's last, heavy slash, percent."));

            Settings.harvesterArmor = F(c.Bind("Anima Harvester", "Armor", Settings.DefaultHarvesterArmor, "Anima Harvester base armour."));
            Settings.torrential = F(c.Bind("Anima Harvester", "Torrential Slash Damage", Settings.DefaultTorrential, "Percent."));
            Settings.storm = F(c.Bind("Anima Harvester", "Soul Storm Damage", Settings.DefaultStorm, "Percent."));
            Settings.stormReactivated = F(c.Bind("Anima Harvester", "Reactivated Soul Storm Damage", Settings.DefaultStormReactivated, "Percent."));
            Settings.litany = F(c.Bind("Anima Harvester", "Litany Duration", Settings.DefaultLitany,
                "Seconds a full Litany (7 Convictions) lasts."));
            Settings.harvesterRecovery = F(c.Bind("Anima Harvester", "Recoverable Health From Damage", Settings.DefaultHarvesterRecovery,
                "Percent of damage dealt in Anima Harvester returned as recoverable health (scaled by the Harvester's health ratio, as in vanilla)."));

            Settings.pinkBrand = F(c.Bind("Harvester Brand", "Pink Brand Duration", Settings.DefaultPinkBrand,
                "Seconds the pink Brand lasts after leaving Anima Harvester (earned by staying in the form for half a full Litany). Gives the claw's haunt and the dash's slash spread."));
            Settings.redBrand = F(c.Bind("Harvester Brand", "Red Brand Duration", Settings.DefaultRedBrand,
                "Seconds the red Brand lasts after leaving Anima Harvester (earned by staying in the form for a full Litany). Gives the full N'kuhana's Opinion Sacrifice effects."));
            Settings.pinkBrandSpeed = F(c.Bind("Harvester Brand", "Pink Brand Move Speed", Settings.DefaultPinkBrandSpeed,
                "Movement speed bonus of the pink Brand, percent."));
            Settings.redBrandSpeed = F(c.Bind("Harvester Brand", "Red Brand Move Speed", Settings.DefaultRedBrandSpeed,
                "Movement speed bonus of the red Brand, percent."));
            Settings.pinkBrandRecovery = F(c.Bind("Harvester Brand", "Pink Brand Recoverable Health", Settings.DefaultPinkBrandRecovery,
                "Extra percent of damage taken that becomes recoverable health with the pink Brand (added to the passive's own: N'kuhana's Grace 40%, N'kuhana's Favor 0%)."));
            // Settings.RedBrandRecovery times 100 is what the Reap keywords show: Favor shows it
            // alone, and Grace adds the fixed 40 to it.
            Settings.redBrandRecovery = F(c.Bind("Harvester Brand", "Red Brand Recoverable Health", Settings.DefaultRedBrandRecovery,
                "Extra percent of damage taken that becomes recoverable health with the red Brand (Grace 40% becomes 80%, Favor 0% becomes 40%)."));
            Settings.pinkBrandLifesteal = F(c.Bind("Harvester Brand", "Pink Brand Lifesteal", Settings.DefaultPinkBrandLifesteal,
                "Extra percent of skill damage dealt healed from recoverable health with the pink Brand (added to the passive's own: N'kuhana's Grace 6.5%, N'kuhana's Favor 0%)."));
            Settings.redBrandLifesteal = F(c.Bind("Harvester Brand", "Red Brand Lifesteal", Settings.DefaultRedBrandLifesteal,
                "Extra percent of skill damage dealt healed from recoverable health with the red Brand (Grace 6.5% becomes 13%, Favor 0% becomes 6.5%)."));
        }

        // Entries that are no longer bound. ConfigFile keeps them as orphans, still shown in the file,
        // until removed; read once, then cleared so it is silent after.
        public static void RemoveOldEntries(ConfigFile c, Action<string> log)
        {
            try
            {
                // OrphanedEntries is read by reflection, by name. If the property is missing or is
                // not an IDictionary, the result is null and nothing is changed.
                IDictionary orphans = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")?.GetValue(c, null) as IDictionary;
                // With nothing orphaned the method returns before Save, so a file that holds only
                // bound entries is not rewritten at each start.
                if (orphans == null || orphans.Count == 0) { return; }
                // The count is taken first because Clear empties the dictionary that the log line
                // reports on.
                int removed = orphans.Count;
                orphans.Clear();
                // Save now writes only the bound entries, which removes the old keys from the file
                // on disk.
                c.Save();
                if (log != null) { log("Removed " + removed + " old config entries."); }
            }
            catch (Exception e)
            {
                // Any failure, in the reflection or in Save, is reported and swallowed so startup
                // continues. If Save threw after Clear, the orphans are gone from memory but may
                // remain on disk.
                if (log != null) { log("Old config entries kept: " + e.Message); }
            }
        }
    }

    // The skill keyword panels and the Sacrifice skill description.
    [HarmonyPatch(typeof(Language), nameof(Language.GetLocalizedStringByToken))]
    internal static class SkillTextPatch
    {
        /// <summary>
        /// Vanilla token whose English text is replaced wholesale by SacrificeDescription rather
        /// than extended.
        /// </summary>
        internal const string SacrificeToken = "ACOLYTE_SPECIAL_DESCRIPTION";
        internal const string LitanyToken = "ACOLYTE_SPECIAL_TRANSFORM_DESCRIPTION";
        /// <summary>
        /// Appended to the Litany description. It is also searched for first, so a text that
        /// already carries it gets no second copy.
        /// </summary>
        internal const string LitanyLine = "Stay transformed to <style=cIsDamage>empower Acolyte</style>.";
        internal const string ClawKeywordToken = "ACOLYTE_REBALANCE_KEYWORD_CLAW";
        internal const string DashKeywordToken = "ACOLYTE_REBALANCE_KEYWORD_DASH";
        /// <summary>
        /// The N'kuhana and both Reap tokens always get a freshly built string, whatever the lookup
        /// found.
        /// </summary>
        internal const string NkuhanaKeywordToken = "ACOLYTE_REBALANCE_KEYWORD_NKUHANA";
        internal const string ReapFavorKeywordToken = "ACOLYTE_REBALANCE_KEYWORD_REAP_FAVOR";
        internal const string ReapGraceKeywordToken = "ACOLYTE_REBALANCE_KEYWORD_REAP_GRACE";
        // 40% is a fixed share of the damage taken.
        internal const float GraceNativeRecovery = 40f;

        // Vanilla's own green, used for the No Grace name.
        internal const string NoGraceColor = "#299E33";

        /// <summary>
        /// Also fully built by Postfix, from the live Lunge and Vortex damage settings.
        /// </summary>
        internal const string LungeKeywordToken = "ACOLYTE_REBALANCE_KEYWORD_LUNGE";
        internal const string VortexKeywordToken = "ACOLYTE_REBALANCE_KEYWORD_VORTEX";
        internal const string NoGraceKeywordToken = "ACOLYTE_REBALANCE_KEYWORD_NOGRACE";
        /// <summary>
        /// Like LitanyLine, this also serves as the marker that stops it being appended twice.
        /// </summary>
        internal const string UtilityLine = "Activate utility while using <style=cIsDamage>quickstrike</style> to perform unique attacks.";

        // The claw, the dash and N'kuhana's keywords outside 2.0.2 Mode.
        internal const string ClawKeyword231 = "<style=cKeywordName>Claw</style><style=cSub>Use Sacrifice during a jump Quickstrike. Slash around you for <style=cIsDamage>800% damage</style>. Grants <style=cIsHealing>recoverable health</style> on hit.</style>";
        /// <summary>
        /// Same as DashKeyword without the can't-heal sentence; Postfix swaps its literal 1200% for
        /// the configured burst.
        /// </summary>
        internal const string DashKeyword231 = "<style=cKeywordName>Dash</style><style=cSub>Use Sacrifice during a sprint Quickstrike. Dash through enemies, then burst them for <style=cIsDamage>1200% damage</style>, reduced per extra enemy. <style=cIsHealing>Heals</style> from your <style=cIsHealing>recoverable health</style>. Hit a <style=cIsUtility>single enemy</style> for bonus damage.</style>";
        internal const string NkuhanaKeyword = "<style=cKeywordName><color=#FF3B30>N'kuhana's Opinion</color></style><style=cSub><color=#FF3B30>N'kuhana's Opinion empowers you.</color></style>";

        // 2.0.2 values.
        internal const string DefaultClawKeyword = "<style=cKeywordName>Claw</style><style=cSub>Use Sacrifice during a jump Quickstrike. Slash around you for <style=cIsDamage>800% damage</style> and <style=cIsDamage>Weaken</style> enemies. Grants <style=cIsHealing>recoverable health</style> on hit.</style>";
        internal const string DefaultDashKeyword = "<style=cKeywordName>Dash</style><style=cSub>Use Sacrifice during a sprint Quickstrike. Dash through enemies, then burst them for <style=cIsDamage>1200% damage</style>, reduced per extra enemy. Burst enemies <style=cIsHealth>can't heal</style> for 6s. <style=cIsHealing>Heals</style> from your <style=cIsHealing>recoverable health</style>. Hit a <style=cIsUtility>single enemy</style> for bonus damage.</style>";
        internal const string DefaultSacrificeDescription = "<style=cIsUtility>Agile</style>. Deal <style=cIsDamage>500% damage</style>, and gain 2 <style=cIsDamage>Convictions</style>. Kills grant an extra Conviction. At <style=cIsDamage>7</style> Convictions, invoke your <style=cIsHealth>Litany</style>. Holds <style=cIsUtility>2 charges</style>.\nActivate Sacrifice while using <style=cIsDamage>quickstrike</style> to perform unique attacks.";

        // The No Grace name, in vanilla's green.
        internal static string NoGraceName
        {
            // Built fresh on each read from NoGraceColor.
            get { return "<color=" + NoGraceColor + ">No Grace</color>"; }
        }

        /// <summary>
        /// Takes the already-summed total of both strikes. For example, coefficients 2.5 and 3.5
        /// arrive as 600 and print as '600% damage'.
        /// </summary>
        internal static string LungeKeyword(float totalPercent)
        {
            return "<style=cKeywordName>Lunge</style><style=cSub>Strikes twice for <style=cIsDamage>"
                + Num(totalPercent) + "% damage</style>. Refreshes <style=cIsUtility>Blade Slice</style>. Applies "
                + NoGraceName + ".</style>";
        }

        internal static string VortexKeyword(float percent)
        {
            return "<style=cKeywordName>Vortex</style><style=cSub>Slice around you for <style=cIsDamage>"
                + Num(percent) + "% damage</style>. Refreshes <style=cIsUtility>Blade Slice</style>. Applies "
                + NoGraceName + ".</style>";
        }

        internal static string NoGraceKeyword
        {
            get
            {
                return "<style=cKeywordName><color=" + NoGraceColor + ">No Grace</color></style>"
                    + "<style=cSub>Mark that can be expunged with <style=cIsDamage>Sacrifice</style> for <style=cIsDamage>bonus damage</style>. Refreshes <style=cIsUtility>utility</style>. Applies debuffs.</style>";
            }
        }

        /// <summary>
        /// Rounds to one decimal and formats with the invariant culture, so 212.345 prints as
        /// 212.3, and a comma is never used as the separator under other system locales.
        /// </summary>
        static string Num(float v)
        {
            return Math.Round(v, 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// In 2.0.2 Mode the sentence opens with 'Empowers' and uses 'convert'. Otherwise it opens
        /// with the condition about spending all Convictions and uses 'converts'. The percent is
        /// rounded as in Num, so 80 gives '80% damage taken'.
        /// </summary>
        internal static string ReapKeyword(float percent)
        {
            return "<style=cKeywordName><color=#FF3B30>Reap what you sow</color></style><style=cSub>"
                + (Settings.Classic202 ? "" : "If you spend all <style=cIsDamage>Convictions</style>, empowers")
                + (Settings.Classic202 ? "Empowers" : "")
                + " Sacrifice variants and "
                + (Settings.Classic202 ? "convert" : "converts")
                + " <style=cIsHealing>" + Math.Round(percent, 1).ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "% damage taken</style> into <style=cIsHealing>recoverable health</style>.</style>";
        }

        /// <summary>
        /// Matches one armour sentence such as ' Increases
        /// &lt;style=cIsUtility&gt;armor&lt;/style&gt; by
        /// &lt;style=cIsUtility&gt;+20&lt;/style&gt;.' with either spelling, any case, optional
        /// style tags, an optional plus sign and an optional full stop. The leading whitespace is
        /// part of the match, so removing it leaves no doubled space.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex FavorArmor = new System.Text.RegularExpressions.Regex(
            @"\s*Increases\s*(<style=[^>]*>)?\s*armou?r\s*(</style>)?\s*by\s*(<style=[^>]*>)?\s*\+?\d+\s*(</style>)?\.?",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// Turns a coefficient into a percent label; for example, 8 gives '800%' and 12.25 gives
        /// '1225%'.
        /// </summary>
        static string Pct(float coefficient)
        {
            return Math.Round(coefficient * 100f, 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        }

        /// <summary>
        /// Runs after the game's lookup, so __result already holds the found string. The custom and
        /// fully built tokens are checked first and each returns. The final armour strip therefore
        /// touches only strings that no earlier branch handled.
        /// </summary>
        static void Postfix(Language __instance, string token, ref string __result)
        {
            if (token == NkuhanaKeywordToken) { __result = NkuhanaKeyword; return; }
            // Favor has no recoverable health of its own, so only the red Brand share shows, while
            // Grace adds its fixed 40. For example, 0.4 gives 40% for Favor and 80% for Grace.
            if (token == ReapFavorKeywordToken) { __result = ReapKeyword(Settings.RedBrandRecovery * 100f); return; }
            if (token == ReapGraceKeywordToken) { __result = ReapKeyword(GraceNativeRecovery + Settings.RedBrandRecovery * 100f); return; }

            if (token == LungeKeywordToken) { __result = LungeKeyword((Settings.LungeFirstDamage + Settings.LungeDamage) * 100f); return; }
            if (token == VortexKeywordToken) { __result = VortexKeyword(Settings.VortexDamage * 100f); return; }
            if (token == NoGraceKeywordToken) { __result = NoGraceKeyword; return; }

            if (token == ClawKeywordToken)
            {
                // 2.0.2 Mode reads the mutable ClawKeyword field. Only the literal '800%' is
                // replaced, so a coefficient of 9 shows '900%'. A template without that text is
                // shown unchanged, and an empty one leaves the lookup's own result.
                string template = Settings.Classic202 ? ClawKeyword : ClawKeyword231;
                if (!string.IsNullOrEmpty(template)) { __result = template.Replace("800%", Pct(Settings.ClawCoefficient)); }
                return;
            }
            if (token == DashKeywordToken)
            {
                // Same scheme as the claw, replacing the literal '1200%' with the burst
                // coefficient's percent.
                string template = Settings.Classic202 ? DashKeyword : DashKeyword231;
                if (!string.IsNullOrEmpty(template)) { __result = template.Replace("1200%", Pct(Settings.DashBurstCoefficient)); }
                return;
            }
            // Applies only outside 2.0.2 Mode, only for the English language, only for tokens
            // registered in UtilityDescriptionTokens, and only when the text does not already
            // contain the line.
            if (!Settings.Classic202 && token != null && UtilityDescriptionTokens.Contains(token)
                && __instance != null && __instance.name == "en" && __result != null
                && __result.IndexOf(UtilityLine, StringComparison.Ordinal) < 0)
            {
                __result = __result + "\n" + UtilityLine;
                return;
            }

            // The Sacrifice description.
            if (token == SacrificeToken && __instance != null && __instance.name == "en"
                && !string.IsNullOrEmpty(SacrificeDescription))
            {
                // The looked-up result is discarded in favour of the SacrificeDescription field,
                // in either mode. Its '500%' and '2 charges' are rewritten; for example, 3 charges
                // give '3 charges' and 1 gives '1 charge'.
                __result = SacrificeDescription
                    .Replace("500%", Pct(Settings.SacrificeCoefficient))
                    .Replace("2 charges", Settings.SacrificeCharges + " charge" + (Settings.SacrificeCharges == 1 ? "" : "s"));
                return;
            }

            // The Litany description, extended at the source.
            if (token == LitanyToken && __instance != null && __instance.name == "en"
                && __result != null && __result.IndexOf(LitanyLine, StringComparison.Ordinal) < 0)
            {
                // Joined with a space, so the line continues the same paragraph rather than
                // starting a new line as the utility line does.
                __result = __result + " " + LitanyLine;
                return;
            }

            // Armour is the Harvester passive's business; the shared line drops it here.
            if (__result != null && __result.IndexOf("cannot heal", StringComparison.Ordinal) >= 0
                && __result.IndexOf("armor", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                __result = FavorArmor.Replace(__result, "");
            }
        }

        /// <summary>
        /// Tokens whose descriptions get UtilityLine. The set starts empty, and Postfix only reads
        /// it.
        /// </summary>
        internal static readonly System.Collections.Generic.HashSet<string> UtilityDescriptionTokens = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Mutable templates: Postfix uses ClawKeyword and DashKeyword in 2.0.2 Mode and
        /// SacrificeDescription in both modes, so assigning them changes the shown text at the next
        /// lookup.
        /// </summary>
        internal static string ClawKeyword = "<style=cKeywordName>Claw</style><style=cSub>Use Sacrifice during a jump Quickstrike. Slash around you for <style=cIsDamage>800% damage</style> and <style=cIsDamage>Weaken</style> enemies. Grants <style=cIsHealing>recoverable health</style> on hit.</style>";
        internal static string DashKeyword = "<style=cKeywordName>Dash</style><style=cSub>Use Sacrifice during a sprint Quickstrike. Dash through enemies, then burst them for <style=cIsDamage>1200% damage</style>, reduced per extra enemy. Burst enemies <style=cIsHealth>can't heal</style> for 6s. <style=cIsHealing>Heals</style> from your <style=cIsHealing>recoverable health</style>. Hit a <style=cIsUtility>single enemy</style> for bonus damage.</style>";
        internal static string SacrificeDescription = "<style=cIsUtility>Agile</style>. Deal <style=cIsDamage>500% damage</style>, and gain 2 <style=cIsDamage>Convictions</style>. Kills grant an extra Conviction. At <style=cIsDamage>7</style> Convictions, invoke your <style=cIsHealth>Litany</style>. Holds <style=cIsUtility>2 charges</style>.\nActivate Sacrifice while using <style=cIsDamage>quickstrike</style> to perform unique attacks.";
    }

    [HarmonyPatch(typeof(HealthComponent), nameof(HealthComponent.TakeDamageProcess))]
    internal static class AcolyteUtilityTravelProtectionPatch
    {
        /// <summary>
        /// Runs before the original method uses the hit, and acts only on the server for a living
        /// Acolyte body. Setting damageInfo.rejected here therefore takes effect before the hit is
        /// applied.
        /// </summary>
        static void Prefix(HealthComponent __instance, DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || !__instance.alive
                || !Plugin.IsAcolyteBody(__instance.body)) { return; }

            CharacterBody body = __instance.body;
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            // A destroyed machine, or one with a queued next state, is leaving its current state,
            // so that state is not protected.
            if (bodyMachine == null || bodyMachine.destroying || bodyMachine.HasPendingState()) { return; }
            // A null state yields a null type, which IsUtilityDash rejects.
            if (!IsUtilityDash(bodyMachine.state?.GetType())) { return; }

            BladeDash state = (BladeDash)bodyMachine.state;
            // Without a target projectile name there is nothing to measure against, so the hit is
            // not protected.
            if (string.IsNullOrEmpty(state.targetProjectileFindableName)) { return; }

            GameObject projectile = RoR2.Projectile.ProjectileLocator.FindProjectileInstance(body.gameObject, state.targetProjectileFindableName);
            // close is true only when the found projectile lies within BladeDash.minDistance of
            // the body; with no projectile it is false.
            bool close = projectile != null
                && (projectile.transform.position - body.transform.position).magnitude <= BladeDash.minDistance;
            // The decision belongs to GameplayRules.ProtectUtilityTravel. The third argument is
            // true because reaching this point already means the body is in a utility dash state.
            if (GameplayRules.ProtectUtilityTravel(NetworkServer.active, __instance.alive, true, projectile != null, bodyMachine.HasPendingState(), close))
            {
                damageInfo.rejected = true;
            }
        }

        /// <summary>
        /// Exact type match, so subclasses of either dash state do not count.
        /// </summary>
        internal static bool IsUtilityDash(Type state)
        {
            return state == typeof(BladeDash) || state == typeof(JavelinDash);
        }
    }
}
