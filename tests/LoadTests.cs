/*
 * Runs whole scenarios through Start.Run and checks the printed text. A plain load spawns an
 * Acolyte and a Lemurian, then reports the plug-in's patch count before and after the end command.
 * A scene change must keep the run going. Deleting one bundle file from a copied program folder
 * must either disable the plug-in or only warn. Each test builds on the shared Spawn scenario,
 * edited either by string replacement or by a prepare callback that deletes a file before the
 * program starts.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class LoadTests
    {
        /// <summary>
        /// The shared base scenario loads, spawns an Acolyte at the origin and a Lemurian 6 units
        /// ahead with health 300, runs 30 steps, then prints both units and the plug-in state.
        /// Tests append commands to it or Replace parts of it.
        /// </summary>
        const string Spawn = "load\nspawn acolyte at 0 0 0\nspawn Lemurian at 0 0 6 health 300\nstep 30\nprint acolyte\nprint Lemurian\nprint plugin\n";

        [Fact]
        public void LoadsReadySpawnsAndUndoesPatchesAtTheEnd()
        {
            string output = Start.Run(Spawn + "end\n");
            Assert.Contains("[ACS] Acolyte Rebalance 1.4.0 ready (multiplayer=True)", output);
            Assert.Contains("acolyte: health 110/110", output);
            Assert.Contains("Lemurian: health 300/300", output);
            // The character class accepts any count whose first digit is 1 to 9, so 1, 7 or 12 all
            // pass, but 0 does not.
            Assert.Matches(@"plug-in enabled=True patched methods=[1-9]", output);
            Assert.Contains("patched methods after the end: 0", output);
        }

        // A scene change keeps the run: an Acolyte spawned after it stands on the new ground and
        // her claw hits.
        [Fact]
        public void AfterASceneChangeANewAcolyteStandsAndClaws()
        {
            // The first Replace puts a second Acolyte, ten steps and a switch to stage2 right
            // after load. The second turns the Lemurian's spawn into "at 0 0 8" with no health
            // override. That is why the last assertion expects a maximum of 480 rather than 300.
            string output = Start.Run(Spawn.Replace("load\n", "load\nspawn acolyte at 0 0 0\nstep 10\nscene stage2\n").Replace("6 health 300", "8")
                + "press jump\nstep 10\npress primary\nstep 5\npress special\nstep 70\nprint Lemurian\n");
            Assert.Matches(@"acolyte: health 110/110 .* at \(0, 0, 0\)", output);
            Assert.Contains("plug-in enabled=True", output);
            // 384 of 480 means the jump, primary and special presses after the scene change took
            // 96 health off the Lemurian.
            Assert.Contains("Lemurian: health 384/480", output);
        }

        [Fact]
        public void MissingClawBundleDisablesThePlugInAndUndoesItsPatches()
        {
            // The callback runs on a private copy of the built program, so the deleted bundle file
            // is missing only for this run and the shared build stays whole.
            string output = Start.Run(Spawn, folder => File.Delete(Path.Combine(folder, "acolyte-animation-test")));
            Assert.DoesNotContain("ready (multiplayer", output);
            Assert.Contains("[Error: Acolyte Rebalance]", output);
            Assert.Contains("plug-in enabled=False patched methods=0", output);
        }

        [Fact]
        public void MissingDashClipTurnsOffOnlyTheDash()
        {
            // Only the dash clip's file is removed here, so the run must warn but still report
            // ready, unlike the claw bundle case above.
            string output = Start.Run(Spawn, folder => File.Delete(Path.Combine(folder, "acolyte-sprint-special")));
            Assert.Contains("[Warning: Acolyte Rebalance]", output);
            Assert.Contains("ready (multiplayer=True)", output);
        }
    }
}
