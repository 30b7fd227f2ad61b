using Xunit;

namespace Tests
{
    public class SacrificeTests
    {
        const string Arena = "load\nspawn acolyte at 0 0 0\nspawn Lemurian at 0 0 6 health 300\nstep 5\n";

        // J7: the orb deals the configured % of her damage (12), sprint survives the cast, and 10%
        // of the damage dealt heals her (regen adds 0.5 over the 30 frames).
        [Fact]
        public void SacrificeDealsTheSettingKeepsSprintAndHealsATenth()
        {
            string output = Start.Run(Arena + "damage acolyte 50\npress sprint\nstep 2\nprint acolyte\n"
                + "press special\nstep 30\nprint acolyte\nprint Lemurian\n");
            Assert.Contains("acolyte: health 68.37/110 recoverable 0 armor 20 move 10.15", output);
            Assert.Contains("Lemurian: health 240/300", output);
            Assert.Contains("acolyte: health 74.87/110 recoverable 0 armor 20 move 10.15", output);
        }

        // J8: hits are rejected only while the dash travels to the thrown weapon, for both the
        // blade (BladeDash) and the javelin (JavelinDash, a BladeDash).
        [Theory]
        [InlineData("", "BladeSling", "BladeDash")]
        [InlineData("skill acolyte utility utilityAlt\n", "ThrowJavelin", "JavelinDash")]
        public void UtilityDashRejectsHitsOnlyWhileTravelling(string loadout, string throwing, string dash)
        {
            string output = Start.Run("load\nspawn acolyte at 0 0 0\nstep 5\n" + loadout + "press utility\nstep 10\nprint acolyte\ndamage acolyte 10\n"
                + "step 30\nprint acolyte\ndamage acolyte 10\nstep 60\nprint acolyte\ndamage acolyte 10\n");
            string[] hits = System.Text.RegularExpressions.Regex.Split(output, "> hit on acolyte ");
            Assert.Equal(4, hits.Length);
            Assert.Contains("Weapon=" + throwing, hits[0]);
            Assert.StartsWith("taken", hits[1]);
            Assert.Contains("Body=" + dash, hits[1]);
            Assert.StartsWith("rejected", hits[2]);
            Assert.Contains("Body=AcolyteCharacterMain", hits[2]);
            Assert.StartsWith("taken", hits[3]);
        }

        // J12: regen keeps one untimed stack; the Sacrifice heal (6 = 5.5% of 110) adds three
        // timed ones (the native behaviour would add 5 more for the 6 recoverable health). In
        // 2.0.2 Mode their timers hold while recoverable health lasts, so they outlive the default.
        [Theory]
        [InlineData("", "buffs [bdAcoStealBackHealthBuffx1]")]
        [InlineData("set Mode/2.0.2 Mode = true\n", "buffs [bdAcoStealBackHealthBuffx4 (3 timed, longest 1.01 s)]")]
        public void GraceTurnsHealsIntoStacksAndHoldsThemIn202(string mode, string late)
        {
            string output = Start.Run(mode + Arena.Replace("step 5", "give acolyte StealBackHealth\nstep 5")
                + "print acolyte\ndamage acolyte 60\npress special\nstep 58\nprint acolyte\nstep 60\nprint acolyte\n");
            Assert.Contains("attack speed 1.01 at (0, 0, 0) buffs [bdAcoStealBackHealthBuffx1]", output);
            Assert.Contains("attack speed 1.04 at (0, 0, 0) buffs [bdAcoStealBackHealthBuffx4 (3 timed, longest", output);
            Assert.Contains(late, output.Substring(output.LastIndexOf("acolyte: health")));
        }
    }
}
