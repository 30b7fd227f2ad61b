using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Two starts over 127.0.0.1: one hosts, the other joins; each plays its own Acolyte.</summary>
    public class MultiplayerTests
    {
        const string Host = "set Debug/Detailed Logging = true\nload\nspawn acolyte at 0 0 0\n";
        const string Join = "set Debug/Detailed Logging = true\nload\njoin {port} at 10 0 0\n";
        const string Claw = "step 30\npress jump\nstep 10\npress primary\nstep 5\npress special\n";
        const string Dash = "step 30\nmove 0 0 1\nhold sprint\nstep 5\npress primary\nstep 20\npress special\n";

        // The joined player claws a Lemurian (hit at frame 90), then reports two hits the plug-in
        // would not: one on a Beetle 52 m from her, one for the host's Acolyte.
        static readonly Lazy<(string host, string client)> ClientClaw = new Lazy<(string, string)>(() => Start.RunTwo(
            Host + "spawn Lemurian at 10 0 8\nspawn Beetle at 10 0 60\nhost {port}\nstep 130\nprint Lemurian\nprint Beetle\nprint ally\nprint hits\n",
            Join + Claw + "step 70\nreport claw acolyte Beetle\nreport claw ally Lemurian\nstep 15\nprint Lemurian\n"));

        // The host claws a Lemurian while the joined player watches.
        static readonly Lazy<(string host, string client)> HostClaw = new Lazy<(string, string)>(() => Start.RunTwo(
            Host + "spawn Lemurian at 0 0 8\nhost {port}\n" + Claw + "step 120\n",
            Join + "step 75\nprint model ally\nprint sounds\nstep 90\nprint model ally\nprint sounds\n"));

        // J24: the joined player's claw hit goes to the host, which applies 800% (96) and a
        // Conviction; her health follows on the client. Out of reach (45 m) or for an attacker the
        // sender does not own, a report is rejected.
        [Fact]
        public void HostAppliesTheJoinedPlayersClawAndRejectsForgedReports()
        {
            (string host, string client) = ClientClaw.Value;
            Assert.Contains("> player 2 joined: ally at (10, 0, 0)", host);
            Assert.Contains("NET_CLAW_HIT sent activation=1 target=LemurianBody", client);
            Assert.Contains("hits: Lemurian 96 Special\n", host);
            Assert.Contains("Beetle: health 480/480", host);
            Assert.Matches(@"ally: .* souls 1 ", host);
            Assert.Contains("NET_CLAW target rejected: out of reach", host);
            Assert.Contains("NET claw hit rejected: sender does not own attacker", host);
            Assert.Contains("Lemurian: health 384/480", client);
        }

        // J24: the joined player's dash is untouchable on the host; its pop reaches the host, which
        // pops for 1200% and runs the flurry; health and the root follow on the client, where the
        // host's pop and slash cues play.
        [Fact]
        public void HostAppliesTheJoinedPlayersDashPopAndSendsItsCues()
        {
            (string host, string client) = Start.RunTwo(
                Host + "spawn Lemurian at 10 0 12\nhost {port}\nstep 80\ndamage ally 30\nstep 165\nprint Lemurian\nprint hits\n",
                Join + Dash + "step 70\nprint Lemurian\nprint sounds\nstep 120\nprint Lemurian\nprint sounds\n");
            Assert.Contains("> hit on ally rejected", host);
            Assert.Contains("NET_DASH_POP accepted activation=1 sent=1 valid=1", host);
            Assert.Contains("DASH_FLURRY complete slashes=10", host);
            Assert.Matches(@"hits: Lemurian 144 Special, (Lemurian 4.8 Special, ){9}Lemurian 52.8 Special", host);
            Assert.Matches(@"Lemurian: health 336/480 .* buffs \[bdEntanglex1\]", client);
            Assert.Contains("Lemurian: health 240/480", client);
            MatchCollection sounds = Regex.Matches(client, "^sounds: .*", RegexOptions.Multiline);
            Assert.Contains("Play_gravekeeper_attack2_shoot", sounds[0].Value);
            Assert.Equal(10, Regex.Matches(sounds[1].Value, "Play_Char_Acolyte_BladeSliceLeft").Count);
            Assert.Contains("Play_acrid_m1_hit", sounds[1].Value);
        }

        // J25: each peer replays the other's claw on a replica of that player's model, and the
        // host's claw hit cue plays on the client's replay.
        [Fact]
        public void EachPeerReplaysTheOthersClawOnAReplica()
        {
            Assert.Contains("OBSERVER start claw body=AcolyteBody(Clone)", ClientClaw.Value.host);
            (_, string client) = HostClaw.Value;
            Assert.Contains("OBSERVER start claw body=AcolyteBody(Clone)", client);
            string[] models = Regex.Split(client, "model: ");
            Assert.StartsWith("native renderers shown 0/3 copies 1", models[1]);
            Assert.StartsWith("native renderers shown 3/3 copies 0", models[2]);
            MatchCollection sounds = Regex.Matches(client, "^sounds: .*", RegexOptions.Multiline);
            Assert.DoesNotContain("Play_acrid_m1_hit", sounds[0].Value);
            Assert.Contains("Play_acrid_m1_hit", sounds[1].Value);
        }

        // J24: Multiplayer/Enable = false keeps that peer's claw off in a two-player run (a vanilla
        // Sacrifice instead), and on the host it refuses the joined player's claw hits.
        [Fact]
        public void MultiplayerOffKeepsThatPeersClawOff()
        {
            string host = Host + "spawn Lemurian at 10 0 8\nhost {port}\n" + Claw + "step 10\nprint acolyte\nstep 65\nprint hits\n";
            string client = Join + Claw + "step 10\nprint acolyte\nstep 65\n";
            const string Off = "set Multiplayer/Enable = false\n";
            (string hostOff, string clientOn) = Start.RunTwo(Off + host, client);
            Assert.Contains("Weapon=AimSacrifice", hostOff);
            Assert.Contains("NET_CLAW_HIT sent", clientOn);
            Assert.Contains("hits: Lemurian 60 Special\n", hostOff);
            (string hostOn, string clientOff) = Start.RunTwo(host, Off + client);
            Assert.Contains("ENTER own AerialClawFinisher", hostOn);
            Assert.Contains("Weapon=AimSacrifice", clientOff);
            Assert.DoesNotContain("ClawFinisher", clientOff);
        }
    }
}
