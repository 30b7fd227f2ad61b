// The game's part of a two-player run, played over the stand-in's network (stubs/UnityEngine.Networking
// carries the messages between the two processes): one process hosts, its server listening on
// 127.0.0.1; the other joins it. The host spawns every body and tells the client, which builds the same
// bodies under the same network ids; the joined player's Acolyte is under the client's authority. Each
// peer sends, for the bodies it has authority over, the entity states their machines enter (the other
// peer enters them too, without authority) and where they are and aim; the host sends every body's
// health, recoverable health and buffs. Damage is dealt on the host only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using EntityStates;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace Example
{
    public sealed class Net : MonoBehaviour
    {
        const short JoinType = 200, SpawnType = 201, WelcomeType = 202, StateType = 203, MoveType = 204, VitalsType = 205;
        static Net session;

        Game game;
        Dictionary<string, Game.Body> bodies;
        NetworkConnection peer;
        bool joined, welcomed;
        uint reports = 1000;
        BuffDef[] buffs;
        readonly HashSet<uint> spawned = new HashSet<uint>();
        readonly Dictionary<EntityStateMachine, EntityState> entered = new Dictionary<EntityStateMachine, EntityState>();

        /// <summary>"host PORT", "join PORT [at X Y Z]" and "report claw BODY TARGET".</summary>
        public static void Command(string[] w, Game game, Dictionary<string, Game.Body> bodies, Assembly plugin)
        {
            if (w[0] == "report") { (session ?? throw new InvalidOperationException("not in a two-player run")).Report(bodies[w[2]], bodies[w[3]], plugin); return; }
            if (session) throw new InvalidOperationException("already in a two-player run");
            int port = int.Parse(w[1]);
            var go = new GameObject("Two-player session");
            DontDestroyOnLoad(go);
            session = go.AddComponent<Net>();
            session.game = game;
            session.bodies = bodies;
            session.buffs = Resources.FindObjectsOfTypeAll<BuffDef>();
            if (w[0] == "host") session.Host(port);
            else session.Join(port, w.Length > 5 && w[2] == "at"
                ? new Vector3(float.Parse(w[3], CultureInfo.InvariantCulture), float.Parse(w[4], CultureInfo.InvariantCulture), float.Parse(w[5], CultureInfo.InvariantCulture))
                : Vector3.zero);
        }

        /// <summary>The server also listens on 127.0.0.1; waits for a player to join and spawns the Acolyte they play.</summary>
        void Host(int port)
        {
            if (!NetworkServer.Listen("127.0.0.1", port)) throw new InvalidOperationException("cannot listen on 127.0.0.1:" + port);
            NetworkServer.RegisterHandler(JoinType, OnJoin);
            NetworkServer.RegisterHandler(StateType, OnState);
            NetworkServer.RegisterHandler(MoveType, OnMove);
            Console.WriteLine("> hosting on 127.0.0.1:" + port);
            Wait(() => joined, "player joined");
            Console.WriteLine("> player 2 joined: ally at " + Program.Fmt(bodies["ally"].body.transform.position));
        }

        void OnJoin(NetworkMessage netMsg)
        {
            if (peer != null) return;
            Vector3 at = netMsg.reader.ReadVector3();
            peer = netMsg.conn;
            Game.Body ally = game.SpawnAcolyte(at, false);
            ally.body.GetComponent<NetworkIdentity>().AssignClientAuthority(peer);
            bodies["ally"] = ally;
            SendSpawns();
            peer.Send(WelcomeType, new Message(w => { }));
            joined = true;
        }

        /// <summary>This process leaves its own session and joins the host's run; its Acolyte is spawned by the host.</summary>
        void Join(int port, Vector3 at)
        {
            if (bodies.Count > 0) throw new InvalidOperationException("join before spawning: the host spawns the bodies");
            NetworkServer.Shutdown();
            var client = new NetworkClient();
            client.Connect("127.0.0.1", port);
            if (!client.isConnected) throw new InvalidOperationException("no host on 127.0.0.1:" + port);
            client.RegisterHandler(SpawnType, OnSpawn);
            client.RegisterHandler(WelcomeType, m => welcomed = true);
            client.RegisterHandler(StateType, OnState);
            client.RegisterHandler(MoveType, OnMove);
            client.RegisterHandler(VitalsType, OnVitals);
            Resources.FindObjectsOfTypeAll<NetworkManagerSystem>().First().OnStartClient(client);
            ClientScene.Ready(client.connection);
            peer = client.connection;
            peer.Send(JoinType, new Message(w => w.Write(at)));
            Wait(() => welcomed, "welcome from the host");
            Console.WriteLine("> joined 127.0.0.1:" + port);
        }

        static void Wait(Func<bool> done, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (NetworkTransport.Poll()) continue;
                if (clock.Elapsed.TotalSeconds > NetworkTransport.TimeoutSeconds) throw new TimeoutException("no " + what + " within " + NetworkTransport.TimeoutSeconds + " s");
                Thread.Sleep(2);
            }
        }

        /// <summary>Host: bodies the client has not got yet, named as the client knows them.</summary>
        void SendSpawns()
        {
            foreach (var pair in bodies.ToList())
            {
                CharacterBody b = pair.Value.body;
                if (!b || !spawned.Add(b.netId.Value)) continue;
                bool player = b.GetComponent<AcolyteFormController>(), yours = pair.Key == "ally";
                string name = yours ? "acolyte" : pair.Key == "acolyte" ? "ally" : pair.Key;
                peer.Send(SpawnType, new Message(w =>
                {
                    w.Write(b.netId.Value); w.Write(name); w.Write(player); w.Write(yours); w.Write(b.transform.position);
                    w.Write(b.baseMaxHealth); w.Write(b.isBoss); w.Write(b.isChampion); w.Write(b.characterMotor && b.characterMotor.isFlying);
                }));
            }
        }

        void OnSpawn(NetworkMessage netMsg)
        {
            NetworkReader r = netMsg.reader;
            uint netId = r.ReadUInt32(); string name = r.ReadString(); bool player = r.ReadBoolean(), yours = r.ReadBoolean();
            Vector3 at = r.ReadVector3(); float health = r.ReadSingle();
            var flags = new HashSet<string>();
            foreach (string flag in new[] { "boss", "champion", "flying" }) if (r.ReadBoolean()) flags.Add(flag);
            Game.Body body = player ? game.SpawnAcolyte(at, yours) : game.SpawnEnemy(name, at, health, flags);
            ClientScene.AddSpawnedObject(body.body.gameObject, new NetworkInstanceId(netId), yours);
            bodies[name] = body;
            Console.WriteLine("> spawned " + name + " at " + Program.Fmt(at) + " by the host");
        }

        /// <summary>Once a frame: what the bodies of this peer did, and on the host every body's vitals.</summary>
        void LateUpdate()
        {
            if (peer == null || !peer.isConnected) return;
            if (NetworkServer.active) SendSpawns();
            foreach (Game.Body entry in bodies.Values.ToList())
            {
                CharacterBody b = entry.body;
                if (!b || b.netId.IsEmpty()) continue;
                if (b.hasEffectiveAuthority) SendStatesAndMove(b);
                if (NetworkServer.active) SendVitals(b);
            }
        }

        void SendStatesAndMove(CharacterBody b)
        {
            foreach (EntityStateMachine machine in b.GetComponents<EntityStateMachine>())
            {
                EntityState state = machine.state;
                if (!entered.TryGetValue(machine, out EntityState last)) { if (state != null) entered[machine] = state; continue; }
                if (state == null || state == last) continue;
                entered[machine] = state;
                int index = (int)EntityStateCatalog.GetStateIndex(state.GetType());
                if (index >= 0) peer.Send(StateType, new Message(w => { w.Write(b.netId.Value); w.Write(machine.customName); w.Write(index); }));
            }
            peer.Send(MoveType, new Message(w =>
            {
                w.Write(b.netId.Value); w.Write(b.transform.position);
                w.Write(b.characterDirection ? b.characterDirection.forward : b.transform.forward);
                w.Write(b.inputBank ? b.inputBank.aimDirection : Vector3.zero);
            }));
        }

        void SendVitals(CharacterBody b)
        {
            HealthComponent h = b.healthComponent;
            var counts = buffs.Where(d => b.GetBuffCount(d) > 0).ToList();
            peer.Send(VitalsType, new Message(w =>
            {
                w.Write(b.netId.Value); w.Write(h.health); w.Write(h.regainableHealth); w.Write(counts.Count);
                foreach (BuffDef d in counts) { w.Write((int)d.buffIndex); w.Write(b.GetBuffCount(d)); }
            }));
        }

        /// <summary>The body a message is about, when the sender may speak for it: not ours, and on the host the sender's own.</summary>
        static CharacterBody Remote(NetworkMessage netMsg, uint netId)
        {
            GameObject go = ClientScene.FindLocalObject(new NetworkInstanceId(netId));
            NetworkIdentity identity = go ? go.GetComponent<NetworkIdentity>() : null;
            if (!identity || identity.hasAuthority) return null;
            if (NetworkServer.active && !ReferenceEquals(identity.clientAuthorityOwner, netMsg.conn)) return null;
            return go.GetComponent<CharacterBody>();
        }

        /// <summary>The other peer's body entered a state: it is entered here too, without authority.</summary>
        void OnState(NetworkMessage netMsg)
        {
            NetworkReader r = netMsg.reader;
            CharacterBody b = Remote(netMsg, r.ReadUInt32());
            string machineName = r.ReadString();
            EntityState state = EntityStateCatalog.InstantiateState((EntityStateIndex)r.ReadInt32());
            EntityStateMachine machine = b ? EntityStateMachine.FindByCustomName(b.gameObject, machineName) : null;
            if (machine && state != null) machine.SetState(state);
        }

        void OnMove(NetworkMessage netMsg)
        {
            NetworkReader r = netMsg.reader;
            CharacterBody b = Remote(netMsg, r.ReadUInt32());
            Vector3 position = r.ReadVector3(), forward = r.ReadVector3(), aim = r.ReadVector3();
            if (!b) return;
            b.transform.position = position;
            if (b.characterDirection) b.characterDirection.forward = forward;
            if (b.inputBank) b.inputBank.aimDirection = aim;
        }

        /// <summary>Client: health, recoverable health and buff counts as the host has them.</summary>
        void OnVitals(NetworkMessage netMsg)
        {
            NetworkReader r = netMsg.reader;
            GameObject go = ClientScene.FindLocalObject(new NetworkInstanceId(r.ReadUInt32()));
            CharacterBody b = go ? go.GetComponent<CharacterBody>() : null;
            float health = r.ReadSingle(), regainable = r.ReadSingle();
            var counts = new Dictionary<int, int>();
            for (int i = r.ReadInt32(); i > 0; i--) counts[r.ReadInt32()] = r.ReadInt32();
            if (!b || !b.healthComponent) return;
            HealthComponent h = b.healthComponent;
            h.health = health;
            if (regainable > h.regainableHealth) h.GrantRegainableHealthServer(regainable - h.regainableHealth);
            else h.SpendRegainableHealthServer(h.regainableHealth - regainable);
            foreach (BuffDef d in buffs)
            {
                counts.TryGetValue((int)d.buffIndex, out int count);
                while (b.GetBuffCount(d) < count) b.AddBuff(d);
                while (b.GetBuffCount(d) > count) b.RemoveBuff(d);
            }
        }

        /// <summary>Client: reports a claw hit of the body on the target to the host, as the plug-in does, whether or not the plug-in would.</summary>
        void Report(Game.Body attacker, Game.Body target, Assembly plugin)
        {
            Type type = plugin.GetType("AcolyteAnimationTest.ClawHitMessage");
            var message = (MessageBase)Activator.CreateInstance(type);
            type.GetField("attacker").SetValue(message, attacker.body.gameObject);
            type.GetField("activation").SetValue(message, ++reports);
            type.GetField("target").SetValue(message, HurtBoxReference.FromHurtBox(target.body.GetComponentInChildren<HurtBox>()));
            short msgType = (short)plugin.GetType("AcolyteAnimationTest.AcolyteNet").GetField("ClawHitType").GetValue(null);
            bool sent = ClientScene.readyConnection != null && ClientScene.readyConnection.Send(msgType, message);
            Console.WriteLine("> reported a claw hit of " + attacker.body.name + " on " + target.body.name + (sent ? "" : ": not sent"));
        }

        /// <summary>A message of the game's own, written by the given action.</summary>
        sealed class Message : MessageBase
        {
            readonly Action<NetworkWriter> write;
            public Message(Action<NetworkWriter> write) { this.write = write; }
            public override void Serialize(NetworkWriter writer) => write(writer);
        }
    }
}
