/*
 * Carries the Acolyte combat's network traffic and its shared helpers. Remote clients report claw
 * hits and dash events to the server through AcolyteNet. AcolyteNet checks that the sender owns
 * the attacker, then hands the data to the ServerClawHit and ServerDashEvent delegates. The server
 * answers with effect messages, which ClientFx plays on remote clients. SoulExtraction runs on the
 * server from a claw hit: it plays a capture effect at once and queues the soul spawn on
 * DelayedStrikes, whose Tick must be called regularly for queued work to run. RedTint recolours
 * green effect materials, textures, particles and lights to red or pink, caching each copy until
 * Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using RoR2;
using RoR2.Navigation;
using RoR2.Projectile;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Achievements;

#nullable disable

namespace AcolyteAnimationTest
{
    // Custom network messages: client claw hits and dash events go to the
    // server, effect cues go from the server to every ready client.
    public static class AcolyteNet
    {
        /// <summary>
        /// Both ends must agree on these ids: ClawHitType and DashEventType are handled only by
        /// server handlers, and FxType only by client handlers.
        /// </summary>
        public const short ClawHitType = 31761;
        public const short DashEventType = 31762;
        public const short FxType = 31763;

        /// <summary>
        /// Values for a dash event's kind byte; OnDashEvent passes the byte to ServerDashEvent
        /// unchanged.
        /// </summary>
        public const byte DashInvulnerableOn = 1;
        public const byte DashInvulnerableOff = 2;
        public const byte DashPop = 3;

        /// <summary>
        /// Values for FxMessage.kind. Broadcast sends FxSlash, FxPopImpact and FxClawHit on the
        /// effects channel and every other kind with a plain Send.
        /// </summary>
        public const byte FxPopImpact = 1;
        public const byte FxPopSounds = 2;
        public const byte FxSlash = 3;
        public const byte FxFinalBurst = 4;
        public const byte FxFreeze = 5;
        public const byte FxClawHit = 6;
        public const byte FxSoul = 7;
        public const byte FxEchoClaw = 8;

        /// <summary>
        /// Distinct powers of two, so they combine with OR inside SlashFlags and can be tested bit
        /// by bit.
        /// </summary>
        public const int SlashFinal = 1;
        public const int SlashRed = 2;
        public const int SlashEcho = 4;
        public const int SlashPink = 8;

        /// <summary>
        /// Hooks set from outside. Every call site uses ?.Invoke, so an unset hook silently drops
        /// the log line, hit, dash event or effect.
        /// </summary>
        public static Action<string> Log;
        public static Action<CharacterBody, uint, HurtBox> ServerClawHit;
        public static Action<CharacterBody, uint, byte, List<HurtBox>> ServerDashEvent;
        public static Action<FxMessage> ClientFx;

        /// <summary>
        /// Makes Install and Uninstall idempotent, so the start events are subscribed at most once
        /// and unsubscribed only when subscribed.
        /// </summary>
        private static bool installed;

        // slash flags travel in the effect message's float value; pink only
        // counts together with red
        public static float SlashFlags(bool final, bool red, bool echo, bool pink = false)
        {
            // Example: final, not red, echo, pink gives 1|0|4|0 = 5. Pink is dropped without red,
            // so 8 appears only with 2. The int result widens to float exactly for values this
            // small.
            return (final ? SlashFinal : 0) | (red ? SlashRed : 0) | (echo ? SlashEcho : 0) | (red && pink ? SlashPink : 0);
        }

        public static void Install()
        {
            if (installed) return;
            installed = true;
            // Handlers are registered each time a server or client starts, not at install time, so
            // a restarted session registers again.
            NetworkManagerSystem.onStartServerGlobal += RegisterServer;
            NetworkManagerSystem.onStartClientGlobal += RegisterClient;
        }

        public static void Uninstall()
        {
            if (!installed) return;
            installed = false;
            NetworkManagerSystem.onStartServerGlobal -= RegisterServer;
            NetworkManagerSystem.onStartClientGlobal -= RegisterClient;
        }

        private static void RegisterServer()
        {
            NetworkServer.RegisterHandler(ClawHitType, OnClawHit);
            NetworkServer.RegisterHandler(DashEventType, OnDashEvent);
            Log?.Invoke("NET server handlers registered");
        }

        private static void RegisterClient(NetworkClient client)
        {
            // A null client registers nothing, but the log line is still written.
            client?.RegisterHandler(FxType, OnFx);
            Log?.Invoke("NET client handler registered");
        }

        // only the connection with authority over the attacker may speak for it
        public static bool OwnedBy(GameObject attacker, NetworkConnection connection)
        {
            // A destroyed or missing attacker, an attacker without a NetworkIdentity, or a null
            // connection all give false. Otherwise the connection must be the very object held as
            // clientAuthorityOwner.
            var id = attacker ? attacker.GetComponent<NetworkIdentity>() : null;
            return id && connection != null && ReferenceEquals(id.clientAuthorityOwner, connection);
        }

        // Client side only; the host handles its own hits directly.
        public static bool SendToServer(short type, MessageBase message)
        {
            // On the host NetworkServer.active is true, so nothing is sent and false is returned;
            // true means the message went out.
            if (NetworkServer.active) return false;
            var conn = ClientScene.readyConnection;
            if (conn == null) { Log?.Invoke("NET send skipped: no ready connection"); return false; }
            conn.Send(type, message);
            return true;
        }

        // One message, built on first use, sent to every ready remote client.
        // Slashes, impacts and claw hits ride the effects channel.
        public static void Broadcast(byte kind, GameObject subject, Vector3 position, Quaternion rotation, float value)
        {
            if (!NetworkServer.active) return;
            try
            {
                // Built lazily inside the loop, so no message is allocated when no remote client
                // is ready, and then the same instance is reused for every connection.
                FxMessage msg = null;
                foreach (var conn in NetworkServer.connections)
                {
                    // Null, not-ready and negative-hostId connections are skipped.
                    if (conn == null || conn.hostId < 0 || !conn.isReady) continue;
                    if (msg == null)
                        msg = new FxMessage { kind = kind, subject = subject, position = position, rotation = rotation, value = value };
                    // Only these three frequent kinds use the effects QoS channel; the rest go on
                    // the connection's default Send.
                    if (kind == FxSlash || kind == FxPopImpact || kind == FxClawHit)
                        conn.SendByChannel(FxType, msg, QosChannelIndex.effects.intVal);
                    else
                        conn.Send(FxType, msg);
                }
            }
            catch (Exception e) { Log?.Invoke("NET broadcast failed: " + e.Message); }
        }

        private static void OnClawHit(NetworkMessage netMsg)
        {
            try
            {
                // The message is read before the ownership check. A rejected sender is only logged
                // and the hit is dropped.
                var msg = netMsg.ReadMessage<ClawHitMessage>();
                if (!OwnedBy(msg.attacker, netMsg.conn)) { Log?.Invoke("NET claw hit rejected: sender does not own attacker"); return; }
                // OwnedBy has already proved the attacker is not null, but its CharacterBody is
                // passed as found and is null if the object has none.
                ServerClawHit?.Invoke(msg.attacker.GetComponent<CharacterBody>(), msg.activation, msg.target.ResolveHurtBox());
            }
            catch (Exception e) { Log?.Invoke("NET claw hit failed: " + e.Message); }
        }

        private static void OnDashEvent(NetworkMessage netMsg)
        {
            try
            {
                var msg = netMsg.ReadMessage<DashEventMessage>();
                if (!OwnedBy(msg.attacker, netMsg.conn)) { Log?.Invoke("NET dash event rejected: sender does not own attacker"); return; }
                // Tags that no longer resolve to a HurtBox are left out, so the list handed on may
                // be shorter than the message's tags, or empty.
                var tagged = new List<HurtBox>();
                foreach (var reference in msg.tags)
                {
                    var hurtBox = reference.ResolveHurtBox();
                    if (hurtBox) tagged.Add(hurtBox);
                }
                ServerDashEvent?.Invoke(msg.attacker.GetComponent<CharacterBody>(), msg.activation, msg.kind, tagged);
            }
            catch (Exception e) { Log?.Invoke("NET dash event failed: " + e.Message); }
        }

        private static void OnFx(NetworkMessage netMsg)
        {
            try
            {
                var msg = netMsg.ReadMessage<FxMessage>();
                if (NetworkServer.active) return; // the host already played it
                ClientFx?.Invoke(msg);
            }
            catch (Exception e) { Log?.Invoke("NET fx failed: " + e.Message); }
        }
    }

    // Nkuhana level of a body.
    public static class Nkuhana
    {
        public const float SpreadRadius = 30f;
        /// <summary>
        /// Counts the NovaOnHeal item through GetItemCountEffective; any count above zero counts,
        /// and a body without an inventory has none.
        /// </summary>
        public static bool HasItem(CharacterBody b) => b && b.inventory && b.inventory.GetItemCountEffective(RoR2Content.Items.NovaOnHeal) > 0;
        // 0 = none, 1 = pink brand, 2 = red effect.
        public static int Level(CharacterBody b) => b ? (HasItem(b) || Brand.Red(b) ? 2 : (Brand.Pink(b) ? 1 : 0)) : 0;
        /// <summary>
        /// Has, Any and Pink all come from Level: Has is true at 2, Any at 1 or 2, Pink only at
        /// exactly 1. A pink-branded body that also holds the item therefore reads as Has, not
        /// Pink.
        /// </summary>
        public static bool Has(CharacterBody b) => Level(b) >= 2;
        public static bool Any(CharacterBody b) => Level(b) >= 1;
        public static bool Pink(CharacterBody b) => Level(b) == 1;
        /// <summary>
        /// A null object, or one without a CharacterBody, gives false.
        /// </summary>
        public static bool Has(GameObject o) => o && Has(o.GetComponent<CharacterBody>());
    }

    // Echo form deals half damage; the strike delay shrinks with attack
    // speed (invalid or tiny attack speeds fall back to the base delay).
    public static class EchoRule
    {
        public const float DamageFraction = 0.5f;
        public const float BaseDelay = 0.12f;
        /// <summary>
        /// Example: attack speed 2 gives 0.06s, 0.5 gives 0.24s, and 0.05, NaN or infinity give
        /// 0.12s, so speeds between 0.1 and 1 lengthen the delay.
        /// </summary>
        public static float Delay(float attackSpeed) => BaseDelay / ((float.IsNaN(attackSpeed) || float.IsInfinity(attackSpeed) || attackSpeed < 0.1f) ? 1f : attackSpeed);
        public static bool InEcho(CharacterBody b)
        {
            // A body without an AcolyteFormController is never in echo form.
            var c = b ? b.GetComponent<AcolyteFormController>() : null;
            return c && c.isEchoForm;
        }
    }

    // Actions queued to run after a delay, driven by Tick.
    public static class DelayedStrikes
    {
        private struct Pending
        {
            public float due;
            public Action run;
        }

        /// <summary>
        /// Static and shared by every caller; an entry leaves only when Tick runs it or Clear
        /// empties the list.
        /// </summary>
        private static readonly List<Pending> pending = new List<Pending>();

        public static int Count => pending.Count;

        public static void Schedule(float delay, Action run)
        {
            if (run == null) return;
            // Negative delays are clamped to zero, so such actions run on the next Tick. The due
            // time uses Time.time and therefore follows scaled game time.
            pending.Add(new Pending { due = Time.time + Mathf.Max(0f, delay), run = run });
        }

        // runs everything that is due; a failing action is reported and dropped
        public static void Tick(Action<Exception> fail)
        {
            if (pending.Count == 0) return;
            var now = Time.time;
            int i = 0;
            while (i < pending.Count)
            {
                // Entries not yet due stay in place and keep their insertion order.
                if (pending[i].due > now) { i++; continue; }
                var run = pending[i].run;
                // Removed before running, so a throwing action is not retried and the index stays
                // valid. i is not advanced because the next entry has shifted into slot i.
                pending.RemoveAt(i);
                // An action scheduled from inside run is appended and still visited in this loop.
                // With zero delay its due time equals now, so it runs in the same Tick.
                try { run(); }
                catch (Exception e) { fail?.Invoke(e); }
            }
        }

        /// <summary>
        /// Drops every queued action without running it.
        /// </summary>
        public static void Clear() { pending.Clear(); }
    }

    // Nkuhana's soul extraction: the capture effect fires on hit; 0.5s later
    // the soul spawns and the pull effect plays toward the attacker.
    public static class SoulExtraction
    {
        public const float GatherSeconds = 0.5f;

        // bodies carrying this flag are never extracted
        private const CharacterBody.BodyFlags ExemptFlag = (CharacterBody.BodyFlags)134217728;
        // health, damage and the third inherited stat of the soul
        private const CharacterBodyInheritStats.StatType InheritedStats = (CharacterBodyInheritStats.StatType)261;

        // Plays an effect for the attacker, wired by the plugin:
        // (attacker, position, rotation, pull?).
        public static Action<CharacterBody, Vector3, Quaternion, bool> Effect;

        /// <summary>
        /// Filled by Prefab from the first Bola projectile that carries a soul prefab. The two
        /// effect fields may stay null if reflection finds nothing.
        /// </summary>
        private static GameObject soulPrefab, captureEffect, pullEffect;
        /// <summary>
        /// Set before the scan, so a failed search is never repeated and Prefab keeps returning
        /// null.
        /// </summary>
        private static bool searched;

        /// <summary>
        /// Reading either effect property triggers the one-time prefab search first.
        /// </summary>
        public static GameObject CaptureEffect { get { Prefab(); return captureEffect; } }
        public static GameObject PullEffect { get { Prefab(); return pullEffect; } }

        public static bool IsSoul(CharacterBody b) => b && b.GetComponent<ExtractedSoulController>();

        // Capture now, pull + soul 0.5s later. Called by the server claw hit.
        public static void Begin(CharacterBody attacker, CharacterBody victim, Action<string> log)
        {
            // Runs only on the server, and never on a victim that is itself an extracted soul.
            if (!NetworkServer.active || !attacker || !victim || IsSoul(victim)) return;
            if ((victim.bodyFlags & ExemptFlag) != 0) return;
            // A failing capture effect is only logged; the soul spawn is still scheduled.
            try { Effect?.Invoke(attacker, victim.corePosition, Quaternion.identity, false); }
            catch (Exception e) { log?.Invoke("NKUHANA capture effect: " + e.Message); }
            // Locals captured by the lambda; Unity's overloaded bool test then shows at run time
            // whether either body was destroyed during the wait.
            var a = attacker; var v = victim;
            DelayedStrikes.Schedule(GatherSeconds, () =>
            {
                // If the victim died or either body is gone within the half second, neither the
                // soul nor the pull effect happens.
                if (!a || !v || !v.healthComponent || !v.healthComponent.alive) return;
                if (!Spawn(a, v, log)) return; // soul didn't form - no pull effect either
                try { Effect?.Invoke(a, v.corePosition, Util.QuaternionSafeLookRotation(a.corePosition - v.corePosition), true); }
                catch (Exception e) { log?.Invoke("NKUHANA pull effect: " + e.Message); }
            });
        }

        // Bola's soul, found once from a Bola projectile prefab.
        public static GameObject Prefab()
        {
            // A cached prefab, or a search already done, returns immediately without scanning the
            // catalog again.
            if (soulPrefab || searched) return soulPrefab;
            searched = true;
            // Linear scan over every projectile prefab that stops at the first controller with a
            // soul prefab.
            for (int i = 0; i < ProjectileCatalog.projectilePrefabCount; i++)
            {
                var p = ProjectileCatalog.GetProjectilePrefab(i);
                var c = p ? p.GetComponent<BolaProjectileController>() : null;
                if (c && c.soulPrefab)
                {
                    soulPrefab = c.soulPrefab;
                    try
                    {
                        // The two effects are private fields read by reflection. A missing field
                        // gives null, and any exception is swallowed, leaving the effects null
                        // while the soul prefab is kept.
                        captureEffect = AccessTools.Field(typeof(BolaProjectileController), "impactEffect")?.GetValue(c) as GameObject;
                        pullEffect = AccessTools.Field(typeof(BolaProjectileController), "pullEffect")?.GetValue(c) as GameObject;
                    }
                    catch { }
                    break;
                }
            }
            return soulPrefab;
        }

        // Spawns the soul at the victim, facing where the victim faces.
        public static bool Spawn(CharacterBody attacker, CharacterBody victim, Action<string> log)
        {
            // Repeats Begin's checks and also requires a living victim with a master, because the
            // spawn can happen after the victim changed.
            if (!NetworkServer.active || !attacker || !victim || !victim.healthComponent || !victim.healthComponent.alive || !victim.master || IsSoul(victim)) return false;
            if ((victim.bodyFlags & ExemptFlag) != 0) return false;
            var prefab = Prefab();
            if (!prefab) { log?.Invoke("NKUHANA soul prefab unavailable (Bola projectile not found)"); return false; }
            var soul = UnityEngine.Object.Instantiate(prefab);
            soul.transform.position = victim.corePosition;
            // Faces the soul along the victim's CharacterDirection when it has one, otherwise
            // along its transform.
            soul.transform.forward = victim.TryGetComponent<CharacterDirection>(out var vd) ? vd.forward : victim.transform.forward;
            if (soul.TryGetComponent<CharacterBody>(out var sb)) sb.AddBuff(DLC4Content.Buffs.AcolyteSoul);
            if (soul.TryGetComponent<ExtractedSoulController>(out var sc))
            {
                sc.originBody = victim;
                // The attacker becomes the soul's owner, so the soul is tied to the attacker, not
                // to the victim.
                sc.genericOwnership.ownerObject = attacker.gameObject;
                // the attacker's form controller keeps track of its souls
                var fcs = attacker.GetComponent<AcolyteFormController>();
                if (fcs) fcs.AddExtractedSoul(sc);
            }
            // the soul inherits stats from the victim's body
            if (soul.TryGetComponent<CharacterBodyInheritStats>(out var si))
            {
                // The stat set and source body are assigned through the Network-prefixed setters
                // before the object is spawned.
                si.NetworkinheritStatTypes = InheritedStats;
                si.NetworksourceBodyIndex = victim.bodyIndex;
            }
            // Spawned only after every component is configured, so the soul starts with its owner,
            // origin, buff and inherited stats in place.
            NetworkServer.Spawn(soul);
            log?.Invoke("NKUHANA claw extracted soul from " + victim.name);
            return true;
        }
    }

    // Recolours green effect materials, textures, particle colours and
    // lights to red, or to pink.
    public static class RedTint
    {
        // material cache per shade: red first, pink second
        private static readonly Dictionary<Material, Material>[] cache = { new Dictionary<Material, Material>(), new Dictionary<Material, Material>() };

        // the two known remap ramps are replaced with red/pink gradients
        private static Texture2D beetleRed, healingRed, beetlePink, healingPink;

        /// <summary>
        /// Index into both cache arrays: 0 for red, 1 for pink.
        /// </summary>
        private static int ShadeIndex(bool pink) => pink ? 1 : 0;

        private static Texture2D Ramp(string name, Func<int, Color32> f)
        {
            // A 256x16 texture where column x takes f(x) and all 16 rows repeat it, so the ramp
            // varies only horizontally; clamp wrapping keeps the ends from blending into each
            // other.
            var t = new Texture2D(256, 16, TextureFormat.RGBA32, false) { name = name };
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            var px = new Color32[256 * 16];
            for (int x = 0; x < 256; x++) { var c = f(x); for (int y = 0; y < 16; y++) px[y * 256 + x] = c; }
            t.SetPixels32(px);
            // Uploads without mipmaps and releases the CPU copy; DontDestroyOnLoad keeps the ramp
            // across scene loads.
            t.Apply(false, true);
            UnityEngine.Object.DontDestroyOnLoad(t);
            return t;
        }

        /// <summary>
        /// Each ramp is built on first use and then reused. Its colour comes from three bands split
        /// at fixed x thresholds.
        /// </summary>
        private static Texture2D BeetleRed() { return beetleRed ? beetleRed : (beetleRed = Ramp("ACS texRampBeetleQueen2 red", x => x < 177 ? new Color32(0, 0, 0, 255) : x < 218 ? new Color32(103, 40, 37, 255) : new Color32(225, 32, 24, 255))); }
        private static Texture2D HealingRed() { return healingRed ? healingRed : (healingRed = Ramp("ACS texRampHealing red", x => x < 110 ? new Color32(0, 0, 0, 0) : x < 203 ? new Color32(170, 19, 27, 71) : new Color32(247, 80, 60, 151))); }
        private static Texture2D BeetlePink() { return beetlePink ? beetlePink : (beetlePink = Ramp("ACS texRampBeetleQueen2 pink", x => x < 177 ? new Color32(0, 0, 0, 255) : x < 218 ? new Color32(112, 52, 80, 255) : new Color32(245, 120, 175, 255))); }
        private static Texture2D HealingPink() { return healingPink ? healingPink : (healingPink = Ramp("ACS texRampHealing pink", x => x < 110 ? new Color32(0, 0, 0, 0) : x < 203 ? new Color32(196, 72, 128, 71) : new Color32(255, 150, 195, 151))); }

        // One swap for every colour in this file: the green channel becomes
        // the red intensity; red keeps the other channels low, pink derives
        // them from green.
        private static Color Swap(Color c, bool pink) => pink
            ? new Color(c.g, c.g * 0.45f, c.g * 0.68f, c.a)
            : new Color(c.g, Mathf.Min(c.r, c.g * 0.2f), Mathf.Min(c.b, c.g * 0.2f), c.a);

        /// <summary>
        /// Green must exceed red by 20%, exceed blue by 10% and be above 0.05. Example:
        /// (0.2,0.8,0.1) passes; Swap makes it (0.8,0.16,0.1) in red or (0.8,0.36,0.544) in pink.
        /// </summary>
        private static bool Greenish(Color c) { return c.g > c.r * 1.2f && c.g > c.b * 1.1f && c.g > 0.05f; }

        public static Color Recolor(Color c) { return Recolor(c, false); }
        /// <summary>
        /// Colours that fail the green test come back unchanged.
        /// </summary>
        public static Color Recolor(Color c, bool pink) { return Greenish(c) ? Swap(c, pink) : c; }

        // GPU readback can only fail into the original texture.
        private static Texture2D RedCopy(Texture src, bool pink)
        {
            if (!src) return null;
            // A cached null also returns here, so a texture that had nothing to recolour, or
            // failed to copy, is not read back again.
            if (textureCopies[ShadeIndex(pink)].TryGetValue(src, out var cached)) return cached;
            Texture2D copy = null;
            RenderTexture rt = null;
            var previous = RenderTexture.active;
            try
            {
                // Sizes are clamped to 1..1024, so a larger source is scaled down by the Blit, and
                // the copy is at most 1024 on each side.
                var w = Mathf.Clamp(src.width, 1, 1024);
                var h = Mathf.Clamp(src.height, 1, 1024);
                // Blit renders the source into a temporary render texture, so even a texture that
                // is not CPU-readable can be read back.
                rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                Graphics.Blit(src, rt);
                // ReadPixels reads from the active render texture, which is why it is switched
                // here and restored in finally.
                RenderTexture.active = rt;
                copy = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = src.name + (pink ? " (ACS pink)" : " (ACS red)") };
                copy.wrapMode = src.wrapMode;
                copy.filterMode = src.filterMode;
                copy.ReadPixels(new Rect(0, 0, w, h), 0, 0, false);
                var px = copy.GetPixels32();
                bool any = false;
                for (int i = 0; i < px.Length; i++)
                {
                    var c = (Color)px[i];
                    if (Greenish(c)) { px[i] = Swap(c, pink); any = true; }
                }
                // With no green pixel the copy is destroyed and null is cached, so the material
                // keeps its original texture.
                if (!any) { UnityEngine.Object.Destroy(copy); copy = null; }
                else { copy.SetPixels32(px); copy.Apply(false, true); UnityEngine.Object.DontDestroyOnLoad(copy); }
            }
            catch { if (copy) UnityEngine.Object.Destroy(copy); copy = null; }
            finally
            {
                RenderTexture.active = previous;
                if (rt) RenderTexture.ReleaseTemporary(rt);
            }
            // Stored even when null, including after an exception.
            textureCopies[ShadeIndex(pink)][src] = copy;
            return copy;
        }

        private static void RedTexture(Material m, string property, bool pink)
        {
            if (!m.HasProperty(property)) return;
            var t = m.GetTexture(property);
            if (!t) return;
            var r = RedCopy(t, pink);
            // The property is replaced only when a recoloured copy exists.
            if (r) m.SetTexture(property, r);
        }

        // one material paint: recoloured copy, cached.
        public static Material Red(Material m) { return Red(m, false); }
        public static Material Red(Material m, bool pink)
        {
            if (!m) return m;
            // The extra check on hit rebuilds the entry if the cached copy was destroyed.
            if (cache[ShadeIndex(pink)].TryGetValue(m, out var hit) && hit) return hit;
            // The Material constructor copies the source, so the shared asset is never modified.
            var r = new Material(m) { name = m.name + (pink ? " (ACS pink)" : " (ACS red)") };
            if (r.HasProperty("_RemapTex"))
            {
                var rt = r.GetTexture("_RemapTex");
                var rn = rt ? rt.name : "";
                // Ramp names are matched exactly; the two known ramps get a built gradient instead
                // of a pixel copy.
                if (rn == "texRampBeetleQueen2") r.SetTexture("_RemapTex", pink ? BeetlePink() : BeetleRed());
                else if (rn == "texRampHealing") r.SetTexture("_RemapTex", pink ? HealingPink() : HealingRed());
                else RedTexture(r, "_RemapTex", pink); // any other remap texture
            }
            // tints: green -> red; near-white -> a warm red (or pink)
            if (r.HasProperty("_TintColor"))
            {
                var t = r.GetColor("_TintColor");
                // This gate only compares green with red. Near-white tints get a fixed colour that
                // keeps their alpha, e.g. (1,1,1,0.5) becomes (1,0.25,0.2,0.5) in red.
                if (t.g > t.r * 1.2f) r.SetColor("_TintColor", Swap(t, pink));
                else if (t.r > 0.9f && t.g > 0.9f && t.b > 0.9f)
                    r.SetColor("_TintColor", pink ? new Color(1f, 0.55f, 0.78f, t.a) : new Color(1f, 0.25f, 0.2f, t.a));
            }
            RedTexture(r, "_MainTex", pink);
            // The sacrifice-stars materials are tinted from their red channel;
            // every other material gets the green gate.
            var sacrificeStars = m.name.StartsWith("matAcoSacrificeStars", System.StringComparison.Ordinal);
            // Sacrifice-stars materials skip this green gate and are handled by the red-channel
            // branch below.
            if (r.HasProperty("_Color") && !sacrificeStars) r.SetColor("_Color", Recolor(r.GetColor("_Color"), pink));
            if (sacrificeStars && r.HasProperty("_Color"))
            {
                var c = r.GetColor("_Color");
                // Example: red channel 0.8 becomes (0.8,0.12,0.096) in red or (0.8,0.4,0.56) in
                // pink.
                r.SetColor("_Color", pink
                    ? new Color(c.r, c.r * 0.5f, c.r * 0.7f, c.a)
                    : new Color(c.r, c.r * 0.15f, c.r * 0.12f, c.a));
            }
            // Keyed by the source material, so every later request for the same source and shade
            // gets this one copy.
            cache[ShadeIndex(pink)][m] = r;
            return r;
        }

        private static void Tint(ParticleSystemRenderer r, bool pink)
        {
            if (!r) return;
            var mats = r.sharedMaterials; // a copy of the renderer's array (materials come from Red's cache)
            // Each slot is swapped for its cached copy, so renderers sharing a source material
            // also share one recoloured copy.
            for (int i = 0; i < mats.Length; i++) mats[i] = Red(mats[i], pink);
            r.sharedMaterials = mats; // this renderer only - never the shared assets
            // The trail material is recoloured the same way, but only when the renderer has one.
            if (r.trailMaterial) r.trailMaterial = Red(r.trailMaterial, pink);
        }

        // Gradient-valued particle colours get the same hue gate as single
        // colours.
        private static ParticleSystem.MinMaxGradient Recolor(ParticleSystem.MinMaxGradient g, bool pink)
        {
            // Only the four colour and gradient modes are recoloured; any other mode returns g
            // unchanged.
            switch (g.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new ParticleSystem.MinMaxGradient(Recolor(g.color, pink));
                case ParticleSystemGradientMode.TwoColors:
                    return new ParticleSystem.MinMaxGradient(Recolor(g.colorMin, pink), Recolor(g.colorMax, pink));
                case ParticleSystemGradientMode.Gradient:
                    return new ParticleSystem.MinMaxGradient(Recolor(g.gradient, pink));
                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(Recolor(g.gradientMin, pink), Recolor(g.gradientMax, pink));
            }
            return g;
        }

        // fresh gradient with recoloured keys; alpha keys are kept as they are
        private static Gradient Recolor(Gradient g, bool pink)
        {
            if (g == null) return g;
            // colorKeys returns a copy, so editing it and building a new Gradient leaves the
            // source gradient untouched.
            var ck = g.colorKeys;
            for (int i = 0; i < ck.Length; i++) ck[i].color = Recolor(ck[i].color, pink);
            var ng = new Gradient { mode = g.mode };
            ng.SetKeys(ck, g.alphaKeys);
            return ng;
        }

        // every colour knob a particle system owns, hue-gated: start colour,
        // colour-over-lifetime, trail colour
        private static void TintParticles(ParticleSystem ps, bool pink)
        {
            if (!ps) return;
            // Particle module structs write straight through to the system, so assigning to main
            // or to the other modules changes the live system.
            var main = ps.main;
            main.startColor = Recolor(main.startColor, pink);
            var col = ps.colorOverLifetime;
            // Disabled colour-over-lifetime and trail modules are left alone.
            if (col.enabled) col.color = Recolor(col.color, pink);
            var trails = ps.trails;
            if (trails.enabled) trails.colorOverLifetime = Recolor(trails.colorOverLifetime, pink);
        }

        // Recolours a whole effect: renderer materials, particle colours and
        // lights.
        public static void Impact(GameObject root, bool pink = false)
        {
            if (!root) return;
            // Passing true includes inactive children, so parts that are switched on later are
            // recoloured too.
            foreach (var r in root.GetComponentsInChildren<ParticleSystemRenderer>(true)) Tint(r, pink);
            foreach (var ps in root.GetComponentsInChildren<ParticleSystem>(true)) TintParticles(ps, pink);
            // Lights use the same green test, so lights that are not green keep their colour.
            foreach (var l in root.GetComponentsInChildren<Light>(true)) l.color = Recolor(l.color, pink);
        }

        // Only the renderers on these named children are recoloured.
        public static readonly string[] SwingGlowLeaves = { "SwingTrailSecondary", "SwingTrailtertiary", "BeamParticles, Small" };
        /// <summary>
        /// Matching is by exact child name; every other renderer under root keeps its materials.
        /// </summary>
        public static void SwingGlow(GameObject root, bool pink = false)
        {
            if (!root) return;
            foreach (var r in root.GetComponentsInChildren<ParticleSystemRenderer>(true))
                if (Array.IndexOf(SwingGlowLeaves, r.gameObject.name) >= 0) Tint(r, pink);
        }

        public static void Clear()
        {
            // Only the cached copies are destroyed; source materials and textures were never
            // changed, so the originals are still intact.
            foreach (var dict in cache)
            {
                foreach (var v in dict.Values) if (v) UnityEngine.Object.Destroy(v);
                dict.Clear();
            }
            foreach (var dict in textureCopies)
            {
                foreach (var v in dict.Values) if (v) UnityEngine.Object.Destroy(v);
                dict.Clear();
            }
        }

        /// <summary>
        /// Per-shade texture copy cache, used like cache. A null value records a source with no
        /// green pixels or a failed copy.
        /// </summary>
        private static readonly Dictionary<Texture, Texture2D>[] textureCopies =
        {
            new Dictionary<Texture, Texture2D>(),
            new Dictionary<Texture, Texture2D>()
        };
    }
}
