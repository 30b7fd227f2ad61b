using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The Utility combos: Quickstrike + Utility gives the Lunge or the Vortex.</summary>
    public class ComboTests
    {
        const string Arena = "set Debug/Detailed Logging = true\nload\nspawn acolyte at 0 0 0\n";
        const string SprintStrike = "step 30\nmove 0 0 1\nhold sprint\nstep 5\npress primary\nstep 3\npress utility\n";
        const string JumpStrike = "step 30\npress jump\nstep 10\npress primary\nstep 3\npress utility\n";

        // A Lunge through a Lemurian, then a second Sprint Quickstrike and Utility press with the
        // Utility charge spent.
        static readonly Lazy<string> Lunge = new Lazy<string>(() => Start.Run(Arena + "spawn Lemurian at 0 0 14\n" + SprintStrike
            + "step 25\nprint acolyte\nstep 75\nprint acolyte\nprint Lemurian\nprint hits\nprint effects\n"
            + "step 30\npress primary\nstep 3\npress utility\nstep 60\nprint acolyte\n"));

        // J21: one Utility charge spent; the stab deals 250% (30), the sweep 200% (24); the
        // Lemurian is pulled along her path, marked with No Grace, and she gains an M1 charge.
        [Fact]
        public void LungeStabsSweepsPullsMarksAndGivesAnM1Charge()
        {
            string[] prints = Regex.Split(Lunge.Value, "acolyte: health ");
            Assert.Matches(@"primary 1/2 cd 5.5 utility 0/1 [^\n]*Weapon=SprintUtilityCombo", prints[1]);
            Assert.Contains("NO_GRACE Sprint hit: +1 M1 stock", Lunge.Value);
            Assert.Matches(@"^[^\n]* at \(0, 0, 19.92\) buffs \[\] primary 2/2 [^\n]*Weapon=Idle[^\n]*\n"
                + @"Lemurian: health 426/480 [^\n]* at \(0, 12.66, 22.05\) buffs \[No Gracex1[^\n]*\n"
                + @"hits: Lemurian 30 Utility, Lemurian 24 Utility\n", prints[2]);
        }

        // J21/J22: with the Utility charge spent no combo starts.
        [Fact]
        public void NoComboStartsWithoutAUtilityChargeOrIn202Mode()
        {
            Assert.Single(Regex.Matches(Lunge.Value, "UTILITY_QUEUED"));
            Assert.Single(Regex.Matches(Lunge.Value, "ENTER own SprintUtilityCombo"));
            string classic = Start.Run("set Mode/2.0.2 Mode = true\n" + Arena + JumpStrike + "step 10\nprint acolyte\n");
            Assert.DoesNotContain("UTILITY_QUEUED", classic);
            Assert.Contains("Weapon=BladeSling", classic);
        }

        // Issue 8: the stab's slash (the M1 swing at half scale) is spawned once in the stab.
        [Fact]
        public void LungeSpawnsTheStabSlashOnce()
        {
            string effects = Regex.Match(Lunge.Value, "effects: .*").Value;
            Assert.Single(Regex.Matches(effects, @"\+ BladeComboSwingEffect\(Clone\)[^+]*EffectData scale 0\.5\)"));
        }

        // J22: the catch deals 400% (48), marks and pulls the Lemurian, and gives an M1 charge.
        [Fact]
        public void VortexCatchesForFourHundredPercentAndPulls()
        {
            string output = Start.Run(Arena + "give acolyte ConvertHealingToAttackSpeed\nspawn Lemurian at 0 0 9\n" + JumpStrike + "step 30\nprint acolyte\nprint Lemurian\nprint hits\nprint model acolyte\n");
            Assert.Contains("ENTER own JumpUtilityCombo utilityStock=0", output);
            Assert.Contains("NO_GRACE Jump hit: +1 M1 stock", output);
            Assert.Matches(@"primary 2/2 cd 5.5 utility 0/1 [^\n]*Weapon=JumpUtilityCombo[^\n]*\n"
                + @"Lemurian: health 432/480 [^\n]* at \(0, 0.32, 9.32\) buffs \[No Gracex1[^\n]*\nhits: Lemurian 48 Utility\n", output);
            Assert.Contains("item displays [DisplayConvertHealingToAttackSpeed on head offset (0, -0, 0.5)]", output);
        }

        // Issue 20: a sprint press after the Lunge's cancel frame, with M1 held, ends it in a Sprint
        // Quickstrike; her item display stays on her head as the replica plays the Lunge.
        [Fact]
        public void SprintPressAfterTheCancelFrameGivesASprintQuickstrike()
        {
            string output = Start.Run(Arena + "give acolyte ConvertHealingToAttackSpeed\n" + SprintStrike + "step 40\nrelease sprint\nprint model acolyte\n"
                + "step 20\nhold primary\npress sprint\nstep 10\nprint acolyte\n");
            Assert.Contains("item displays [DisplayConvertHealingToAttackSpeed on head offset (0, 0, 0.5)]", output);
            Assert.Contains("UTILITY_CANCEL into SprintStrike", output);
            Assert.Contains("Weapon=BladeSprintStrike", output);
        }

        // J21/J22: a Sacrifice press from the cancel frame turns the Lunge into the dash and the
        // Vortex into the claw.
        [Fact]
        public void SacrificeFromTheCancelFrameGivesTheDashOrTheClaw()
        {
            string output = Start.Run(Arena + SprintStrike + "step 54\npress special\nstep 10\nprint acolyte\nstep 100\n"
                + "release sprint\nmove 0 0 0\nstep 300\n" + JumpStrike + "step 45\npress special\nstep 10\nprint acolyte\n");
            Assert.Matches(@"UTILITY_CANCEL into dash Sacrifice \(Sacrifice, frame 32\+\)[\s\S]*special 1/2 [^\n]*Weapon=SprintDashFinisher", output);
            Assert.Matches(@"UTILITY_CANCEL into claw Sacrifice \(Sacrifice, frame 22\+\)[\s\S]*Weapon=AerialClawFinisher", output);
        }

        // Issue 8: with no Sacrifice charge, an early and a late press are each tried once, then a
        // jump press with M1 held starts a Jump Quickstrike.
        [Fact]
        public void RefusedSacrificeIsTriedOncePerPressThenAJumpQuickstrike()
        {
            string output = Start.Run(Arena + "step 30\npress special\nstep 60\npress special\nstep 60\n" + JumpStrike
                + "step 25\npress special\nstep 3\npress jump\nstep 10\npress special\nhold primary\nstep 25\nprint acolyte\n");
            Assert.Equal(2, Regex.Matches(output, "UTILITY_SACRIFICE_REJECT reason=Special not ready").Count);
            Assert.Matches(@"UTILITY_CANCEL into JumpStrike frame=24.0[\s\S]*special 0/2 [^\n]*Weapon=BladeJumpStrike", output);
        }
    }
}
