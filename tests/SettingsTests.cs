/*
 * Drives the program with settings edits, written as "set Group/Key = value" lines ahead of the
 * scenario. It then checks the printed config file, clamped values, skill definitions and
 * localized texts. Spawn gives the Acolyte ConvertHealingToAttackSpeed and prints her, which is
 * where armour, charges and cooldowns appear. Texts builds "print string" lines for a list of
 * tokens. Most tests compare a default run with an edited one, often one that switches on "2.0.2
 * Mode".
 */
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The shared scenario loads, spawns one Acolyte with the item, runs two steps and prints
        /// her stat line, which tests then search for armor, stock and cooldown figures.
        /// </summary>
        const string Spawn = "load\nspawn acolyte\ngive acolyte ConvertHealingToAttackSpeed\nstep 2\nprint acolyte\n";

        /// <summary>
        /// Turns each token into its own command line. For example, Texts("A", "B") gives "print
        /// string A\nprint string B\n".
        /// </summary>
        static string Texts(params string[] tokens) => string.Concat(System.Array.ConvertAll(tokens, t => "print string " + t + "\n"));

        [Fact]
        public void SettingsFileGetsTheGroupsAndReadsUserValuesAndDropsOldEntries()
        {
            string first = Start.Run("load\nprint config\n");
            foreach (string group in new[] { "Debug", "Mode", "Lunge and Vortex", "Acolyte", "Sacrifice", "Anima Harvester", "Harvester Brand", "Multiplayer", "About" })
                Assert.Contains("[" + group + "]", first);
            // Checks one whole entry in order: a "##" description line, then its type and default
            // lines, then the key with the value 20.
            Assert.Contains("## Base armour, the same with either passive.\n# Setting type: Single\n# Default value: 20\nBase Armor = 20", first);
            // The first run edits nothing, so no removal message may appear.
            Assert.DoesNotContain("old config entries", first);

            // Two of the four set lines use a group or key that the following asserts expect to
            // vanish from the file. The "Removed 2" message below counts exactly those two.
            string edited = Start.Run("set Acolyte/Base Armor = 35\nset Sacrifice/Charges = 3\nset Old/Gone = 1\nset Sacrifice/Old Key = 2\n" + Spawn + "print config\n");
            Assert.Contains("[ACS] Removed 2 old config entries.", edited);
            Assert.Contains("armor 35 ", edited);
            // Charges = 3 shows up as special stock 3/3, while the special cooldown keeps its
            // default 7.
            Assert.Contains("special 3/3 cd 7", edited);
            Assert.DoesNotContain("Gone", edited);
            Assert.DoesNotContain("Old Key", edited);
        }

        [Fact]
        public void OutOfRangeValuesAreClamped()
        {
            // Each value here lies outside its allowed range, so the printed stats show the bound
            // it was clamped to.
            string output = Start.Run("set Acolyte/Base Armor = -5\nset Sacrifice/Charges = 50\nset Sacrifice/Cooldown = 0.1\nset Acolyte/Quickstrike Recharge = 100\n" + Spawn);
            Assert.Contains("armor 0 ", output);
            // Read against the edits, charges 50 shows as 10/10, cooldown 0.1 as 0.5, and
            // Quickstrike Recharge 100 as primary cd 60. The utility figures 1/1 cd 5.5 were not
            // edited.
            Assert.Contains("primary 2/2 cd 60 utility 1/1 cd 5.5 special 10/10 cd 0.5 ", output);
        }

        [Fact]
        public void DetailedLoggingPrintsTheDiagnosticLinesOnlyWhenOn()
        {
            // The same play scenario is used in both runs below, so the fixedTime= line can only
            // come from the Debug setting.
            const string Play = Spawn + "press jump\nstep 5\npress primary\nstep 10\npress special\nstep 60\n";
            Assert.Contains("[ACS] fixedTime=", Start.Run("set Debug/Detailed Logging = true\n" + Play));
            Assert.DoesNotContain("fixedTime=", Start.Run(Play));
        }

        [Fact]
        public void ArmourIsTheSettingWithoutTheFavorBonusWhichTheHarvesterKeeps()
        {
            // Spawn prints the Acolyte once before "souls acolyte 7". A second print after 150
            // steps follows it.
            string output = Start.Run(Spawn + "souls acolyte 7\nstep 150\nprint acolyte\n");
            // The first print must show the base 20. The trailing space keeps "armor 200" or
            // similar from matching.
            Assert.Contains("acolyte: health 110/110 recoverable 0 armor 20 ", output);
            // Only the later print can show 80, which is the armour after the souls and the 150
            // steps.
            Assert.Contains("armor 80 ", output);
        }

        [Fact]
        public void SkillDefinitionsGetTheRebalancedValuesAndCards()
        {
            // Prints the skill definition of every slot, including the alternate utility and
            // passive.
            const string Skills = "print skill primary\nprint skill utility\nprint skill utilityAlt\nprint skill special\nprint skill passive\nprint skill passiveAlt\n";
            string output = Start.Run(Spawn + Skills);
            // Default stock and cooldowns on the spawned Acolyte: two charges each for primary and
            // special, cooldowns 5.5, 5.5 and 7.
            Assert.Contains("primary 2/2 cd 5.5 utility 1/1 cd 5.5 special 2/2 cd 7 ", output);
            Assert.Contains("skill utilityAlt AcolyteUtilityAlt: cooldown 5.5 ", output);
            Assert.Contains("skill special AcolyteSpecial: cooldown 7 max stock 2 cancel sprinting False canceled from sprinting False attack speed restock False keywords [ACOLYTE_REBALANCE_KEYWORD_CLAW, ACOLYTE_REBALANCE_KEYWORD_DASH]", output);
            Assert.Contains("keywords [ACOLYTE_REBALANCE_KEYWORD_LUNGE, ACOLYTE_REBALANCE_KEYWORD_VORTEX]", output);
            Assert.Contains("keywords [ACOLYTE_REBALANCE_KEYWORD_NOGRACE, ACOLYTE_REBALANCE_KEYWORD_REAP_GRACE]", output);

            // The same scenario with 2.0.2 Mode on; the utility and passive keywords must change
            // to the classic set.
            string classic = Start.Run("set Mode/2.0.2 Mode = true\n" + Spawn + Skills);
            Assert.Contains("skill utility AcolyteUtility: cooldown 5.5 max stock 1 cancel sprinting True canceled from sprinting False attack speed restock False keywords []", classic);
            Assert.Contains("keywords [ACOLYTE_REBALANCE_KEYWORD_NKUHANA, ACOLYTE_REBALANCE_KEYWORD_REAP_FAVOR]", classic);
        }

        [Fact]
        public void SkillTextsFollowTheSettingsAndTheMode()
        {
            string tokens = Texts("ACOLYTE_SPECIAL_DESCRIPTION", "ACOLYTE_SPECIAL_TRANSFORM_DESCRIPTION", "ACOLYTE_UTILITY_DESCRIPTION",
                "ACOLYTE_PASSIVE_DESCRIPTION", "ACOLYTE_REBALANCE_KEYWORD_CLAW", "ACOLYTE_REBALANCE_KEYWORD_REAP_FAVOR");
            // Sacrifice damage and charges are edited so the texts below must carry 650% and a
            // single charge.
            string output = Start.Run("set Sacrifice/Damage = 650\nset Sacrifice/Charges = 1\n" + Spawn + tokens);
            Assert.Contains("Deal <style=cIsDamage>650% damage</style>, and gain 2 <style=cIsDamage>Convictions</style>", output);
            Assert.Contains("Holds <style=cIsUtility>1 charge</style>.", output);
            // The trailing "\n" pins this sentence as the very end of the printed description.
            Assert.Contains("Anima Harvester for a while. Stay transformed to <style=cIsDamage>empower Acolyte</style>.\n", output);
            // The match runs from the token name up to the next "ACOLYTE_" token. That pins the
            // default utility description as exactly two lines, while the classic run below
            // expects only the first line.
            Assert.Contains("ACOLYTE_UTILITY_DESCRIPTION = Throw your blade, then dash to where it lands.\nActivate utility while using <style=cIsDamage>quickstrike</style> to perform unique attacks.\nACOLYTE_", output);
            Assert.Contains("ACOLYTE_PASSIVE_DESCRIPTION = You cannot heal from items; healing you would get grants attack speed instead.\n", output);
            // Editing Sacrifice/Damage leaves this 800% figure unchanged. The classic run sets
            // Claw Damage to 900 and expects 900 in the same sentence.
            Assert.Contains("for <style=cIsDamage>800% damage</style>. Grants", output);
            Assert.Contains("If you spend all <style=cIsDamage>Convictions</style>, empowers Sacrifice variants and converts <style=cIsHealing>40% damage taken", output);

            string classic = Start.Run("set Mode/2.0.2 Mode = true\nset Sacrifice/Claw Damage = 900\n" + Spawn + tokens);
            Assert.Contains("ACOLYTE_UTILITY_DESCRIPTION = Throw your blade, then dash to where it lands.\nACOLYTE_", classic);
            Assert.Contains("for <style=cIsDamage>900% damage</style> and <style=cIsDamage>Weaken</style> enemies", classic);
            Assert.Contains("<style=cSub>Empowers Sacrifice variants and convert <style=cIsHealing>40% damage taken", classic);
        }
    }
}
