using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>What the finishers show and play: effects, tints, sounds, the replica.</summary>
    public class PresentationTests
    {
        const string Arena = "set Debug/Detailed Logging = true\nload\nspawn acolyte at 0 0 0\n";
        const string JumpStrike = "step 30\npress jump\nstep 10\npress primary\nstep 20\n";
        const string SprintStrike = "step 30\nmove 0 0 1\nhold sprint\nstep 5\npress primary\nstep 20\n";
        const string Flush = "print sounds\nprint effects\n";

        static void InOrder(string text, params string[] parts) =>
            Assert.Matches(string.Join(@"[\s\S]*", System.Array.ConvertAll(parts, Regex.Escape)), text);

        // J23: with N'kuhana the claw shows its cast ring, hand glow and halos on the replica, red
        // slash trails and a red impact burst, with its windup, swipe and impact sounds; the dash
        // its startup flash, intro and loop, its sound, a red pop and red flurry slashes; both
        // give her model back after. A Lunge shows its hop, swing and travel effects.
        [Fact]
        public void FinishersShowTheirEffectsAndSoundsTintedRedWithNkuhana()
        {
            string claw = Start.Run(Arena + "give acolyte NovaOnHeal\nspawn Lemurian at 0 0 8\n" + JumpStrike + Flush
                + "press special\nstep 80\n" + Flush);
            InOrder(claw, "sounds: Play_Champ_Reaper_Primary_Windup (DLC4_Champions, gain 0.65), Play_Champ_Reaper_Primary_Projectile",
                "Play_acrid_m1_hit (char_Croco, gain 1.4), Play_acolyte_Sacrifice_Crush (DLC4_Acolyte, gain 0.7875), Play_Char_Acolyte_BladeSliceLeft (DLC4_Acolyte, gain 0.8)",
                "effects: - model mdlAcolyte ", "+ ACS isolated Javelin cast ring (3 particle systems) green", "+ model mdlAcolyte(Clone)",
                "+ ACS steady palm and finger halo (4 particle systems)", "+ right_arm glow green", "- ACS isolated Javelin cast ring after 0.33 s",
                "+ ACS accepted-hit isolated Sacrifice impact (3 particle systems) red", "+ ACS attack-frame slash footprint 0 (4 particle systems) green/red/white",
                "- right_arm glow", "- model mdlAcolyte(Clone)", "+ model mdlAcolyte");

            string dash = Start.Run(Arena + "give acolyte NovaOnHeal\nspawn Lemurian at 0 0 12\n" + SprintStrike + Flush
                + "press special\nstep 150\n" + Flush);
            InOrder(dash, "sounds: Play_Champ_Reaper_Primary_Windup (DLC4_Champions), Play_Char_Acolyte_Utility_BladeDash (DLC4_Acolyte), Play_gravekeeper_attack2_shoot",
                "effects: - model mdlAcolyte ", "+ MuzzleflashBladeSling(Clone) (3 particle systems) green at (0, 2.08, 8.98) spawned by EffectManager",
                "+ BladeDashIntroEffect(Clone)", "+ BladeDashLoopEffect(Clone)", "- BladeDashLoopEffect(Clone) after 0.17 s",
                "+ ACS accepted-hit isolated Sacrifice impact (3 particle systems) red", "+ model mdlAcolyte,",
                "+ BladeComboSwingEffect (red)(Clone) (4 particle systems) green/red/white");

            string lunge = Start.Run(Arena + "spawn Lemurian at 0 0 6\n" + SprintStrike.Replace("step 20\n", "step 10\n") + Flush
                + "press utility\nstep 60\n" + Flush);
            InOrder(lunge, "ENTER own SprintUtilityCombo", "- model mdlAcolyte after", "+ SprintHopEffect(Clone)",
                "+ BladeComboSwingEffect(Clone)", "+ BladeDashLoopEffect(Clone)");
        }

        // Issue 7: with the pink Brand every flurry slash is a pink copy of one template, kept
        // while the plug-in lives and destroyed with it.
        [Fact]
        public void PinkFlurrySlashesAreCopiesOfOneTemplateThatClearDestroys()
        {
            string output = Start.Run(Arena + "buff acolyte Reap what you sow (pink) 30\nspawn Lemurian at 0 0 12\n" + SprintStrike
                + "press special\nstep 400\nprint effects\nprint objects (pink)\nunload\nprint objects (pink)\n");
            Assert.True(Regex.Matches(output, Regex.Escape("+ BladeComboSwingEffect (pink)(Clone) (4 particle systems) green/pink/white")).Count >= 10);
            Assert.Contains("objects: BladeComboSwingEffect (pink) (inactive under ACS red effect templates)\n", output);
            Assert.Matches(@"> plug-in destroyed\nobjects: \n", output);
        }
    }
}
