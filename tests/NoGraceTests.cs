using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>No Grace (marked enemies expunged by the claw, Sacrifice and the dash) and N'kuhana.</summary>
    public class NoGraceTests
    {
        const string Arena = "set Debug/Detailed Logging = true\nload\nspawn acolyte at 0 0 0\n";
        const string JumpStrike = "step 30\npress jump\nstep 10\npress primary\nstep 20\npress special\n";
        // Blade Sling spends her Utility charge and lands her at (0, 0, 18.47); a Lemurian, marked
        // for 5 s, is then placed ahead of her.
        const string Marked = Arena + "step 5\npress utility\nstep 150\nspawn Lemurian at 0 0 26.5 health 1000\nbuff Lemurian No Grace 5\nstep 1\nprint Lemurian\n";

        static string Green(string hit) => hit + " colour RGBA(0.160, 0.620, 0.200, 1.000)";

        // J14: the claw expunges the mark: the Lemurian can't heal for 6 s, her Utility charge
        // comes back, 45% of the 96 heals her (14.4 more than 30%) and the number is green. In
        // 2.0.2 Mode the mark stays and none of it happens.
        [Fact]
        public void ClawExpungesAMarkedEnemyExceptIn202()
        {
            string claw = "damage acolyte 80\n" + JumpStrike + "step 60\nprint acolyte\nprint Lemurian\nprint hits\n";
            string on = Start.Run(Marked + claw), off = Start.Run("set Mode/2.0.2 Mode = true\n" + Marked + claw);
            foreach (string output in new[] { on, off })
                Assert.Contains("Lemurian: health 1000/1000 recoverable 0 armor 0 move 7 attack speed 1 at (0, 0, 26.5) buffs [No Gracex1 (1 timed, longest 4.98 s)]", output);
            Assert.Contains("NO_GRACE claw expunge: +1 Utility stock", on);
            Assert.Matches(@"acolyte: health 88.53/110 .* utility 1/1 ", on);
            Assert.Matches(@"Lemurian: health 904/1000 .* buffs \[bdHealingDisabledx1 \(1 timed, longest 5.48 s\)\]", on);
            Assert.Contains("hits: Acolyte 80, " + Green("Lemurian 96 Special"), on);
            Assert.Matches(@"acolyte: health 74.13/110 .* utility 0/1 ", off);
            Assert.Matches(@"Lemurian: health 904/1000 .* buffs \[No Gracex1 \(1 timed, longest 2.98 s\)\]", off);
            Assert.Contains("hits: Acolyte 80, Lemurian 96 Special\n", off);
        }

        // J14: a Sacrifice hit expunges too (Utility charge back, no healing, green), and so does
        // a dash pop on the mark given again.
        [Fact]
        public void SacrificeAndDashPopExpungeTheMark()
        {
            string output = Start.Run(Marked.Replace("26.5", "31") + "press special\nstep 45\nprint acolyte\nprint Lemurian\nprint hits\n"
                + "buff Lemurian No Grace 5\nmove 0 0 1\nhold sprint\nstep 5\npress primary\nstep 20\npress special\nstep 90\nprint Lemurian\nprint hits\n");
            Assert.Matches(@"acolyte: health .* utility 1/1 .* special 1/2", output);
            Assert.Contains("hits: " + Green("Lemurian 60 Special") + "\n", output);
            Assert.Contains("DASH_POP tags=1 live=1 coefficient=12 popped=1 expunged=1", output);
            Assert.Contains("hits: " + Green("Lemurian 144 Special") + ", Lemurian 4.8 Special", output);
            foreach (Match lemurian in Regex.Matches(output, "Lemurian: health (940|791.2)/1000 .*"))
                Assert.Matches(@"buffs \[bdHealingDisabledx1 \(1 timed, longest 5.\d+ s\)(, bdEntanglex1[^\]]*)?\]", lemurian.Value);
        }

        // J14: with her Utility spent, a dash popping two marked enemies gives one charge back
        // (not two); popping unmarked ones gives none.
        [Fact]
        public void DashPopExpungingGivesOneUtilityCharge()
        {
            string dash = Arena + "step 5\npress utility\nstep 150\nspawn Lemurian at 0 0 26.5 health 1000\nspawn Beetle at 1 0 30 health 1000\n"
                + "MARKS" + "move 0 0 1\nhold sprint\nstep 5\npress primary\nstep 20\npress special\nstep 90\nprint acolyte\n";
            string marked = Start.Run(dash.Replace("MARKS", "buff Lemurian No Grace 5\nbuff Beetle No Grace 5\n")), unmarked = Start.Run(dash.Replace("MARKS", ""));
            Assert.Contains("popped=2 expunged=2", marked);
            Assert.Single(Regex.Matches(marked, "NO_GRACE dash pop expunge: \\+1 Utility stock"));
            Assert.Matches(@"acolyte: health .* utility 1/1 ", marked);
            Assert.Contains("popped=2 expunged=0", unmarked);
            Assert.Matches(@"acolyte: health .* utility 0/1 ", unmarked);
        }

        // J15: her glow is red with N'kuhana's Opinion, pink with the pink Brand, none without
        // either; picking the item up bursts (with a sound) only more than 1 s after she spawned.
        [Fact]
        public void NkuhanaGlowsRedOrPinkAndBurstsOnALatePickup()
        {
            string output = Start.Run(Arena + "give acolyte NovaOnHeal\nstep 15\nprint acolyte\ngive acolyte NovaOnHeal -1\n"
                + "buff acolyte Reap what you sow (pink) 2\nstep 60\nprint acolyte\ngive acolyte NovaOnHeal\nprint sounds\nprint acolyte\n"
                + "give acolyte NovaOnHeal -1\nstep 120\nprint acolyte\n");
            string[] prints = Regex.Split(output, "acolyte: health ");
            string[] lines = Array.ConvertAll(prints, p => p.Split('\n')[0]);
            Assert.Equal(5, prints.Length);
            const string Red = "light RGBA(1.000, 0.120, 0.080, 1.000) range 6 intensity 2.2", Pink = "light RGBA(1.000, 0.450, 0.700, 1.000) range 6 intensity 2.2";
            Assert.EndsWith(Red, lines[1]);
            Assert.EndsWith(Pink, lines[2]);
            Assert.EndsWith(Red, lines[3]);
            Assert.DoesNotContain("light", lines[4]);
            Assert.Single(Regex.Matches(output, "NKUHANA picked up by ACOLYTE_BODY_NAME"));
            Assert.Single(Regex.Matches(output, "IMPACT_DISPATCH prefab=AcoSacrificeImpactVFX"));
            Assert.Matches(@"NKUHANA picked up[\s\S]*sounds: Play_acolyte_Sacrifice_Crush", prints[2]);
        }

        // J15 and J20: with N'kuhana the claw extracts the Lemurian's soul 0.5 s after the hit,
        // and the dash flurry slashes twice as often (20).
        [Fact]
        public void NkuhanaClawExtractsASoulAndTheFlurryDoubles()
        {
            string claw = Start.Run(Arena + "spawn Lemurian at 0 0 8\ngive acolyte NovaOnHeal\n" + JumpStrike + "step 70\nprint acolyte\n");
            double hit = At(claw, "CLAW_HIT_ACCEPTED"), soul = At(claw, "NKUHANA claw extracted soul from LemurianBody");
            Assert.InRange(soul - hit, 0.49, 0.51);
            Assert.Contains("souls 1 extracted souls [Lemurian owned inheriting 261]", claw);
            string dash = Start.Run(Arena + "give acolyte NovaOnHeal\nspawn Lemurian at 0 0 12 health 2000\n"
                + "step 30\nmove 0 0 1\nhold sprint\nstep 5\npress primary\nstep 20\npress special\nstep 230\n");
            Assert.Contains("DASH_FLURRY complete slashes=20", dash);
        }

        static double At(string output, string line) => double.Parse(Regex.Match(output, @"fixedTime=([\d.]+) " + Regex.Escape(line)).Groups[1].Value, CultureInfo.InvariantCulture);
    }
}
