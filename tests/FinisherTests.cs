using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The contextual Special: Quickstrike + Sacrifice gives the claw or the dash.</summary>
    public class FinisherTests
    {
        const string Arena = "set Debug/Detailed Logging = true\nload\nspawn acolyte at 0 0 0\n";
        const string JumpStrike = "step 30\npress jump\nstep 10\npress primary\n";
        const string SprintStrike = "step 30\nmove 0 0 1\nhold sprint\nstep 5\npress primary\n";

        // Special pressed early in the Jump Quickstrike; a Lemurian inside the claw's boxes, a
        // Beetle outside them.
        static readonly Lazy<string> Claw = new Lazy<string>(() => Start.Run(Arena.Replace("load\n", "load\nprint catalog\n")
            + "spawn Lemurian at 0 0 8\nspawn Beetle at 0 0 40\nstep 1\ndamage acolyte 50\n"
            + JumpStrike + "step 5\npress special\nstep 10\nprint acolyte\nstep 65\nprint acolyte\nprint Lemurian\nprint Beetle\n"
            + "step 400\nprint acolyte\nstep 60\nprint acolyte\n"));

        // A dash along the aim through one Lemurian.
        static readonly Lazy<string> Dash = new Lazy<string>(() => Start.Run(Arena
            + "spawn Lemurian at 0 0 12\n" + SprintStrike + "step 20\nprint acolyte\npress special\nstep 22\n"
            + "damage acolyte 30\nstep 30\nprint acolyte\nstep 15\nprint Lemurian\nstep 120\nprint Lemurian\n"));

        // J16: the press is captured early in the strike, the claw is queued at final recovery
        // with the charge reserved (not spent), and paid on entry (1.08 s); the 7 s recharge is
        // held while it plays (to 1.95 s): one charge at 8.7 s, two at 9.7 s.
        [Fact]
        public void SpecialDuringJumpStrikeQueuesTheClawAtFinalRecovery()
        {
            string output = Claw.Value;
            Assert.Matches(@"RQS_CAPTURE seq=1 phase=0/3[\s\S]*WINDOW_OPEN finalPhase=3/3[\s\S]*QUEUED seq=1 from=EntityStates.Acolyte.Weapon.BladeJumpStrike stock=2", output);
            Assert.Contains("special 2/2 cd 7 souls 0 Body=AcolyteCharacterMain Weapon=BladeJumpStrike", output);
            Assert.DoesNotContain("AimSacrifice", output);
            string[] late = Regex.Split(output, "acolyte: health ");
            Assert.Contains("special 1/2", late[3]);
            Assert.Contains("special 2/2", late[4]);
        }

        // J17: 800% (96) once on the enemy inside the boxes, none outside, 30% of it healed,
        // one Conviction.
        [Fact]
        public void ClawHitsInsideItsBoxesOnceHealsAndGivesAConviction()
        {
            string output = Claw.Value;
            Assert.Contains("Lemurian: health 384/480", output);
            Assert.Contains("Beetle: health 480/480", output);
            Assert.Single(Regex.Matches(output, "CLAW_HIT_ACCEPTED baseDamage=96 healFraction=0.3"));
            Assert.Contains("acolyte: health 99.13/110", output);
            Assert.Contains("souls 1 Body=AcolyteCharacterMain Weapon=Idle", output);
        }

        // J16: a Special held since before the strike (it started a Sacrifice) is never
        // captured; with no charge left a fresh press is refused and nothing starts.
        [Fact]
        public void HeldPressOrNoChargeStartsNothing()
        {
            string output = Start.Run(Arena + "step 30\nhold special\nstep 60\n"
                + JumpStrike + "step 150\nprint acolyte\nrelease special\nstep 1\npress special\nstep 60\n" + JumpStrike
                + "step 10\npress special\nstep 80\nprint acolyte\n");
            Assert.Contains("RQS_START seq=1 kind=rising heldAtEntry=True", output);
            Assert.Contains("RQS_REJECT seq=2 reason=Special unavailable spent=0 stock=0/2", output);
            Assert.DoesNotContain("ClawFinisher", output);
            Assert.Matches(@"special 1/2[\s\S]*special 0/2", output);
        }

        // J17 and the replica: landing on terrain ends the claw before its swipe; the fade
        // restores her model.
        [Fact]
        public void LandingEndsTheClaw()
        {
            string output = Start.Run(Arena + "spawn Lemurian at 3 0 4\nterrain 0 3.4 8.95 10 6.8 9.5\n" + JumpStrike
                + "step 20\npress special\nstep 5\nprint model acolyte\nstep 10\nprint acolyte\nstep 10\nprint model acolyte\nprint Lemurian\n");
            Assert.Contains("model: native renderers shown 0/3 copies 1", output);
            Assert.Contains("model: native renderers shown 3/3 copies 0", output);
            Assert.DoesNotContain("CLAW_HIT", output);
        }

        // J17: echo form adds a half-damage echo hit (48) and makes it two Convictions.
        [Fact]
        public void EchoFormAddsAHalfDamageEchoHit()
        {
            string output = Start.Run(Arena + "spawn Lemurian at 0 0 8\necho acolyte on\n" + JumpStrike
                + "step 20\npress special\nstep 60\nprint acolyte\nprint Lemurian\n");
            Assert.Contains("CLAW_ECHO_HIT damage=48", output);
            Assert.Contains("Lemurian: health 336/480", output);
            Assert.Contains("souls 2 echo form", output);
        }

        // J18: 30 m along the aim, through the Lemurian, hits on her rejected meanwhile.
        [Fact]
        public void DashCrossesThirtyMetresThroughAnEnemyUntouchable()
        {
            string output = Dash.Value;
            Assert.Contains("> hit on acolyte rejected", output);
            Assert.Matches(@"acolyte: health 110/110 .* at \(0, [\d.]+, 39.08\) .*Weapon=SprintDashFinisher", output);
        }

        // J18: at attack speed 1.5 (50 Grace stacks) the window's ticks fall unevenly; the dash
        // still covers its 30 m, and a Lemurian at its end is tagged and popped.
        [Fact]
        public void DashCoversItsDistanceAtANonWholeAttackSpeed()
        {
            string grace = string.Concat(Enumerable.Repeat("buff acolyte bdAcoStealBackHealthBuff\n", 50));
            string output = Start.Run(Arena + grace + "spawn Lemurian at 0 0 40\n" + SprintStrike.Replace("step 30", "step 33") + "step 20\npress special\nstep 90\n");
            Assert.Contains("travelled=30 ", output);
            Assert.Contains("DASH_POP tags=1 live=1 coefficient=12 popped=1", output);
        }

        // J19 and J20: one tagged enemy is popped for 1200% (144), rooted, then slashed nine times
        // at 40% (4.8) and once at 440% (52.8).
        [Fact]
        public void DashPopsASingleEnemyThenTheFlurrySlashesIt()
        {
            string output = Dash.Value;
            Assert.Contains("DASH_POP tags=1 live=1 coefficient=12 popped=1", output);
            Assert.Contains("DASH_FLURRY complete slashes=10", output);
            Assert.Matches(@"Lemurian: health 336/480 .* buffs \[bdEntanglex1", output);
            Assert.Contains("Lemurian: health 240/480", output);
        }

        // J19: three enemies in the path take 800% each (12 - 2 x 2) and no flurry; the one
        // beside the path none. The heal is 20% + 2 x 7.5% + 15% (one expunged) of the 20
        // recoverable health her Brand left.
        [Fact]
        public void DashPopsSeveralEnemiesWithoutFlurry()
        {
            string output = Start.Run(Arena + "spawn Lemurian at 0 0 10\nspawn Beetle at 1.5 0 14\n"
                + "spawn Wisp at -1.5 0 18\nspawn Golem at 5 0 16\nbuff acolyte Reap what you sow 30\n"
                + "buff Beetle No Grace 5\nstep 1\ndamage acolyte 60\n" + SprintStrike + "step 20\nprint acolyte\npress special\nstep 90\n"
                + "print Lemurian\nprint Beetle\nprint Wisp\nprint Golem\nprint acolyte\n");
            Assert.Contains("recoverable 20 ", output);
            Assert.Contains("DASH_POP tags=3 live=3 coefficient=8 popped=3 expunged=1 kills=0 single=False echo=False heal=10", output);
            Assert.Equal(3, Regex.Matches(output, "health 384/480").Count);
            Assert.Contains("Golem: health 480/480", output);
            Assert.DoesNotContain("DASH_FLURRY", output);
        }

        // Issue 4: the claw and the dash show a replica in place of her hidden model, her item
        // display follows its bones (half a metre ahead, with the replica), and both restore her
        // model after their exit blend. The dash tags no one, so nothing is popped.
        [Fact]
        public void FinishersShowAReplicaAndRestoreHerModel()
        {
            string output = Start.Run(Arena + "give acolyte NovaOnHeal\n" + JumpStrike + "step 20\npress special\nstep 10\n"
                + "print model acolyte\nstep 55\nprint model acolyte\nstep 120\n" + SprintStrike + "step 20\npress special\nstep 20\n"
                + "print model acolyte\nstep 60\nprint model acolyte\n");
            string[] models = Regex.Split(output, "model: ");
            Assert.Equal(5, models.Length);
            Assert.Contains("VISUAL_REPLICA bones=14 hiddenRenderers=3", output);
            foreach (int shown in new[] { 1, 3 })
                Assert.Matches(@"^native renderers shown 0/3 copies 1 item displays \[DisplayNovaOnHeal on head offset \(0, -?0, 0.5\)", models[shown]);
            foreach (int restored in new[] { 2, 4 })
                Assert.StartsWith("native renderers shown 3/3 copies 0 item displays [DisplayNovaOnHeal on head offset (0, 0, 0)]", models[restored]);
            Assert.DoesNotContain("DASH_POP", output);
        }

        // J26: the finisher and combo states and the No Grace and Brand buffs are catalogued once
        // the game's content loads; a plug-in loaded after the content has its finisher refused,
        // with no charge spent and no Sacrifice instead.
        [Fact]
        public void StatesAndBuffsAreCataloguedAndAnUncataloguedFinisherIsRefused()
        {
            foreach (string entry in new[] { "AerialClawFinisher", "SprintDashFinisher", "SprintUtilityCombo", "JumpUtilityCombo",
                "No Grace", "Reap what you sow (pink)", "Reap what you sow" })
                Assert.Matches(Regex.Escape(entry) + @"=\d", Claw.Value);
            string late = Start.Run(Arena.Replace("load\n", "load late\nprint catalog\n") + "spawn Lemurian at 0 0 8\n"
                + JumpStrike + "step 5\npress special\nstep 80\nprint acolyte\nprint Lemurian\n");
            Assert.Contains("AerialClawFinisher=-1", late);
            Assert.Contains("QUEUE_REJECT seq=1 reason=finisher not catalogued spent=0", late);
            Assert.Contains("special 2/2", late);
            Assert.DoesNotContain("AimSacrifice", late);
        }
    }
}
