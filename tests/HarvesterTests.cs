using Xunit;

namespace Tests
{
    /// <summary>
    /// The Anima Harvester form, reached the game's way: 7 Convictions invoke the Litany, the
    /// backpack activates for 2 s, then she is the Harvester until the Litany ends or she leaves
    /// early with the Harvester's special.
    /// </summary>
    public class HarvesterTests
    {
        const string Spawn = "load\nspawn acolyte at 0 0 0\nspawn Lemurian at 0 0 6 health 1000\nstep 2\n";
        // Both Sacrifice charges spent while the backpack activates (2 s).
        const string Sacrifices = "press special\nstep 40\npress special\nstep 40\npress special\nstep 40\n", Invoke = "souls acolyte 7\nstep 2\n" + Sacrifices;

        [Fact]
        public void EnteringResetsCooldownsAndLeavingRefundsSacrificeByBrand()
        {
            string output = Start.Run(Spawn + "press primary\nstep 40\npress special\nstep 50\nprint acolyte\n"
                + "souls acolyte 7\nstep 2\nprint acolyte\n" + Sacrifices + "step 180\npress special\nstep 2\nprint acolyte\n"
                + Invoke + "step 480\npress special\nstep 2\nprint acolyte\n"
                + Invoke + "step 725\nprint acolyte\n");
            Assert.Contains("primary 1/2 cd 5.5 utility 1/1 cd 5.5 special 1/2", output);
            Assert.Contains("primary 2/2 cd 5.5 utility 1/1 cd 5.5 special 2/2 cd 7 souls 0 Body=AcolyteCharacterMain Weapon=Idle Backpack=BackpackActivate", output);
            Assert.Matches(@"buffs \[\] .* special 0/2 .*Backpack=Return", output);
            Assert.Matches(@"\(pink\)x1 \(1 timed.* special 1/2 .*Backpack=Return", output);
            Assert.Matches(@"sowx1 \(1 timed.* special 2/2 .*Backpack=Return", output);
        }

        [Fact]
        public void HarvesterHasArmor60RecoversFromDamageDealtAndTheLitanyLasts12s()
        {
            string output = Start.Run(Spawn + "souls acolyte 7\nstep 122\nprint acolyte\n"
                + "damage acolyte 60\npress primary\nstep 5\nprint acolyte\nstep 705\nprint acolyte\nstep 15\nprint acolyte\n");
            Assert.Contains("armor 60 move 7 attack speed 1 at (0, 0, 0) buffs [] primary 1/1 cd 0 utility 1/1 cd 6 special 1/1 cd 0 souls 0 Harvester form, litany left 11.98 s", output);
            // 7.5% of the 30 (60 on a crit) the slash dealt.
            Assert.Matches(@"recoverable (2\.25|4\.5) armor 60 .*Harvester form", output);
            Assert.Contains("Harvester form, litany left 0.15 s", output);
            Assert.Matches(@"armor 20 .*Backpack=Return", output);
        }

        [Fact]
        public void HarvesterAttacksDealTheirDamageOnlyInFormAndTheSlashDoesNotExecute()
        {
            string output = Start.Run(Spawn + "spawn Beetle at 0 0 3 health 36\nsouls acolyte 7\nstep 123\n"
                + "press primary\nstep 10\nprint hits\nprint Beetle\nstep 30\n"
                + "press utility\nstep 20\npress utility\nstep 20\nprint hits\n"
                + "step 600\npress utility\nstep 80\npress utility\nstep 30\nprint hits\n");
            // 250% of 12; left at 6 of 36 health, below the execute line, it lives.
            Assert.Matches(@"hits: Beetle 30 Primary(\n| crit)", output);
            Assert.Matches(@"Beetle: health 6/36|Beetle 30 Primary crit", output);
            // Soul Storm 200%, reactivated 500%.
            Assert.Matches(@"hits: Beetle 24 Utility( crit)? killed, Lemurian 24 Utility( crit)?, Lemurian 60 Utility", output);
            // A storm across the end of the Litany: the souls fired after it are back to 150%, its reactivation to 400%.
            Assert.Matches(@"Lemurian 24 Utility( crit)?, Lemurian 18 Utility.*, Lemurian 48 Utility", output);
        }

        [Fact]
        public void BrandComesAtHalfAndNearTheEndOfTheLitanyThenSpeedsAndRecovers()
        {
            string output = Start.Run(Spawn + "damage acolyte 30\nsouls acolyte 7\nstep 477\nprint acolyte\nstep 10\nprint acolyte\n"
                + "step 120\npress special\nstep 2\nprint acolyte\ndamage acolyte 30\nstep 60\nprint acolyte\n"
                + "souls acolyte 7\nstep 806\nprint acolyte\nstep 10\nprint acolyte\nstep 40\nprint acolyte\ndamage acolyte 30\nstep 60\nprint acolyte\n"
                + "unload\nstep 60\nprint acolyte\n");
            Assert.Contains("recoverable 0 armor 60 move 7 attack speed 1 at (0, 0, 0) buffs [] primary 1/1 cd 0 utility 1/1 cd 6 special 1/1 cd 0 souls 0 Harvester form, litany left 6.07 s", output);
            Assert.Contains("move 7.7 attack speed 1 at (0, 0, 0) buffs [Reap what you sow (pink)x1] primary 1/1 cd 0 utility 1/1 cd 6 special 1/1 cd 0 souls 0 Harvester form, litany left 5.9 s", output);
            Assert.Contains("Reap what you sow (pink)x1] primary 1/1 cd 0 utility 1/1 cd 6 special 1/1 cd 0 souls 0 Harvester form, litany left 0.58 s", output);
            Assert.Contains("Reap what you sowx1] primary 1/1 cd 0 utility 1/1 cd 6 special 1/1 cd 0 souls 0 Harvester form, litany left 0.42 s", output);
            // Pink after leaving at 8 s: 24 s, +10% speed, 20% of the 25 taken held as recoverable health.
            Assert.Contains("move 7.7 attack speed 1 at (0, 0, 0) buffs [Reap what you sow (pink)x1 (1 timed, longest 23.98 s)]", output);
            Assert.Contains("recoverable 5 armor 20 move 7.7 attack speed 1 at (0, 0, 0) buffs [Reap what you sow (pink)x1 (1 timed, longest 22.98 s)]", output);
            // Red after a full Litany: 38 s, +20% speed, 40%.
            Assert.Matches(@"armor 20 move 8\.4 attack speed 1 at \(0, 0, 0\) buffs \[Reap what you sowx1 \(1 timed, longest 37\.\d+ s\)\]", output);
            Assert.Contains("recoverable 10 armor 20 move 8.4", output);
            // Once the plug-in is gone, the Brand holds the recoverable health no longer.
            Assert.Matches(@"plug-in destroyed\nacolyte: health [\d.]+/110 recoverable 4\.41 ", output);
        }

        [Fact]
        public void BrandedSkillHitsHealFromRecoverableHealth()
        {
            string output = Start.Run(Spawn + "souls acolyte 7\nstep 602\npress special\nstep 2\ndamage acolyte 60\npress special\nstep 60\nprint acolyte\n"
                + "souls acolyte 7\nstep 850\ndamage acolyte 12\npress special\nstep 60\nprint acolyte\npress special\nstep 60\nprint acolyte\n");
            // Sacrifice deals 60 (120 on a crit). Pink: 3.25% of it out of the 10 recoverable.
            Assert.Matches(@"recoverable (8\.05|6\.1) armor 20 move 7\.7", output);
            // Red: 6.5% out of the 4 recoverable, then no more than the 0.1 left.
            Assert.Matches(@"recoverable (0\.1|0) armor 20 move 8\.4", output);
            Assert.Matches(@"recoverable 0 armor 20 move 8\.4 .* special 0/2", output);
        }
    }
}
