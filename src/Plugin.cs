/*
 * Adds contextual Special and Utility follow-ups to the Acolyte's jump and sprint Quickstrikes: a
 * claw finisher, a sprint dash with delayed pops and slash flurries, and two utility combos.
 * Harmony hooks on the state machines, on skill handling and on recharge send each press and state
 * change into HandleSpecial or HandleOtherSkill. These reserve stock and queue a custom state,
 * which later calls the static Begin, Tick and End methods here. LateUpdate poses a replica of the
 * native Animator, and FixedUpdate ticks pops, flurries and server bookkeeping. The static
 * instance links the patches to this state, and clients report hits for the server to check and
 * broadcast.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AcolyteRebalance;
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using EntityStates.Acolyte;
using EntityStates.Acolyte.Weapon;
using HarmonyLib;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    /// <summary>
    /// BepInEx declines to load this plugin while any GUID named in the incompatibility attributes
    /// is loaded. The execution order value makes Unity call this component's Update, LateUpdate
    /// and FixedUpdate after those of components with a lower order value.
    /// </summary>
    [BepInPlugin(Guid, "Acolyte Rebalance", "2.3.4")]
    [BepInIncompatibility("acolyterebalance")]
    [BepInIncompatibility("com.pelviria.acolyte.unifiedcombat")]
    [BepInIncompatibility("com.pelviria.acolyte.contextualspecialprototype")]
    [BepInIncompatibility("com.pelviria.acolyte.animationtest")]
    [BepInIncompatibility("com.pelviria.acolyte.gameplayanimationprototype")]
    [DefaultExecutionOrder(32000)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID is also the Harmony id, so UnpatchAll(harmony.Id) in the Awake failure path and
        /// in OnDestroy removes only the patches made under this id.
        /// </summary>
        public const string Guid = "com.miradex.acolyterebalance";
        /// <summary>
        /// Separate rebalance component. Awake initializes it with this plugin's logger and Harmony
        /// instance and stops setup unless it reports Validated. Both the failure path and
        /// OnDestroy dispose it.
        /// </summary>
        AcolyteRebalance.Plugin rebalance;
        /// <summary>
        /// Holds the Special stock reservation for the finisher being queued. HandleSpecial and
        /// SacrificeFromUtility call TryQueue, the entry callbacks check IsReserved and then
        /// Commit, and the tick gates check IsPaid. BeforeRecharge asks BlockRecharge whether to
        /// skip a skill's recharge, and every exit path calls Clear.
        /// </summary>
        private readonly SharedSpecial sharedSpecial = new SharedSpecial();
        /// <summary>
        /// Fallback capture of a Special press made shortly before final recovery. HandleSpecial
        /// fills it only while the buffer setting is on, clears it while that setting is off, and
        /// clears it when a press is consumed.
        /// </summary>
        private readonly SpecialBuffer specialBuffer = new SpecialBuffer();
        /// <summary>
        /// Per-Quickstrike record of Special presses. AfterSetState begins a new one for each
        /// trigger state, and its Id prefixes the diagnostic lines so that one sequence can be
        /// followed through the log.
        /// </summary>
        private readonly RisingQuickstrikeQueue sequenceQueue = new RisingQuickstrikeQueue();
        /// <summary>
        /// Recovery and grace window for the current Quickstrike. BeforeSetState reports the
        /// strike's exit, MarkRecovery opens the window at final recovery, and HandleSpecial checks
        /// Eligible and calls Consume once a finisher is queued.
        /// </summary>
        private readonly ContextWindow window = new ContextWindow();
        /// <summary>
        /// Upward force handed to every ClawCombat, the local one and each server-side RemoteClaw.
        /// It is read when each combat object is created, so a change applies from the next claw.
        /// </summary>
        private ConfigEntry<float> upwardImpulse;
        /// <summary>
        /// Startup playback multiplier for the claw. BeginFinisher passes it to ClawClock and
        /// ObserveEnter passes it to observer playback, so local and observed claws time their
        /// startup alike.
        /// </summary>
        private ConfigEntry<float> startupPlayback081;
        private ClawImpactVfx hitVfx;
        private readonly DashAssets dashAssets = new DashAssets();
        /// <summary>
        /// Flurries and pending pops live in lists owned by the plugin, not by a dash, so
        /// FixedUpdate keeps ticking them after the dash state has ended. Only a scene change
        /// empties them wholesale.
        /// </summary>
        private readonly List<DashFlurry> flurries = new List<DashFlurry>();
        private readonly List<PendingPop> pendingPops = new List<PendingPop>();
        // Detached impact VFX, each disposed once its expiry time passes.
        private readonly List<KeyValuePair<IDisposable, float>> lingering =
            new List<KeyValuePair<IDisposable, float>>();
        /// <summary>
        /// Local claw damage driver, created in BeginFinisher and disposed in DisposeGameplay.
        /// ClawCancelable and the conviction award read its Accepted count.
        /// </summary>
        private ClawCombat combat;
        /// <summary>
        /// Static link used by every Harmony patch and static state callback. Those methods return
        /// early while it is null or the plugin is disabled. OnDestroy clears it only if it still
        /// points at this object.
        /// </summary>
        private static Plugin instance;
        private Harmony harmony;
        /// <summary>
        /// The bundles stay loaded for the plugin's lifetime because the clips, mesh and shader
        /// come from them. OnDestroy unloads each one with Unload(true), which also destroys the
        /// assets loaded from it.
        /// </summary>
        private AssetBundle bundle, debugBundle;
        private Shader debugShader;
        private AnimationClip clip;
        private Mesh hand;
        /// <summary>
        /// Rig description parsed from JSON in Awake. Awake rejects it unless the paths, hand bone
        /// paths and layers are all present, and ObserveEnter returns early while it is null.
        /// </summary>
        private IntegrationContract contract;
        private ConfigEntry<float> forward, registration, enterBlend, exitBlend, interruptBlend;
        /// <summary>
        /// Tracks Special presses the plugin has taken. Claim is called whenever a press is
        /// absorbed. HandleSpecial treats a true Blocks(button.down) as a claimed hold that must
        /// not reach vanilla Sacrifice, and LateUpdate feeds Blocks the current Special button
        /// every frame.
        /// </summary>
        private readonly SpecialPress specialPress = new SpecialPress();
        private ConfigEntry<bool> prototype, multiplayer;
        private AerialOptions aerial;
        private NativeVfx nativeVfx;
        private NativeAudio nativeAudio;
        private ClawAudio audio;
        private ConfigEntry<bool> bufferEnabled, sequenceQueueEnabled;
        private ConfigEntry<float> bufferSeconds, graceSeconds;
        private ClawVfx vfx;
        /// <summary>
        /// Claw detection and debug drawing for the current claw. The ClawCombat continuation
        /// predicate needs it non-null and Active, so disposing it also stops claw damage.
        /// </summary>
        private FinisherRuntime gameplay;
        private string impactScaleNotice;
        private float impactScaleNoticeUntil;
        private bool debugVisible;
        /// <summary>
        /// Warning sink handed to the debug draw calls, so a failure while drawing is only logged.
        /// </summary>
        private Action<Exception> visualWarning;
        /// <summary>
        /// owner is the bound local Acolyte body and weapon is its Weapon state machine, both set
        /// by Bind. authorized is the finisher instance queued but not yet entered. playing is the
        /// state whose replica, combat and audio are running; it becomes null when that state
        /// exits, even while the visuals still fade.
        /// </summary>
        private CharacterBody owner;
        private EntityStateMachine weapon;
        private EntityState authorized, playing;
        private AssetBundle sprintBundle;
        private AnimationClip dashClip;
        private SprintDash dash;
        private DashCombat dashCombat;
        private DashPresentation dashPresentation;
        /// <summary>
        /// dashSource is the latest clip-time sample, read by DashCancelable. dashCombatPending
        /// stays true until TickDash has made the one pop decision. sprintSequence records whether
        /// the current Quickstrike is the sprint variant, which selects the dash finisher over the
        /// claw.
        /// </summary>
        private float dashSource;
        private bool dashCombatPending, sprintSequence;
        private ClawImpactVfx dashImpact;
        /// <summary>
        /// Set when a server-side PendingPop takes over dashCombat, so that DisposeGameplay does
        /// not dispose an object it no longer owns.
        /// </summary>
        private bool dashCombatHandedOff;
        private ConfigEntry<bool> dashEnabled;
        private ConfigEntry<float> dashDistance, dashYaw;
        private ConfigEntry<float> dashExitBlend;
        private bool fading;
        private VisualReplica replica;
        private PreviewSession session;
        private Animator native;
        /// <summary>
        /// Replica timing. started and fadeStarted are Time.time stamps. enter, exit and interrupt
        /// are blend lengths bounded at entry. lastTime and lastWeight keep the last evaluated clip
        /// time and blend weight.
        /// </summary>
        private float started, fadeStarted, lastWeight, lastTime, enter, exit, interrupt;
        private ClawClock clawClock;
        private ConvictionReward clawReward;
        /// <summary>
        /// Normalized claw progress from the previous tick, used by TickFinisher to spot a single
        /// step that jumps over the whole swipe.
        /// </summary>
        private float lastCombatProgress;
        /// <summary>
        /// Echo form captured at finisher entry. EligibleBody and LateUpdate drop the finisher if
        /// the body's current form no longer matches it.
        /// </summary>
        private bool finisherEcho;
        /// <summary>
        /// Rate limiter state for Log: events counts the lines in the current window, which began
        /// at logWindow.
        /// </summary>
        private int events;
        private float logWindow;
        /// <summary>
        /// Private game fields read through reflection and stored statically for the static patch
        /// methods. Field throws if any of them is missing or has another type, which stops Awake.
        /// </summary>
        static FieldInfo stopwatch, duration, timesAttacked, hitCount;
        static FieldInfo hasFired, inHitPause, nextState;
        private NkuhanaPresence presence;
        private Animator diagnoseAnimator;
        /// <summary>
        /// Seconds of final-pose hold added after the clip. BeginDash sets it to
        /// DashTiming.RecoveryHold, while BeginFinisher and BeginUtility set it to 0.
        /// </summary>
        private float visualHold;
        /// <summary>
        /// Starts at negative infinity so the first contact with a character's top logs at once;
        /// after that a log waits at least one second of fixed time.
        /// </summary>
        private float characterGroundLogged = float.NegativeInfinity;
        /// <summary>
        /// Disposes every lingering impact whatever its expiry. Each Dispose is guarded, so one
        /// throwing effect does not stop the others from being disposed, and the list is emptied
        /// afterwards.
        /// </summary>
        void DisposeLingering()
        {
            foreach (KeyValuePair<IDisposable, float> p in lingering)
            {
                try { if (p.Key != null) p.Key.Dispose(); } catch { }
            }
            lingering.Clear();
        }
        // Settings are snapshotted at dash start so sliders apply next cast.
        DashTuning Tuning => new DashTuning
        {
            PopDelay = popDelay.Value, FlurryDelay = flurryDelay.Value,
            FlurryDuration = flurryDuration.Value, FlurryExponent = flurryExponent.Value,
            FinalPause = finalPause.Value, FinalCoefficient = Settings.DashFinalCoefficient,
            FinalScale = finalScale.Value, HitStop = popHitStop.Value,
            SecondHang = secondHang.Value, FinalBurstScale = finalBurstScale.Value,
            SlashCoefficient = Settings.DashSlashCoefficient,
            HitboxVertical = dashHitbox.Value, HitboxSide = dashHitbox.Value,
        };
        /// <summary>
        /// The dash is available only while its setting is bound and on and its clip has loaded. A
        /// failed dash bundle leaves dashClip null, which turns the dash off without touching the
        /// claw.
        /// </summary>
        bool DashReady => dashEnabled != null && dashEnabled.Value && dashClip;
        private ConfigEntry<float> popDelay, flurryDelay, flurryDuration, flurryExponent,
            finalPause, finalCoefficient, finalScale, popHitStop, secondHang, finalBurstScale,
            slashCoefficient;
        private ConfigEntry<float> dashHitbox, dashHop;
        private ConfigEntry<string> sacrificeText, clawKeywordText, dashKeywordText, credits;
        /// <summary>
        /// Uses an exact type comparison, so subclasses of the two strikes never trigger.
        /// BladeJumpStrike always qualifies. BladeSprintStrike qualifies only while the dash is
        /// ready, so with the dash off a sprint Quickstrike starts no Special sequence.
        /// </summary>
        bool IsTrigger(object s) => s != null && (s.GetType() == typeof(BladeJumpStrike) ||
                                                 (DashReady && s.GetType() == typeof(BladeSprintStrike)));
        /// <summary>
        /// Unlike IsTrigger this uses 'is', so subclasses of the three finisher types count too.
        /// HandleSpecial swallows every Special press while any of them is the weapon state.
        /// </summary>
        static bool IsFinisher(object s) => s is AerialClawFinisher || s is SprintDashFinisher
                                            || s is UtilityComboState;
        /// <summary>
        /// sprintSequence is set in AfterSetState or in SacrificeFromUtility, and it decides which
        /// finisher a queued Special becomes.
        /// </summary>
        EntityState NewFinisher() => sprintSequence ? (EntityState)new SprintDashFinisher()
                                                    : new AerialClawFinisher();
        /// <summary>
        /// Returns the clock-scaled duration only for the claw instance currently playing. Any
        /// other instance, or a missing clock, gets the unscaled clip length.
        /// </summary>
        public static float FinisherDuration(AerialClawFinisher state)
        {
            if (instance == null || instance.playing != state || instance.clawClock == null)
                return ClipDuration;
            return instance.clawClock.Duration(ClipDuration);
        }
        /// <summary>
        /// Falls back to 59/60 s when the plugin or the claw clip is unavailable. This is the same
        /// length BeginFinisher hands to PreviewSession.
        /// </summary>
        public static float ClipDuration => instance != null && instance.clip
            ? instance.clip.length : 59f / 60f;
        /// <summary>
        /// Looks up a field and insists on its exact type, otherwise throwing
        /// MissingFieldException. Awake relies on that throw to disable the plugin, so a renamed or
        /// retyped field is never read later.
        /// </summary>
        static FieldInfo Field(Type t, string name, Type expected)
        {
            FieldInfo field = AccessTools.Field(t, name);
            if (field == null || field.FieldType != expected) throw new MissingFieldException(t.FullName, name);
            return field;
        }
        /// <summary>
        /// Patches a declared method with the named static prefix, postfix or both from this class;
        /// a null name leaves that slot empty. A missing method or a non-void return throws
        /// MissingMethodException, which Awake's catch turns into an unpatch and a disable.
        /// </summary>
        void Patch(Type t, string name, Type[] args, string prefix = null, string postfix = null)
        {
            var m = AccessTools.DeclaredMethod(t, name, args); if (m == null || m.ReturnType != typeof(void)) throw new MissingMethodException(t.FullName, name);
            harmony.Patch(m, prefix == null ? null : new HarmonyMethod(typeof(Plugin), prefix), postfix == null ? null : new HarmonyMethod(typeof(Plugin), postfix), null, null);
        }
        void Awake()
        {
            // Set before anything else so that the lambdas and patches bound below can reach the
            // plugin.
            instance = this;
            // Shared Special diagnostics carry the current sequence id, so a reservation line can
            // be matched with the RQS lines of the same sequence.
            sharedSpecial.Diagnostic = message => Log("seq=" + sequenceQueue.Id + " " + message);
            SettingsConfig.Bind(Config);
            Logger.LogInfo("[ACS] Acolyte Rebalance 2.3.4 loading from " + GetType().Assembly.Location);
            visualWarning = exception =>
            {
                Logger.LogWarning(exception);
            };
            // AerialOptions is built from the config. It later supplies the debug hotkey Toggle
            // and the Gravity, RearExtension and Expansion values used by the claw and the dash.
            aerial = new AerialOptions(Config);
                startupPlayback081 = SettingsConfig.Hidden.Bind("ClawTiming081",
                "StartupPlaybackMultiplier", 1.3f,
                new ConfigDescription("Only authored frames before active frame 34 are played faster. 1.30 is 30% faster playback, 23.0769% shorter startup. Active/recovery retain native entry attack-speed scaling; 1 restores v080 timing.",
                    new AcceptableValueRange<float>(1f, 1.3f)));
                // The accepted range is 0 to 1600. The value is read each time a ClawCombat is
                // created, locally or for a remote claw.
                upwardImpulse = SettingsConfig.Hidden.Bind("ClawKnockback071",
                "UpwardImpulseNewtonSeconds", 1350f,
                new ConfigDescription("One accepted-hit native force per enemy; 0 disables. Mass and knockup immunity respected; no dragging. v072 default 1350 Ns gives approximately 13.5 m/s to a 100 kg enemy before native caps, 1.35 m/s to 1000 kg. Set 1200 for v071 rollback; existing saved values are retained. Not final balance.",
                    new AcceptableValueRange<float>(0f, 1600f)));
            // Native effect and audio helpers. nativeVfx receives the plugin's folder path, and
            // both are disposed in OnDestroy.
            nativeVfx = new NativeVfx(Config, Path.GetDirectoryName(Info.Location));
            nativeAudio = new NativeAudio(Config);
            // NKUHANA presence gets PickupBurst as its effect callback and a logging callback, is
            // ticked in every Update and is disposed in OnDestroy.
            presence = new NkuhanaPresence(new Action<CharacterBody>(PickupBurst),
                message => Log(message));
            // Installed here and removed in OnDestroy; its ServerTick runs in FixedUpdate on a
            // server.
            BrandRecovery.Install();
            // Switch for the sequence queue. HandleSpecial consults it on every poll, and turning
            // it off while a press is queued cancels that press without spending stock.
            sequenceQueueEnabled = SettingsConfig.Hidden.Bind("ClawInput0726",
                "EnableRisingQuickstrikeQueue", true,
                "Remember one new Special press throughout this exact Rising Quickstrike, including misses. Wait for final fired recovery; pay only on validated claw entry. Holds already down at sequence entry are excluded.");
            bufferEnabled = SettingsConfig.Hidden.Bind("ClawInput060",
                "EnableSpecialBuffer", true,
                "Ordinary final-phase buffer fallback when the sequence queue is disabled. Shared native Special stock is committed only on validated entry.");
            // Buffer length. SpecialBuffer.BoundSeconds bounds it again at each use, and a bound
            // of 0 turns off capture in HandleSpecial.
            bufferSeconds = SettingsConfig.Hidden.Bind("ClawInput0723",
                "BufferSeconds", 0.5f,
                new ConfigDescription("Simulation seconds before final fired Rising Quickstrike recovery; maximum .5. 0 disables capture. A held claimed press cannot become normal Sacrifice. New versioned key leaves older saved .2 values untouched.",
                    new AcceptableValueRange<float>(0f, 0.5f)));
            // Grace length after a natural Quickstrike exit. MarkRecovery copies the bounded value
            // into the window each time recovery is marked.
            graceSeconds = SettingsConfig.Hidden.Bind("ClawInput0723",
                "PostQuickstrikeGraceSeconds", 1f,
                new ConfigDescription("Simulation seconds after natural final Quickstrike exit; maximum 1. An absolute recovery deadline prevents hit pause or repeated transitions renewing the window.",
                    new AcceptableValueRange<float>(0f, 1f)));
            // Master switch: EligibleBody returns null while it is off, so every hook falls back
            // to vanilla behaviour.
            prototype = SettingsConfig.Hidden.Bind("Prototype", "EnableContextualSpecial", true,
                "Contextual Special (jump claw, sprint dash): activation, animation, movement and detection; shares native Special stock/cooldown.");
            // Read by EligibleBody for the local player and by RemoteAttacker on the server, so
            // with it off a host also ignores reports from remote players.
            multiplayer = Config.Bind("Multiplayer", "Enable", true,
                "Claw and dash in multiplayer (every player needs this mod). Off = solo only, as before 0.10.0. The host's setting decides for remote players' damage.");
            forward = SettingsConfig.Hidden.Bind("VisualPlacement", "ForwardOffsetUnits", 0.5f, new ConfigDescription("Provisional v0.2.1 shared body/hand aim offset.", new AcceptableValueRange<float>(0f,1f)));
            // RegistrationRange sends BepInEx clamping through
            // VisualPlacement.BoundRootRegistration instead of a plain range clamp.
            registration = SettingsConfig.Hidden.Bind("VisualPlacement043", "RootRegistrationStrength", 1f, new ConfigDescription("Remove the exported clip's constant initial ROOT translation relative to the captured native ROOT, in native Animator model space before the approved +90 degree aim map. Default 1; range 0–1; 0 restores v0.4.2 placement. Both body and hand move together, blended normally; no motor displacement or arbitrary upward shift.", new RegistrationRange()));
            enterBlend = SettingsConfig.Hidden.Bind("Blending", "EntrySeconds", 0.08f, new ConfigDescription("Blend from final Quickstrike pose without retiming the clip.", new AcceptableValueRange<float>(0.02f,0.25f)));
            exitBlend = SettingsConfig.Hidden.Bind("Blending", "ExitSeconds", 0.12f, new ConfigDescription("Blend to native pose within the clip's final seconds.", new AcceptableValueRange<float>(0.02f,0.25f)));
            // Dash settings. DashReady reads the switch, and BeginDash reads the distance, yaw and
            // other values once per dash.
            dashEnabled = SettingsConfig.Hidden.Bind("SprintSpecial090", "Enable", true,
                "Sprint Quickstrike + Special plays the Sprint Special (build 1: stall, 30 m camera-aimed dash, invulnerability; no damage). SOLO; shares Special charges (5.5 s).");
            dashDistance = SettingsConfig.Hidden.Bind("SprintSpecial090", "DistanceMetres", 30f,
                new ConfigDescription("Dash distance covered during authored frames 18-28; speed scales so the distance is constant at any attack speed.",
                    new AcceptableValueRange<float>(5f, 120f)));
            dashYaw = SettingsConfig.Hidden.Bind("SprintSpecial090", "VisualYawDegrees", 0f,
                new ConfigDescription("Visual-only facing turn for the dash animation. 0 = body faces the dash direction (Unity rig check: the dash leans along model forward). The claw's +90 is a deliberate quarter-turn for the spinning claw, not an export fix. Adjust only if the dash looks sideways in game.",
                    new AcceptableValueRange<float>(-180f, 180f)));
            // Pop and flurry timing. The Tuning property copies these into a new DashTuning each
            // time it is read, so a change reaches the next dash or remote pop.
            popDelay = SettingsConfig.Hidden.Bind("SprintSpecial095", "PopDelaySeconds", 0.4f,
                new ConfigDescription("Real seconds after frame 36 before tagged enemies pop (default 0.4).",
                    new AcceptableValueRange<float>(0f, 1f)));
            popHitStop = SettingsConfig.Hidden.Bind("SprintSpecial095", "PopHitStopSeconds", 0.1f,
                new ConfigDescription("Visual hit-stop on the initial pop: popped enemies' animation freezes for this long, then resumes exactly. 0 disables. Acolyte is not frozen (her move has usually ended by the pop).",
                    new AcceptableValueRange<float>(0f, 0.25f)));
            flurryDelay = SettingsConfig.Hidden.Bind("SprintSpecial095", "FlurryDelaySeconds", 0.3f,
                new ConfigDescription("Real seconds after the pop before the first flurry slash.",
                    new AcceptableValueRange<float>(0f, 2f)));
            flurryDuration = SettingsConfig.Hidden.Bind("SprintSpecial095", "FlurryBuildUpSeconds", 1f,
                new ConfigDescription("Real seconds from the first slash to the last fast slash (slow start ~0.3 s, then accelerating rattle). Default 1.0.",
                    new AcceptableValueRange<float>(0.1f, 3f)));
            flurryExponent = SettingsConfig.Hidden.Bind("SprintSpecial095", "FlurryAccelerationExponent", 0.6f,
                new ConfigDescription("Slash spacing curve: 1 = even; lower = slower start and faster finish. Default 0.6.",
                    new AcceptableValueRange<float>(0.2f, 1f)));
            finalPause = SettingsConfig.Hidden.Bind("SprintSpecial095", "FinalPauseSeconds", 0.4f,
                new ConfigDescription("Pause before the heavy final slash (default 0.4). 0 = no separate final slash (0.9.2 behaviour).",
                    new AcceptableValueRange<float>(0f, 1f)));
            finalCoefficient = SettingsConfig.Hidden.Bind("SprintSpecial095", "FinalSlashDamageCoefficient", 4.4f, new ConfigDescription("Damage of the heavy final slash (4.4 = 440%). With 10 slashes at 1x attack speed: 9 x 40% + 440% = 800%.", new AcceptableValueRange<float>(0.1f, 20f)));
            slashCoefficient = SettingsConfig.Hidden.Bind("SprintSpecial095", "SlashDamageCoefficient", 0.4f, new ConfigDescription("Damage of each lesser flurry slash (0.4 = 40%). Extra slashes from attack speed add this amount each.", new AcceptableValueRange<float>(0.05f, 5f)));
            credits = Config.Bind("About", "Credits", "Made by MiraDex & PellaTo", "Acolyte Rebalance. Made by MiraDex & PellaTo.");
            dashHitbox = SettingsConfig.Hidden.Bind("SprintSpecial097", "HitboxMultiplier", 5f,
                new ConfigDescription("Dash tag volume relative to her body, in every direction (width and height). 1 = body-sized.",
                    new AcceptableValueRange<float>(1f, 6f)));
            dashHop = SettingsConfig.Hidden.Bind("SprintSpecial096", "Frame36HopSpeed", 12f,
                new ConfigDescription("Small upward drift at frame 36, like the claw's hop (same default speed, m/s). Airborne only. 0 = off.",
                    new AcceptableValueRange<float>(0f, 12f)));
            // The tooltip texts are pushed into SkillTextPatch now and again from each
            // SettingChanged handler, so edits take effect without a restart.
            sacrificeText = SettingsConfig.Hidden.Bind("Language097", "SacrificeDescription",
                "<style=cIsUtility>Agile</style>. Deal <style=cIsDamage>500% damage</style>, and gain 2 <style=cIsDamage>Convictions</style>. Kills grant an extra Conviction. At <style=cIsDamage>7</style> Convictions, invoke your <style=cIsHealth>Litany</style>. Holds <style=cIsUtility>2 charges</style>.\nActivate Sacrifice while using <style=cIsDamage>quickstrike</style> to perform unique attacks.",
                "English Sacrifice description shown in the loadout/skill tooltip. Unity rich text allowed. Empty = native game text.");
            AcolyteRebalance.SkillTextPatch.SacrificeDescription = sacrificeText.Value;
            sacrificeText.SettingChanged += (_, __) => AcolyteRebalance.SkillTextPatch.SacrificeDescription = sacrificeText.Value;
            clawKeywordText = SettingsConfig.Hidden.Bind("Language097", "ClawKeyword",
                "<style=cKeywordName>Claw</style><style=cSub>Use Sacrifice during a jump Quickstrike. Slash around you for <style=cIsDamage>800% damage</style> and <style=cIsDamage>Weaken</style> enemies. Grants <style=cIsHealing>recoverable health</style> on hit.</style>",
                "Keyword card under Sacrifice for the claw. Empty = hidden text (token).");
            dashKeywordText = SettingsConfig.Hidden.Bind("Language097", "DashKeyword",
                "<style=cKeywordName>Dash</style><style=cSub>Use Sacrifice during a sprint Quickstrike. Dash through enemies, then burst them for <style=cIsDamage>1200% damage</style>, reduced per extra enemy. Burst enemies <style=cIsHealth>can't heal</style> for 6s. <style=cIsHealing>Heals</style> from your <style=cIsHealing>recoverable health</style>. Hit a <style=cIsUtility>single enemy</style> for bonus damage.</style>",
                "Keyword card under Sacrifice for the dash.");
            AcolyteRebalance.SkillTextPatch.ClawKeyword = clawKeywordText.Value;
            AcolyteRebalance.SkillTextPatch.DashKeyword = dashKeywordText.Value;
            clawKeywordText.SettingChanged += (_, __) => AcolyteRebalance.SkillTextPatch.ClawKeyword = clawKeywordText.Value;
            dashKeywordText.SettingChanged += (_, __) => AcolyteRebalance.SkillTextPatch.DashKeyword = dashKeywordText.Value;
            finalScale = SettingsConfig.Hidden.Bind("SprintSpecial095", "FinalSlashVisualScale", 2f,
                new ConfigDescription("Size of the final slash's swing relative to normal slashes. Visual only.",
                    new AcceptableValueRange<float>(1f, 4f)));
            finalBurstScale = SettingsConfig.Hidden.Bind("SprintSpecial095", "FinalBurstScale", 1f,
                new ConfigDescription("Size of the final slash's burst relative to the pop's burst (green orb removed). 1 = same size as the pop; 0 = no burst. The pop should stay the strongest-looking hit.",
                    new AcceptableValueRange<float>(0f, 2f)));
            secondHang = SettingsConfig.Hidden.Bind("SprintSpecial095", "SecondHangSeconds", 0f,
                new ConfigDescription("Optional extra hang ('rapid pops, then pop---pop'): after the rattle, wait this long, one lone slash, then FinalPauseSeconds, then the final. 0 = off (single 0.4 s hang). Try 0.15-0.25.",
                    new AcceptableValueRange<float>(0f, 1f)));
            // The dash and both utility combos use this exit blend, and ObserveEnter applies it to
            // dash and utility observers too; the claw keeps Blending.ExitSeconds.
            dashExitBlend = SettingsConfig.Hidden.Bind("SprintSpecial091", "ExitBlendSeconds", 0.25f,
                new ConfigDescription("Dash-only blend from the held final pose back to native (claw keeps Blending.ExitSeconds). Longer = softer ending.",
                    new AcceptableValueRange<float>(0.02f, 0.25f)));
            // The utility combo settings are bound in their own method.
            BindUtility();
            interruptBlend = SettingsConfig.Hidden.Bind("Blending", "InterruptionSeconds", 0.08f, new ConfigDescription("Visual fade to native after landing/stun/state exit. Death/form/model loss restores immediately.", new AcceptableValueRange<float>(0.02f,0.25f)));
            // Everything up to the end of this try must succeed. Any exception is logged, the
            // patches made so far are removed and the component is disabled.
            try
            {
                // The main bundle is required: without the jump clip, the hand mesh and the rig
                // contract the claw cannot run, so a missing file stops setup.
                bundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Info.Location),"acolyte-animation-test"));
                if (bundle == null) throw new InvalidOperationException("Companion animation bundle missing");
                clip = bundle.LoadAsset<AnimationClip>("Assets/Experiment/Alrilio_JumpM1Special_NativeBindings.anim");
                string hitboxPath = Path.Combine(Path.GetDirectoryName(Info.Location), "acolyte-hitbox-debug");
                // The hitbox debug bundle is optional. When it is absent, only a verbose message
                // is logged; when it loads without a supported shader, a warning is logged and
                // setup continues.
                if (!File.Exists(hitboxPath))
                {
                    if (Settings.Verbose) Logger.LogInfo("[ACS] hitbox debug bundle not installed (release package); F7 hitbox view unavailable");
                }
                else try
                {
                    debugBundle = AssetBundle.LoadFromFile(hitboxPath);
                    if (debugBundle) debugShader = debugBundle.LoadAsset<Shader>("Assets/Debug/ClawDebug.shader");
                    if (debugShader == null || !debugShader.isSupported)
                        throw new InvalidOperationException(
                            "Hitbox shader missing/unsupported; check companion acolyte-hitbox-debug bundle and graphics API");
                }
                catch (Exception exception) { Logger.LogWarning(exception); }
                hand = bundle.LoadAsset<Mesh>("Assets/Experiment/Native_HandOnly_AnimationSpecific.asset");
                // Sprint Special clip; a failure here disables only the dash.
                try
                {
                    // The sprint special bundle has its own try. Any failure sets dashClip to null
                    // and logs, so DashReady becomes false while the claw keeps working.
                    sprintBundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(
                        Info.Location), "acolyte-sprint-special"));
                    if (sprintBundle)
                        dashClip = sprintBundle.LoadAsset<AnimationClip>(
                            "Assets/Output/Alrilio_SprintSpecial_NativeBindings.anim");
                    if (!dashClip) throw new InvalidOperationException(
                        "Sprint Special bundle/clip missing; dash disabled, claw unaffected");
                    // Clips with animation events or in the legacy format are refused; LoadClip
                    // applies the same rule to the utility clips.
                    if (dashClip.events.Length != 0 || dashClip.legacy)
                        throw new InvalidOperationException("Unexpected Sprint Special clip");
                    if (Settings.Verbose)
                        Logger.LogInfo("[ACS] Sprint Special clip " + dashClip.name
                                       + " length=" + dashClip.length);
                }
                catch (Exception exception) { dashClip = null; Logger.LogWarning(exception.Message); }
                // The utility clips load through LoadClip, which catches its own failures, so a
                // missing utility bundle disables only its combo.
                LoadUtility();
                var contractAsset = bundle.LoadAsset<TextAsset>("Assets/Experiment/integration-contract.json");
                // Unity's overloaded null test on these assets also catches failed loads, not only
                // missing references.
                if (!clip || !hand || !contractAsset) throw new InvalidOperationException("Animation assets missing");
                contract = JsonUtility.FromJson<IntegrationContract>(contractAsset.text);
                if (contract == null || contract.paths == null || contract.handBonePaths == null || contract.layers == null) throw new InvalidOperationException("Rig contract missing");
                stopwatch = Field(typeof(BaseBladeCombo), "stopwatch", typeof(float));
                duration = Field(typeof(BaseBladeCombo), "duration", typeof(float));
                timesAttacked = Field(typeof(BaseBladeComboRepeating), "timesAttacked", typeof(int));
                hitCount = Field(typeof(BaseBladeComboRepeating), "hitCount", typeof(int));
                hasFired = Field(typeof(BaseBladeCombo), "hasFired", typeof(bool));
                inHitPause = Field(typeof(BaseBladeCombo), "inHitPause", typeof(bool));
                nextState = Field(typeof(EntityStateMachine), "nextState", typeof(EntityState));
                // Harmony is created only after all reflection lookups pass. An earlier failure
                // leaves harmony null, and the catch's UnpatchAll is skipped.
                harmony = new Harmony(Guid);
                // It receives the same Harmony instance and logger. An unvalidated result counts
                // as a setup failure and disables the whole plugin.
                rebalance = new AcolyteRebalance.Plugin();
                rebalance.Initialize(Logger, harmony);
                if (!rebalance.Validated)
                    throw new InvalidOperationException("Acolyte Rebalance could not apply its game patches (game update?); mod disabled");
                // RunRecharge gets a prefix so that BeforeRecharge can hold back recharge while
                // sharedSpecial asks for it. The exact signature and the void return are checked
                // first.
                var recharge = AccessTools.DeclaredMethod(typeof(GenericSkill), "RunRecharge",
                    new[] { typeof(float), typeof(bool) });
                if (recharge == null || recharge.ReturnType != typeof(void))
                    throw new MissingMethodException("GenericSkill.RunRecharge(float,bool)");
                harmony.Patch(recharge, new HarmonyMethod(typeof(Plugin), nameof(BeforeRecharge)),
                    null, null);
                // NoGrace patches with the same Harmony instance and reports its problems as
                // warnings; SacrificeLifesteal then reaches NoGrace through the hook set next.
                NoGrace.PatchColor(harmony, m => Logger.LogWarning("[ACS] " + m));
                SacrificeLifesteal.NoGraceHook = (attacker, victim, info) =>
                    NoGrace.ExpungeForSacrifice(attacker, victim, info);
                // Hook map: the repeating strike's FixedUpdate postfix and the blade combo's
                // AuthorityFixedUpdate prefix poll Special during a Quickstrike. The SetState and
                // SetNextState hooks watch weapon transitions, GatherInputs records presses during
                // a utility combo, and HandleSkill intercepts every skill slot.
                Patch(typeof(BaseBladeComboRepeating), "FixedUpdate", Type.EmptyTypes, null, "AfterRepeatingUpdate");
                Patch(typeof(BaseBladeCombo), "AuthorityFixedUpdate", Type.EmptyTypes, "BeforeBladeAuthority");
                Patch(typeof(EntityStateMachine), "SetState", new[] { typeof(EntityState) }, "BeforeSetState", "AfterSetState");
                Patch(typeof(EntityStateMachine), "SetNextState", new[] { typeof(EntityState) }, null, "AfterSetNextState");
                Patch(typeof(AcolyteCharacterMain), "GatherInputs", Type.EmptyTypes, "BeforeAcolyteGatherInputs");
                Patch(typeof(EntityStates.GenericCharacterMain), "HandleSkill", new[] { typeof(GenericSkill), typeof(RoR2.InputBankTest.ButtonState).MakeByRefType() }, "BeforeHandleSkill");
                // Adds the custom entity states to the game's content and routes body destruction
                // and scene changes to this plugin. Networking is installed next, then obsolete
                // config entries are removed.
                ContentManager.collectContentPackProviders += AddContent;
                CharacterBody.onBodyDestroyGlobal += BodyRemoved; UnityEngine.SceneManagement.SceneManager.activeSceneChanged += SceneChanged;
                InstallNetwork();
                SettingsConfig.RemoveOldEntries(Config, m => Logger.LogInfo("[ACS] " + m));
                Logger.LogInfo("[ACS] Acolyte Rebalance 1.4.0 ready (multiplayer=" + multiplayer.Value + ")");
            }
            catch (Exception exception)
            {
                // harmony is still null if setup failed before its creation, and rebalance is null
                // if it failed before that; the null-conditional calls cover both cases. Disabling
                // the component makes every hook return early, because each one checks enabled.
                Logger.LogError(exception);
                harmony?.UnpatchAll(harmony.Id); rebalance?.Dispose();
                enabled = false;
            }
        }
        /// <summary>
        /// StateContent supplies the custom states; HandleSpecial refuses any finisher whose type
        /// has no catalog index.
        /// </summary>
        void AddContent(ContentManager.AddContentPackProviderDelegate add) => add(new StateContent());
        /// <summary>
        /// Animator state names used only to build diagnostic lines; a hash that is not in this
        /// list is printed as its number.
        /// </summary>
        static readonly string[] KnownStates = { "Idle", "Run", "IdleIn", "Spawn1", "Sprint", "AscendDescend", "Jump",
            "Empty", "BufferEmpty", "Swing1", "Swing2", "Swing3", "Swing1End", "Swing2End", "Swing3End",
            "SwingSprintStart", "SwingSprint1", "SwingSprint2", "SwingSprintExit", "SwingJumpStart",
            "SwingJump", "SwingJumpExi", "BladeDash", "BladeToss", "BladeCatch", "Javelin", "BolaThrow",
            "StabCombo1", "StabCombo2", "StabCombo3", "Sacrifice", "AimSacrifice", "SacLoop",
            "BackpackEnter", "BackpackExit" };

        /// <summary>
        /// Target state for resetting override and gesture layers; a layer without it is left
        /// alone.
        /// </summary>
        static readonly int BufferEmpty = Animator.StringToHash("BufferEmpty");
        /// <summary>
        /// Hashes each known name in turn until one matches the given hash. It is used only when
        /// building diagnostic lines.
        /// </summary>
        static string StateName(int hash)
        {
            foreach (string s in KnownStates) if (Animator.StringToHash(s) == hash) return s;
            return hash.ToString();
        }

        /// <summary>
        /// Pending diagnostic times in ascending order. EndDash fills it with three times after a
        /// dash exit when verbose logging is on.
        /// </summary>
        readonly List<float> diagnoseAt = new List<float>();
        /// <summary>
        /// Handles at most one due entry per frame. It waits until Time.time reaches the earliest
        /// time, removes that entry and logs the Body and override layers with the weapon state. A
        /// destroyed animator drops all remaining entries.
        /// </summary>
        void TickAnimatorDiagnostics()
        {
            if (diagnoseAt.Count == 0) return;
            if (!diagnoseAnimator) { diagnoseAt.Clear(); return; }
            if (Time.time < diagnoseAt[0]) return;
            diagnoseAt.RemoveAt(0);
            Animator a = diagnoseAnimator;
            var sbState = new System.Text.StringBuilder("DASH_AFTER native");
            for (int i = 0; i < a.layerCount; i++)
            {
                string n = a.GetLayerName(i);
                if (n != "Body" && n.IndexOf("Override", StringComparison.Ordinal) < 0) continue;
                AnimatorStateInfo cur = a.GetCurrentAnimatorStateInfo(i);
                sbState.Append(" [" + n + "=" + StateName(cur.shortNameHash)
                    + " t=" + cur.normalizedTime.ToString("0.00")
                    + " w=" + a.GetLayerWeight(i).ToString("0.00")
                    + (a.IsInTransition(i) ? " ->" + StateName(a.GetNextAnimatorStateInfo(i).shortNameHash) : "") + "]");
            }
            EntityState ws = weapon ? weapon.state : null;
            sbState.Append(" weapon=" + (ws != null ? ws.GetType().Name : "none")
                + " sprinting=" + (owner && owner.isSprinting)
                + " grounded=" + (owner && owner.characterMotor && owner.characterMotor.isGrounded));
            Log(sbState.ToString());
        }

        /// <summary>
        /// Cross-fades each override or gesture layer of the given Animator to BufferEmpty over 0.1
        /// s of fixed time. The base layer and any layer without that state are skipped. A failure
        /// is passed to log and swallowed.
        /// </summary>
        public static void ResetNativeOverrides(Animator a, Action<string> log)
        {
            if (!a) return;
            try
            {
                for (int i = 1; i < a.layerCount; i++)
                {
                    string n = a.GetLayerName(i) ?? "";
                    if (n.IndexOf("Override", StringComparison.OrdinalIgnoreCase) < 0
                        && n.IndexOf("Gesture", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    if (!a.HasState(i, BufferEmpty)) continue;
                    a.CrossFadeInFixedTime(BufferEmpty, 0.1f, i);
                }
            }
            catch (Exception e) { if (log != null) log("DASH native layer reset: " + e.Message); }
        }
        // NKUHANA pickup burst, shown on clients.
        void PickupBurst(CharacterBody b)
        {
            // Effects are spawned only where a client is running. The burst goes into lingering
            // and is disposed 1.5 s later by FixedUpdate.
            if (!b || !NetworkClient.active) return;
            try
            {
                if (nativeVfx != null)
                {
                    ClawImpactVfx burst = nativeVfx.CreateImpact(ModelScale(b.gameObject),
                        () => Quaternion.identity, Log, 1.5f, true, true);
                    burst.Hit(b.corePosition);
                    lingering.Add(new KeyValuePair<IDisposable, float>(burst, Time.time + 1.5f));
                }
                Util.PlaySound("Play_acolyte_Sacrifice_Crush", b.gameObject);
            }
            catch (Exception e) { Log("NKUHANA pickup burst: " + e.Message); }
        }

        /// <summary>
        /// Returns the single local Acolyte body that may use the contextual Special, or null. It
        /// needs exactly one local user, a running and unpaused game, the setting on, effective
        /// authority, no UI focus, a supported form, the same echo form while a finisher plays,
        /// every needed component, and the Body machine in AcolyteCharacterMain.
        /// </summary>
        CharacterBody EligibleBody()
        {
            var users = LocalUserManager.readOnlyLocalUsersList;
            if (!prototype.Value || users.Count != 1 || !Run.instance
                || Time.timeScale <= 0f) return null;
            // With multiplayer off, only a solo server run qualifies.
            if (!multiplayer.Value && (!NetworkServer.active
                || NetworkUser.readOnlyInstancesList.Count != 1)) return null;
            LocalUser user = users[0];
            CharacterBody body = user.cachedBody;
            if (!body || !body.isPlayerControlled || !body.hasEffectiveAuthority || user.isUIFocused
                || body.bodyIndex != BodyCatalog.FindBodyIndex("AcolyteBody")
                || !body.healthComponent || !body.healthComponent.alive) return null;
            AcolyteFormController form = body.GetComponent<AcolyteFormController>();
            AcolyteBodySwapController swap = body.GetComponent<AcolyteBodySwapController>();
            EntityStateMachine backpack = EntityStateMachine.FindByCustomName(body.gameObject, "Backpack");
            if (!ClawForm.Supported(form, swap, backpack?.state) || (playing != null
                && finisherEcho != form.isEchoForm) || !body.inputBank
                || !body.characterMotor || !body.modelLocator || !body.modelLocator.modelAnimator) return null;
            EntityStateMachine eligibleBodyMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (!eligibleBodyMachine || !(eligibleBodyMachine.state is AcolyteCharacterMain)) return null;
            return body;
        }
        /// <summary>
        /// Binding to a different body first runs Clear for the old one. The result is false unless
        /// the body is eligible and has a Weapon state machine.
        /// </summary>
        bool Bind(CharacterBody b)
        {
            if (!b || EligibleBody() != b) return false;
            if (owner != b) { Clear(); owner = b; weapon = EntityStateMachine.FindByCustomName(b.gameObject, "Weapon"); }
            return weapon;
        }

        /// <summary>
        /// Standing on another character counts as airborne, so landing on an enemy does not
        /// trigger the landing rules. This case logs at most once per second of fixed time.
        /// </summary>
        bool TerrainGrounded(CharacterBody b)
        {
            if (!b || !b.characterMotor) return false;
            if (GroundContact.OnCharacter(b.characterMotor))
            {
                if (Time.fixedTime - characterGroundLogged >= 1f)
                { characterGroundLogged = Time.fixedTime; Log("GROUND_ON_CHARACTER treated as airborne seq=" + sequenceQueue.Id); }
                return false;
            }
            return b.characterMotor.isGrounded;
        }
        /// <summary>
        /// Feeds the strike's private counters, flags and clocks to RecoveryPhase.IsFinalRecovery.
        /// HandleSpecial and TryEnterUtility wait for this result before entering a follow-up.
        /// </summary>
        bool Recovery(BaseBladeComboRepeating s) => RecoveryPhase.IsFinalRecovery(
            (int)timesAttacked.GetValue(s), (int)hitCount.GetValue(s),
            (bool)hasFired.GetValue(s), (bool)inHitPause.GetValue(s),
            (float)stopwatch.GetValue(s), s.attackEndTime, (float)duration.GetValue(s));
        /// <summary>
        /// Opens the window with an end slack of the strike's remaining time plus two fixed steps.
        /// Example: duration 0.8, stopwatch 0.5 and a fixed step of 0.02 give 0.3 + 0.04 = 0.34 s.
        /// Once stopwatch passes duration, the first term is clamped to 0, leaving 0.04 s.
        /// </summary>
        void MarkRecovery(BaseBladeComboRepeating s)
        {
            window.GraceSeconds = ContextWindow.BoundGrace(graceSeconds.Value);
            float slack = Mathf.Max(0f, (float)duration.GetValue(s) - (float)stopwatch.GetValue(s))
                          + 2f * Time.fixedDeltaTime;
            if (window.Recovery(s, Time.fixedTime, slack))
                Log("WINDOW_OPEN finalPhase=" + timesAttacked.GetValue(s) + "/"
                    + hitCount.GetValue(s) + " stateClock=" + stopwatch.GetValue(s));
        }
        /// <summary>
        /// Ends the current press opportunity by clearing the queue, the window and the buffer. The
        /// summary line is logged only when a sequence or a window was active.
        /// </summary>
        void ClearOpportunity(string reason = "context cleared")
        {
            if (sequenceQueue.HasSequence || window.Sequence != null)
                Log("RQS_END seq=" + sequenceQueue.Id + " queued=" + sequenceQueue.Queued
                    + " attempted=" + sequenceQueue.Attempted + " reason=" + reason
                    + " spent=0_at_queue");
            sequenceQueue.Clear();
            window.Clear(); specialBuffer.Clear();
        }
        /// <summary>
        /// Drops a finisher that is queued but not yet entered. It logs the weapon machine's
        /// current and pending states, then releases the reservation and clears the opportunity. It
        /// does nothing when no finisher is queued.
        /// </summary>
        void CancelQueued(string reason)
        {
            if (authorized == null) return;
            Log("ENTER_REJECT seq=" + sequenceQueue.Id + " reason=" + reason
                + " machine=" + (weapon ? weapon.customName : "missing")
                + " current=" + weapon?.state?.GetType().Name
                + " pending=" + (weapon ? nextState.GetValue(weapon)?.GetType().Name : "missing")
                + " grounded=" + (owner && owner.characterMotor && owner.characterMotor.isGrounded));
            authorized = null; sharedSpecial.Clear(); ClearOpportunity("context cleared");
        }
        /// <summary>
        /// Postfix on SetNextState. If anything replaces the reserved finisher as the weapon
        /// machine's pending state, the reservation is released through CancelQueued.
        /// </summary>
        static void AfterSetNextState(EntityStateMachine __instance)
        {
            Plugin p = instance;
            if (p == null || !p.enabled || __instance != p.weapon
                || p.authorized == null || !p.sharedSpecial.IsReserved(p.authorized)) return;
            if (nextState.GetValue(__instance) != p.authorized)
                p.CancelQueued("pending request replaced");
        }
        /// <summary>
        /// Postfix on the repeating strike's FixedUpdate. During an active trigger sequence it logs
        /// phase changes and runs HandleSpecial on the input bank's Special button, so the press is
        /// examined every fixed step of the strike as well as in the body's own skill handling.
        /// </summary>
        static void AfterRepeatingUpdate(BaseBladeComboRepeating __instance)
        {
            Plugin p = instance;
            if (p == null || !p.enabled || !p.IsTrigger(__instance)) return;
            try
            {
                var state = __instance;
                if (!p.Bind(state.outer.commonComponents.characterBody) || p.weapon.state != state
                    || !p.sequenceQueue.Active(state)) return;
                int phase = (int)timesAttacked.GetValue(state);
                if (p.sequenceQueue.PhaseChanged(phase))
                    p.Log("RQS_PHASE seq=" + p.sequenceQueue.Id + " phase=" + phase + "/"
                        + hitCount.GetValue(state) + " queued=" + p.sequenceQueue.Queued);
                // Passing the input bank's field by ref lets HandleSpecial mark the press as
                // claimed on the shared input itself.
                p.HandleSpecial(p.owner, ref p.owner.inputBank.skill4);
            }
            catch (Exception e) { p.Fail(e); }
        }
        /// <summary>
        /// Prefix on the blade combo's AuthorityFixedUpdate. A queued utility combo is entered
        /// first and then suppresses the original; otherwise Special is polled as in
        /// AfterRepeatingUpdate.
        /// </summary>
        static bool BeforeBladeAuthority(BaseBladeCombo __instance)
        {
            Plugin p = instance;
            if (p == null || !p.enabled) return true;
            try
            {
                if ((__instance.GetType() == typeof(BladeSprintStrike)
                     || __instance.GetType() == typeof(BladeJumpStrike))
                    && p.TryEnterUtility((BaseBladeComboRepeating)__instance))
                    return false;
                if (p.IsTrigger(__instance)
                    && p.Bind(__instance.outer.commonComponents.characterBody)
                    && p.weapon.state == __instance && p.sequenceQueue.Active(__instance))
                    p.HandleSpecial(p.owner, ref p.owner.inputBank.skill4);
            }
            catch (Exception e) { p.Fail(e); }
            // Harmony skips the original method when a prefix returns false. Here that happens
            // while the reserved finisher is the pending next state and this strike is still
            // current, so the strike's authority logic does not run while its replacement waits.
            // After SetState makes the finisher current, weapon.state differs and the original
            // runs again.
            return p.authorized == null || !p.weapon || p.weapon.state != __instance
                || nextState.GetValue(p.weapon) != p.authorized;
        }
        /// <summary>
        /// Prefix on SetState for the weapon machine. Entering the reserved finisher is logged;
        /// entering any other state cancels the reservation. When a jump or sprint strike is being
        /// left, recovery is checked one last time and the window learns whether the exit was
        /// natural.
        /// </summary>
        static void BeforeSetState(EntityStateMachine __instance, EntityState newState)
        {
            Plugin p = instance;
            if (p == null || !p.enabled || __instance != p.weapon) return;
            try
            {
                if (p.authorized != null)
                {
                    if (newState == p.authorized)
                        p.Log("ENTER_ATTEMPT seq=" + p.sequenceQueue.Id + " machine=" + __instance.customName
                            + " reserved=" + p.sharedSpecial.IsReserved(newState)
                            + " stock=" + p.owner?.skillLocator?.special?.stock);
                    else p.CancelQueued("different state entered: " + newState?.GetType().FullName);
                }
                BaseBladeComboRepeating strike = __instance.state as BaseBladeComboRepeating;
                if (strike != null && (strike is BladeJumpStrike || strike is BladeSprintStrike))
                {
                    if (p.Recovery(strike)) p.MarkRecovery(strike);
                    // A natural exit goes to Idle after the strike's stopwatch has reached its
                    // duration. Any other exit clears the opportunity, while a natural one may
                    // open the post-Quickstrike grace.
                    bool natural = newState is Idle && (float)stopwatch.GetValue(strike) >= (float)duration.GetValue(strike);
                    p.Log("RQS_EXIT seq=" + p.sequenceQueue.Id + " natural=" + natural
                        + " queued=" + p.sequenceQueue.Queued
                        + " phase=" + timesAttacked.GetValue(strike) + "/" + hitCount.GetValue(strike)
                        + " fired=" + hasFired.GetValue(strike) + " paused=" + inHitPause.GetValue(strike)
                        + " clock=" + stopwatch.GetValue(strike) + " duration=" + duration.GetValue(strike)
                        + " recovery=" + p.Recovery(strike) + " next=" + newState?.GetType().Name);
                    p.window.Exit(strike, natural, Time.fixedTime);
                    if (!natural) p.ClearOpportunity("Weapon exit to " + newState?.GetType().Name);
                    if (natural && p.window.Eligible(newState, true, Time.fixedTime))
                        p.Log("GRACE_OPEN expires=" + p.window.GraceDeadline);
                }
            }
            catch (Exception e) { p.Fail(e); }
        }
        /// <summary>
        /// Postfix on SetState. If the owner's Body machine leaves AcolyteCharacterMain, everything
        /// is cancelled and the replica fades. On the weapon machine, a trigger state starts a new
        /// sequence and window, and any state other than Idle ends the opportunity, so grace
        /// survives only a return to Idle.
        /// </summary>
        static void AfterSetState(EntityStateMachine __instance, EntityState newState)
        {
            Plugin p = instance;
            if (p == null || !p.enabled) return;
            try
            {
                if (p.owner && __instance.gameObject == p.owner.gameObject
                    && __instance.customName == "Body" && !(newState is AcolyteCharacterMain))
                { p.CancelQueued("Body interrupted: " + newState.GetType().FullName); p.ClearOpportunity("Body interruption: " + newState.GetType().FullName); p.Fade(); return; }
                CharacterBody b = p.EligibleBody();
                if (!b || __instance.gameObject != b.gameObject) return;
                if (!p.Bind(b) || __instance != p.weapon) return;
                if (p.IsTrigger(newState))
                {
                    p.ClearOpportunity("new Rising Quickstrike");
                    p.window.Begin(newState);
                    p.sprintSequence = newState.GetType() == typeof(BladeSprintStrike);
                    // The hold at entry and the last press stamp are recorded, so a button already
                    // down when the Quickstrike begins is not taken for a new press.
                    p.sequenceQueue.Begin(newState, b.inputBank.skill4.down, p.TerrainGrounded(b),
                        b.inputBank.skill4.lastPressedTimeStamp);
                    p.Log("RQS_START seq=" + p.sequenceQueue.Id + " kind=" + (p.sprintSequence ? "sprint" : "rising")
                        + " heldAtEntry=" + b.inputBank.skill4.down + " grounded=" + b.characterMotor.isGrounded
                        + " phase=" + timesAttacked.GetValue(newState) + "/" + hitCount.GetValue(newState));
                }
                else if (!(newState is Idle)) p.ClearOpportunity("context cleared");
                // A reservation is also dropped when the weapon enters a state that is neither a
                // trigger nor the reserved finisher.
                if (p.authorized != null && !p.IsTrigger(newState) && newState != p.authorized) p.authorized = null;
            }
            catch (Exception e) { p.Fail(e); }
        }
        /// <summary>
        /// Prefix on the body's HandleSkill; returning false skips the vanilla skill use. If the
        /// handler throws, non-Special slots fall back to vanilla, but for Special the press is
        /// claimed and vanilla is skipped, so a failure never turns the press into a normal
        /// Sacrifice.
        /// </summary>
        static bool BeforeHandleSkill(EntityStates.GenericCharacterMain __instance, GenericSkill skillSlot, ref RoR2.InputBankTest.ButtonState buttonState)
        {
            Plugin p = instance;
            var common = __instance.outer.commonComponents;
            if (p == null || !p.enabled || !skillSlot || !common.skillLocator) return true;
            // Non-Special slots go through the utility combo handling.
            if (skillSlot != common.skillLocator.special)
            {
                try { return p.HandleOtherSkill(common.characterBody, skillSlot, ref buttonState); }
                catch (Exception e) { p.Fail(e); return true; }
            }
            try { return p.HandleSpecial(common.characterBody, ref buttonState); }
            catch (Exception e) { p.Fail(e); buttonState.hasPressBeenClaimed = true; return false; }
        }
        /// <summary>
        /// Needs at least one stock, readiness and no cooldown block on the Special slot.
        /// </summary>
        bool SpecialReady()
        {
            GenericSkill special = owner.skillLocator.special;
            return special && special.stock >= 1 && special.IsReady() && !special.isCooldownBlocked;
        }
        /// <summary>
        /// Decides what a Special press does: true lets vanilla Sacrifice run, false swallows the
        /// press. Out of context the press passes through unless it is an already claimed hold.
        /// During a finisher or reservation it is swallowed. In a trigger Quickstrike a fresh press
        /// is captured and held until final recovery or grace, then becomes a queued finisher with
        /// reserved stock.
        /// </summary>
        bool HandleSpecial(CharacterBody b, ref RoR2.InputBankTest.ButtonState button)
        {
            // Only a press on the currently bound body can count as a claimed hold.
            bool claimedHold = owner == b && specialPress.Blocks(button.down);
            if (!Bind(b))
            {
                if (owner && owner == b) ClearOpportunity("invalid body/authority/form/solo context");
                if (claimedHold) { button.hasPressBeenClaimed = true; return false; }     // stale claimed hold never becomes normal
                // normal Sacrifice
                return true;
            }
            // While a finisher runs or waits, every Special press is absorbed and remembered as
            // claimed, so it can neither queue a second finisher nor reach vanilla.
            if (IsFinisher(weapon.state) || authorized != null)
            {
                if (button.down) { button.hasPressBeenClaimed = true; specialPress.Claim(); }
                return false;
            }
            EntityState state = weapon.state;
            bool trigger = IsTrigger(state) && sequenceQueue.Active(state);
            // Recovery is marked again on each poll, so every call passes the strike's current
            // remaining time as slack.
            if (trigger && Recovery((BaseBladeComboRepeating)state))
                MarkRecovery((BaseBladeComboRepeating)state);
            // Landing ends a jump sequence. When she stands on terrain outside a trigger, or
            // inside one that the queue reports as landed, the opportunity clears and the press
            // goes to vanilla unless it is a claimed hold. Sprint sequences skip this check.
            if (!sprintSequence && TerrainGrounded(b)
                && (!trigger || sequenceQueue.Landed(true)))
            { ClearOpportunity("landing"); if (claimedHold) { button.hasPressBeenClaimed = true; return false; } return true; }
            // Otherwise the queue is told the current terrain ground state on every poll.
            if (trigger) sequenceQueue.Landed(TerrainGrounded(b));
            if (!bufferEnabled.Value) specialBuffer.Clear();
            if (!sequenceQueueEnabled.Value && sequenceQueue.Queued)
            { sequenceQueue.CancelInput(); Log("RQS_CANCEL seq=" + sequenceQueue.Id + " reason=queue disabled spent=0"); }
            // A fresh press is observed anywhere in this exact Quickstrike and held while window opens.
            bool rememberedNewDown = trigger && sequenceQueue.ObserveDown(button.down);
            // sequenceQueue.Fresh weighs the down state, the native or remembered edge, the
            // claimed flag and the press timestamp to decide whether this press is new to the
            // sequence.
            bool fresh = trigger && sequenceQueue.Fresh(button.down,
                button.justPressed
                || rememberedNewDown, button.hasPressBeenClaimed, button.lastPressedTimeStamp);
            // Inside a Quickstrike only a fresh edge may capture. Outside, Sacrifice
            // keeps its native held first-use convenience, without debt permission.
            bool pressEdge = trigger ? (fresh && (!claimedHold || button.justPressed))
                                     : (!claimedHold && SpecialPress.Fresh(button.down, button.justPressed,
                                                                     button.hasPressBeenClaimed));
            // Notice gates the RQS_PRESS log line; RQS_REJECT follows when the press was not a
            // usable edge.
            if (trigger && sequenceQueueEnabled.Value)
            {
                if (rememberedNewDown || (button.justPressed && !button.hasPressBeenClaimed))
                    if (sequenceQueue.Notice())
                    {
                        Log("RQS_PRESS seq=" + sequenceQueue.Id + " phase=" + timesAttacked.GetValue(state) + "/" + hitCount.GetValue(state) + " nativeEdge=" + button.justPressed + " claimed=" + button.hasPressBeenClaimed + " fresh=" + pressEdge);
                        if (!pressEdge) Log("RQS_REJECT seq=" + sequenceQueue.Id + " reason=claimed or held input spent=0");
                    }
            }
            // Eligibility needs the window to allow entry now and, inside a trigger, the strike to
            // be in final recovery. In Idle the window's grace decides.
            bool eligible = window.Eligible(state, state is Idle, Time.fixedTime)
                            && (!trigger || Recovery((BaseBladeComboRepeating)state));
            bool sequence = sequenceQueue.Available(window.Sequence);
            // A press held in the queue is cancelled at no cost as soon as Special stops being
            // usable, rather than being kept until recovery.
            if (sequence && !SpecialReady())
            {
                sequenceQueue.CancelInput(); specialBuffer.Clear(); sequence = false;
                Log("RQS_CANCEL seq=" + sequenceQueue.Id + " reason=Special became unavailable spent=0");
            }
            // With the queue on, a trigger press is captured at once but consumed only when
            // eligible. Until then every down is claimed and the method returns false.
            if (trigger && sequenceQueueEnabled.Value)
            {
                if (pressEdge)
                {
                    button.hasPressBeenClaimed = true; specialPress.Claim();
                    // One attempt per sequence: after an attempt, a further fresh press is claimed
                    // and ignored.
                    if (sequenceQueue.Attempted) return false;
                    if (!SpecialReady())
                    {
                        GenericSkill unavailableSpecial = owner.skillLocator.special;
                        if (!unavailableSpecial)
                        { Log("RQS_REJECT seq=" + sequenceQueue.Id + " reason=Special slot missing spent=0"); return false; }
                        Log("RQS_REJECT seq=" + sequenceQueue.Id + " reason=Special unavailable spent=0" + " stock=" + unavailableSpecial.stock + "/" + unavailableSpecial.maxStock + " baseStock=" + unavailableSpecial.baseStock + "/" + unavailableSpecial.GetBaseMaxStock() + " skill=" + (unavailableSpecial.skillDef ? unavailableSpecial.skillDef.skillName : "none") + " ready=" + unavailableSpecial.IsReady() + " blocked=" + unavailableSpecial.isCooldownBlocked);
                        return false;
                    }
                    // Another pending state, other than a return to main, takes precedence, and
                    // the press is rejected rather than captured.
                    if (weapon.HasPendingState() && !weapon.IsPendingMainState())
                    { Log("RQS_REJECT seq=" + sequenceQueue.Id + " reason=other pending state spent=0"); return false; }
                    if (sequenceQueue.Capture(state))
                        Log("RQS_CAPTURE seq=" + sequenceQueue.Id + " phase=" + timesAttacked.GetValue(state) + "/" + hitCount.GetValue(state)
                            + " rearmedFromNewNativePress=" + sequenceQueue.RearmedFromNativePress + " hitRequired=false spent=0");
                    sequence = sequenceQueue.Available(state);
                }
                if (button.down) { button.hasPressBeenClaimed = true; specialPress.Claim(); }
                if (!eligible || !sequence) return false;
            }
            // buffer is true when the queue holds a capture for this sequence or the ordinary
            // buffer is still within its span.
            bool buffer = sequence || specialBuffer.Available(window.Sequence, Time.fixedTime);
            // Not yet eligible: a fresh press within the buffer span before final recovery is
            // stored in the ordinary buffer. Any other press passes to vanilla unless it is a
            // claimed hold.
            if (!eligible)
            {
                // Capture a press made shortly before final recovery.
                if (bufferEnabled.Value && SpecialBuffer.BoundSeconds(bufferSeconds.Value) > 0f && pressEdge
                    && trigger && RecoveryPhase.CanBuffer((int)timesAttacked.GetValue(state),
                            (int)hitCount.GetValue(state), (bool)hasFired.GetValue(state),
                            (bool)inHitPause.GetValue(state), (float)stopwatch.GetValue(state),
                            ((BaseBladeComboRepeating)state).attackEndTime,
                            (float)duration.GetValue(state), bufferSeconds.Value)
                    && !weapon.HasPendingState())
                {
                    specialBuffer.Capture(state, Time.fixedTime, bufferSeconds.Value);
                    button.hasPressBeenClaimed = true; specialPress.Claim();
                    Log("SPECIAL_BUFFERED seq=" + sequenceQueue.Id + " maxSeconds=" + SpecialBuffer.BoundSeconds(bufferSeconds.Value));
                    return false;
                }
                if (claimedHold) { button.hasPressBeenClaimed = true; return false; }
                return true;
            }
            // Eligible but with nothing captured and no new edge, the press is swallowed, so an
            // old hold cannot start a finisher.
            if (!buffer && !pressEdge) { if (claimedHold) button.hasPressBeenClaimed = true; return false; }   // no claimed/equal-stamp capture
            button.hasPressBeenClaimed = true; specialPress.Claim();
            // Queue/enter unavailable: no state change. Queued Sacrifice ceases to exist.
            if (!sequenceQueue.Take(window.Sequence)) return false;
            // The window is consumed and the buffer cleared before the pending-state and catalog
            // checks below, so a rejection there does not restore them.
            window.Consume(state, state is Idle, Time.fixedTime); specialBuffer.Clear();
            Log("RQS_CONSUME seq=" + sequenceQueue.Id + " source=" + (sequence ? "sequence" : buffer ? "ordinary-buffer" : "recovery/grace") + " finalRecovery=true spent=0");
            if (weapon.HasPendingState() && !weapon.IsPendingMainState())
            { Log("QUEUE_REJECT seq=" + sequenceQueue.Id + " reason=other pending state spent=0"); return false; }
            EntityState finisher = NewFinisher();
            // A type without a catalog index is refused before any stock is reserved.
            if ((int)EntityStateCatalog.GetStateIndex(finisher.GetType()) == -1)
            { Log("QUEUE_REJECT seq=" + sequenceQueue.Id + " reason=finisher not catalogued spent=0"); return false; }
            // authorized is set before TryQueue, so AfterSetNextState and BeforeSetState already
            // recognise the finisher if TryQueue changes the weapon machine; on refusal it is
            // reset.
            authorized = finisher; if (!sharedSpecial.TryQueue(b, weapon, finisher))
            { authorized = null; Log("QUEUE_REJECT seq=" + sequenceQueue.Id + " reason=stock reservation/transition rejected spent=0"); return false; }
            Log("QUEUED seq=" + sequenceQueue.Id + " from=" + state.GetType().FullName + " stock=" + b.skillLocator.special.stock + " recharge=" + b.skillLocator.special.rechargeStopwatch);
            return false;   // never vanilla Special
        }

        /// <summary>
        /// Prefix on GenericSkill.RunRecharge; returning false skips that recharge call while
        /// sharedSpecial blocks the skill.
        /// </summary>
        static bool BeforeRecharge(GenericSkill __instance)
        {
            return instance == null || !instance.sharedSpecial.BlockRecharge(__instance);
        }

        /// <summary>
        /// Entry callback for the claw finisher. It checks the reservation, authorization,
        /// eligibility and that she is airborne. It then builds the replica, session, clock,
        /// combat, detection, effects and audio, and only after that commits the reserved stock.
        /// Any failure cancels, releases the reservation, tears everything down and returns false.
        /// </summary>
        public static bool BeginFinisher(AerialClawFinisher state)
        {
            Plugin p = instance;
            if (p == null || !p.enabled) return false;
            if (!p.sharedSpecial.IsReserved(state) || p.authorized != state
                || !p.owner || p.EligibleBody() != p.owner || p.TerrainGrounded(p.owner))
            { p.CancelQueued("OnEnter eligibility/reservation lost"); return false; }
            try
            {
                p.visualHold = 0f; // an old dash hold must not delay a claw entry
                p.DisposeVisuals();
                p.finisherEcho = p.owner.GetComponent<AcolyteFormController>().isEchoForm;
                p.playing = state;
                p.native = p.owner.modelLocator.modelAnimator;
                AcolyteBodySwapController swap = p.owner.GetComponent<AcolyteBodySwapController>();
                // The model Animator must still be the Acolyte model of the body-swap controller;
                // a swapped or disabled model stops entry.
                if (!p.native || !p.native.isActiveAndEnabled || !swap || swap.acolyteModel != p.native.gameObject)
                    throw new InvalidOperationException("Native Animator changed");
                // The blend lengths are read once at entry through BlendTiming.Bound, so a
                // settings change during a finisher does not affect it.
                p.enter = BlendTiming.Bound(p.enterBlend.Value, 0.08f);
                p.exit = BlendTiming.Bound(p.exitBlend.Value, 0.12f);
                p.interrupt = BlendTiming.Bound(p.interruptBlend.Value, 0.08f);
                p.replica = new VisualReplica(p.native, m=>p.Log(m));
                p.session = new PreviewSession(p.replica.Animator, p.clip, p.hand, p.contract, null,
                    p.owner.inputBank.aimDirection, p.forward.Value, p.registration.Value, 59f / 60f, true, PreviewSession.AttackYawDegrees);
                if (!p.session.GeometrySubstituted)
                    throw new InvalidOperationException(p.session.GeometryStatus);
                // The clock uses the attack speed captured at entry and the startup multiplier;
                // its last two arguments are the ones BeginDash fills with DashTiming.SlowFrom and
                // SlowRate.
                p.clawClock = new ClawClock(state.EntryAttackSpeed, p.startupPlayback081.Value,
                    float.PositiveInfinity, 1f);
                p.clawReward = new ConvictionReward();
                p.lastCombatProgress = 0f;
                p.BeginActivation();
                p.started = Time.time; p.lastTime = 0; p.lastWeight = 0f; p.fading = false;
                p.replica.Blend(0f, true);
                // Claw damage continues only while CanContinue holds, the weapon machine has no
                // pending state and detection is active; accepted hits go to AcceptedHit.
                p.combat = new ClawCombat(p.owner, Settings.ClawCoefficient, () =>
                    CanContinue(state) && !state.outer.HasPendingState()
                    && p.gameplay != null && p.gameplay.Active, null, m => p.Log(m),
                    p.AcceptedHit, p.upwardImpulse.Value);
                // Detection reports each hurt box to ClawDetected, which damages directly on a
                // server and reports to the server on a client.
                p.gameplay = new FinisherRuntime(p.owner, p.session.CapturedHorizontalAim, p.session.ForwardOffsetUnits,
                    p.aerial, p.debugShader, p.ClawDetected);
                p.gameplay.Tick(0f);
                try
                {
                    p.vfx = p.nativeVfx.Create(p.replica.Root, p.session,
                        message => p.Logger.LogWarning(message), p.aerial.Expansion(),
                        () => p.owner.corePosition
                            + ClawGeometry.Orientation(p.session.CapturedHorizontalAim) * Vector3.forward
                            * p.session.ForwardOffsetUnits);
                    p.replica.Blend(0f, true);
                    p.Log("VFX 0.8.0: larger Javelin ring; three scaled claw trails; " + p.nativeVfx.SlashDescription);
                }
                catch (Exception visualFailure) { p.Logger.LogWarning("VFX unavailable; v043 movement/animation preserved: " + visualFailure); }
                // Nkuhana tints the claw glow.
                bool nkuhana = Nkuhana.Any(p.owner);
                bool nkuhanaPink = Nkuhana.Pink(p.owner);
                if (nkuhana) try { p.vfx?.TintGlowRed(nkuhanaPink); } catch (Exception e)
                {
                    p.Logger.LogWarning("Red claw glow unavailable; green kept: " + e.Message);
                }
                // In echo form the claw VFX repeats after a delay derived from the clock rate, and
                // the echo plays its own slice sounds through EchoClawSounds.
                if (p.finisherEcho && p.vfx != null)
                {
                    p.vfx.EchoDelay = EchoRule.Delay(p.clawClock.Rate);
                    p.vfx.EchoRate = p.clawClock.Rate;
                    CharacterBody echoBody = p.owner;
                    p.vfx.EchoStarted = () => EchoClawSounds(echoBody);
                }
                try { p.hitVfx = p.nativeVfx.CreateImpact(p.replica.Root.lossyScale,
                    () => p.vfx != null ? p.vfx.HandFrame : Quaternion.identity,
                    m => p.Log(m), 1f, true, nkuhana); p.hitVfx.Pink = nkuhanaPink; }
                catch (Exception e) { p.Logger.LogWarning("Hit VFX unavailable; combat preserved: " + e.Message); }
                // The sole canonical debt is spent on the already-attached replacement.
                if (!p.sharedSpecial.Commit(p.owner, state)) throw new InvalidOperationException("Entry stock reservation changed");
                // Once committed, the reservation no longer waits for entry, so authorized is
                // cleared.
                p.authorized = null;
                try { p.audio = p.nativeAudio.Create(p.owner.transform, m => p.Logger.LogWarning(m), p.Log); }
                catch (Exception e) { p.Logger.LogWarning("Contextual audio unavailable; finisher preserved: " + e); }
                p.Log("ROOT_REGISTRATION strength=" + p.registration.Value + " modelSpaceOffset="
                    + p.session.AuthoredRegistrationOffsetInModelSpace + " worldCorrection=" + p.session.WorldRegistrationCorrection
                    + " rearExtensionMetres=" + p.aerial.RearExtension.Value);
                p.Log("FBX_FRAMES_34_38 normalizedStart=" + p.gameplay.Timing.Start
                    + " normalizedExclusiveEnd=" + p.gameplay.Timing.End
                    + " CLAW_DAMAGE coefficient=" + Settings.ClawCoefficient
                    + "; reach uses shared ClawReach081 multipliers; F7=physics");
                p.Log("TIMING attackSpeed=" + p.clawClock.Rate + " duration="
                    + p.clawClock.Duration(p.session.Duration)
                    + " activeStart=" + p.clawClock.ElapsedAtSource(0.55f, p.session.Duration)
                    + " activeEnd=" + p.clawClock.ElapsedAtSource(0.6333333f, p.session.Duration)
                    + " echo=" + p.finisherEcho);
                p.Log("ENTER own AerialClawFinisher; seq=" + p.sequenceQueue.Id + " stock=" + p.owner.skillLocator.special.stock
                    + " velocity=" + p.owner.characterMotor.velocity);
                return true;
            }
            catch (Exception e) { p.CancelQueued("initialization failed: " + e.Message); p.sharedSpecial.Clear(); p.DisposeGameplay(); p.DisposeVisuals(); p.playing = null; p.Logger.LogError(e); return false; }
        }
        // Dash duration scales with attack speed, plus a short hold at the final pose.
        public static float DashDuration(SprintDashFinisher state)
        {
            Plugin p = instance;
            float baseDur = p != null && p.dashClip ? p.dashClip.length : 0.7333334f;
            // Outside its own playing instance the dash uses the unscaled length plus the full
            // hold. While it plays, the hold is divided by the clock rate: at rate 2 a hold of h
            // adds h/2.
            if (p == null || p.playing != state || p.clawClock == null) return baseDur + DashTiming.RecoveryHold;
            return p.clawClock.Duration(baseDur) + DashTiming.RecoveryHold / p.clawClock.Rate;
        }
        /// <summary>
        /// Entry callback for the dash. It works like BeginFinisher but without the airborne
        /// requirement: it builds the replica, session, a clock with a slow segment, the SprintDash
        /// mover, combat and presentation, then commits the stock. Failures tear everything down
        /// and return false.
        /// </summary>
        public static bool BeginDash(SprintDashFinisher state)
        {
            Plugin p = instance;
            if (p == null || !p.enabled) return false;
            if (!p.DashReady || !p.sharedSpecial.IsReserved(state) || p.authorized != state
                || !p.owner || p.EligibleBody() != p.owner)
            { p.CancelQueued("dash OnEnter eligibility/reservation lost"); return false; }
            try
            {
                p.DisposeVisuals();
                p.finisherEcho = p.owner.GetComponent<AcolyteFormController>().isEchoForm;
                p.playing = state;
                p.native = p.owner.modelLocator.modelAnimator;
                AcolyteBodySwapController swap = p.owner.GetComponent<AcolyteBodySwapController>();
                if (!p.native || !p.native.isActiveAndEnabled || !swap || swap.acolyteModel != p.native.gameObject)
                    throw new InvalidOperationException("Native Animator changed");
                p.enter = BlendTiming.Bound(p.enterBlend.Value, 0.08f);
                p.exit = BlendTiming.Bound(p.exitBlend.Value, 0.12f);
                p.interrupt = BlendTiming.Bound(p.interruptBlend.Value, 0.08f);
                p.exit = BlendTiming.Bound(p.dashExitBlend.Value, 0.25f);   // the dash uses its own exit blend
                p.visualHold = DashTiming.RecoveryHold;   // hold the final pose
                // The native override layers are reset before the replica is built, and again in
                // EndDash.
                ResetNativeOverrides(p.native, m => p.Log(m));
                p.replica = new VisualReplica(p.native, m => p.Log(m));
                Vector3 aim = p.owner.inputBank.aimDirection;
                p.session = new PreviewSession(p.replica.Animator, p.dashClip, null, p.contract, null, aim,
                    p.forward.Value, p.registration.Value, p.dashClip.length, false, p.dashYaw.Value);
                p.clawClock = new ClawClock(state.EntryAttackSpeed, 1f, DashTiming.SlowFrom, DashTiming.SlowRate);
                p.started = Time.time; p.lastTime = 0; p.lastWeight = 0f; p.fading = false;
                p.replica.Blend(0f, true);
                {
                    // Distance scales with her move speed.
                    float f = DashTiming.SpeedScale(p.owner.moveSpeed, p.owner.baseMoveSpeed,
                        p.owner.sprintingSpeedMultiplier, p.owner.isSprinting);
                    // The configured distance is scaled by DashTiming.SpeedScale, computed from
                    // her current and base move speed, her sprint multiplier and whether she is
                    // sprinting.
                    p.dash = new SprintDash(p.owner, aim, p.dashDistance.Value * f, p.clawClock.Rate,
                                            p.aerial.Gravity.Value);
                    p.Log("DASH_DISTANCE base=" + p.dashDistance.Value + " moveSpeedScale=" + f);
                }
                p.dashSource = 0f;
                p.dashCombatPending = true; p.BeginActivation();   // fresh activation id for this dash
                try { p.dashImpact = p.nativeVfx.CreateImpact(p.replica.Root.lossyScale,
                    () => RoR2.Util.QuaternionSafeLookRotation(aim), m => p.Log(m), 1f, true, Nkuhana.Any(p.owner));
                    p.dashImpact.Pink = Nkuhana.Pink(p.owner); }
                catch (Exception e) { p.Logger.LogWarning("Dash pop VFX unavailable; combat preserved: " + e.Message); }
                // Locals captured by the callbacks keep pointing at this dash's impact and owner
                // even after the fields are cleared or reused by a later dash.
                ClawImpactVfx impact = p.dashImpact; p.dashCombatHandedOff = false;
                CharacterBody owner = p.owner;
                Quaternion popRotation = RoR2.Util.QuaternionSafeLookRotation(aim);
                p.dashCombat = new DashCombat(p.owner, p.dashAssets, p.clawClock.Rate,
                    c => { p.PopImpactEverywhere(owner, c, popRotation, impact); },
                    f => p.flurries.Add(f), m => p.Log(m))
                {
                    Tuning = p.Tuning,
                    EchoImpact = c => p.PopImpactEverywhere(owner, c, popRotation, null),
                    FinalBurst = (at, scale) => p.FinalBurstEverywhere(owner, at, scale),
                };
                DashCombat combat = p.dashCombat;
                // SprintDash asks KeepInvulnerable, which is true only while exactly one enemy is
                // tagged.
                p.dash.KeepInvulnerable = () => combat.Tagged == 1;
                p.dash.HopSpeed = p.dashHop.Value;
                // Invulnerability changes are forwarded through SendDashInvulnerable to the
                // server.
                p.dash.RemoteInvulnerable = on => p.SendDashInvulnerable(on);
                p.dashPresentation = new DashPresentation(p.owner, p.dashAssets, aim,
                    m => p.Log(m));
                try { p.nativeAudio?.Require("char_Croco", m => p.Log(m)); }
                catch (Exception e) { p.Logger.LogWarning("Acrid bank unavailable; final slash keeps Acolyte M1 sound: " + e.Message); }
                if (!p.sharedSpecial.Commit(p.owner, state)) throw new InvalidOperationException("Entry stock reservation changed");
                p.authorized = null;
                p.Log("ENTER own SprintDashFinisher; seq=" + p.sequenceQueue.Id + " stock=" + p.owner.skillLocator.special.stock
                    + " attackSpeed=" + p.clawClock.Rate + " duration=" + p.clawClock.Duration(p.session.Duration)
                    + " distance=" + DashTiming.BoundDistance(p.dashDistance.Value)
                    + " speed=" + DashTiming.Speed(p.dashDistance.Value, p.clawClock.Rate)
                    + " aim=" + aim + " grounded=" + p.owner.characterMotor.isGrounded
                    + " echo=" + p.finisherEcho + " yaw=" + p.dashYaw.Value);
                return true;
            }
            catch (Exception e)
            {
                p.CancelQueued("dash initialization failed: " + e.Message);
                p.sharedSpecial.Clear(); p.DisposeGameplay(); p.DisposeVisuals(); p.playing = null;
                p.Logger.LogError(e); return false;
            }
        }

        /// <summary>
        /// Same gate as CanContinue for the claw, minus the airborne check, so the dash may run on
        /// the ground.
        /// </summary>
        public static bool CanContinueDash(SprintDashFinisher state)
        {
            Plugin p = instance;
            return p != null && p.enabled && p.sharedSpecial.IsPaid(state) && p.playing == state
                   && p.owner && p.EligibleBody() == p.owner && p.session != null;
        }

        /// <summary>
        /// Per-step dash driver. It samples clip time, moves the body, gives combat the step just
        /// taken, updates the presentation and, once clip time reaches 0.6, makes the pop decision
        /// once. A failed continuation check tears down gameplay but leaves the replica to
        /// LateUpdate.
        /// </summary>
        public static void TickDash(SprintDashFinisher state)
        {
            Plugin p = instance;
            if (p == null || p.playing != state) return;
            if (!CanContinueDash(state) || state.outer.HasPendingState()) { p.DisposeGameplay(); return; }
            try
            {
                float source = p.clawClock.Source(Time.time - p.started, p.session.Duration);
                p.dashSource = source;
                bool wasInvuln = p.dash != null && p.dash.Invulnerable;
                // Step BEFORE evaluating/drawing so the visible frame's hit
                // volume matches her body position this frame.
                Vector3 combatFrom = p.owner.corePosition;
                p.dash?.Tick(source, Time.fixedDeltaTime);
                if (p.dash != null && p.dashCombat != null && p.dash.LastStep != Vector3.zero)
                    p.dashCombat.Sample(combatFrom, p.dash.LastStep);
                p.dashPresentation?.Tick(source, p.dash != null && p.dash.LastStep != Vector3.zero);
                // The server queues the pop; a client sends its tags to the server.
                if (p.dashCombat != null && source >= 0.6f && p.dashCombatPending)
                {
                    p.dashCombatPending = false;
                    // On a server the tags go to a PendingPop, which also takes the impact VFX;
                    // the handoff flag and the nulled field keep DisposeGameplay from disposing
                    // them. A client sends its tags instead, and with no tags nothing happens.
                    // Clearing dashCombatPending makes this decision happen once.
                    if (p.dashCombat.Tagged > 0 && NetworkServer.active)
                    { p.pendingPops.Add(new PendingPop(p.dashCombat, p.dashImpact, p.popDelay.Value,
                        m => p.Log(m), p.popHitStop.Value)); p.dashCombatHandedOff = true; p.dashImpact = null; }
                    else if (p.dashCombat.Tagged > 0)
                        p.SendDashPop(p.dashCombat);
                }
                if (p.dash != null && wasInvuln != p.dash.Invulnerable)
                    p.Log("DASH_" + (p.dash.Invulnerable ? "START" : "END")
                        + " source=" + source + " travelled=" + p.dash.Travelled
                        + " invulnerable=" + p.dash.Invulnerable + " passThroughCharacters=" + p.dash.PassingThrough);
            }
            catch (Exception e) { p.Fail(e); }
        }
        /// <summary>
        /// The dash becomes cancelable only after clip time 0.6, once the pop decision has been
        /// made.
        /// </summary>
        public static bool DashCancelable(SprintDashFinisher state)
        {
            Plugin p = instance;
            return p != null && p.playing == state && p.dashSource >= 0.6f && !p.dashCombatPending;
        }

        /// <summary>
        /// Server bookkeeping and delayed strikes run only on a server, and a client clears delayed
        /// strikes each step. Pops, lingering effects and flurries follow, each list walked
        /// backwards so RemoveAt does not skip an entry.
        /// </summary>
        void FixedUpdate()
        {
            if (NetworkServer.active) TickRemoteServer();
            if (NetworkServer.active) DelayedStrikes.Tick(e => Logger.LogError(e));
            else DelayedStrikes.Clear();
            // Brand, brand recovery and grace attack speed upkeep run every step; a throw from
            // them is only logged.
            try { Brand.ServerTick(Log); BrandRecovery.ServerTick(); AcolyteRebalance.GraceAttackSpeed.ServerTick(); }
            catch (Exception e) { Logger.LogError(e); }
            for (int i = pendingPops.Count - 1; i >= 0; i--)
            {
                // A pop that throws is disposed and logged; it leaves the list only once it
                // reports Finished.
                try { pendingPops[i].Tick(Time.fixedDeltaTime); }
                catch (Exception e) { try { pendingPops[i].Dispose(); } catch { } Logger.LogError(e); }
                if (pendingPops[i].Finished) pendingPops.RemoveAt(i);
            }
            // Detached impact VFX finish their bursts and then retire.
            for (int i = lingering.Count - 1; i >= 0; i--)
                if (Time.time >= lingering[i].Value)
                {
                    try { lingering[i].Key?.Dispose(); } catch { }
                    lingering.RemoveAt(i);
                }
            if (flurries.Count == 0) return;
            // Per-flurry guards: one failing flurry does not stop the others.
            for (int i = flurries.Count - 1; i >= 0; i--)
            {
                // A throwing flurry is aborted and replaced with null, which the check below
                // removes.
                try { flurries[i].Tick(Time.fixedDeltaTime); }
                catch (Exception e) { flurries[i]?.Abort(); flurries[i] = null; Logger.LogError(e); }
                if (flurries[i] == null || flurries[i].Finished) flurries.RemoveAt(i);
            }
        }
        /// <summary>
        /// Exit callback for the dash. It resets the native override layers, schedules Animator
        /// diagnostics at 0, 0.3 and 0.7 s when verbose, logs the outcome, tears down gameplay,
        /// releases the reservation and fades the replica.
        /// </summary>
        public static void EndDash(SprintDashFinisher state)
        {
            Plugin p = instance;
            if (p == null || p.playing != state) return;
            ResetNativeOverrides(p.native, m => p.Log(m));
            // Diagnostic: log her Animator a few times after exit.
            if (Settings.Verbose)
            {
                p.diagnoseAnimator = p.native;
                p.diagnoseAt.Clear();
                foreach (float d in new[] { 0f, 0.30f, 0.70f })
                    p.diagnoseAt.Add(Time.time + d);
            }
            p.Log("EXIT dash travelled=" + (p.dash != null ? p.dash.Travelled : -1f)
                + " tagged=" + (p.dashCombat != null ? p.dashCombat.Tagged : -1)
                + " popped=" + (p.dashCombat != null ? p.dashCombat.Popped : -1)
                + " cancelable=" + DashCancelable(state) + " source=" + p.dashSource);
            p.DisposeGameplay(); p.sharedSpecial.Clear(); p.playing = null;
            p.ClearOpportunity("context cleared"); p.Fade();
        }

        /// <summary>
        /// The claw can be cancelled once a hit was accepted locally or, on a client, any hit was
        /// reported for this activation.
        /// </summary>
        public static bool ClawCancelable(AerialClawFinisher state)
        {
            Plugin p = instance;
            return p != null && p.playing == state && ((p.combat != null && p.combat.Accepted > 0) || p.remoteClawSent.Count > 0);
        }
        /// <summary>
        /// Each tick needs paid stock, this instance playing, an eligible owner, no terrain ground
        /// contact and a live session. TickFinisher and the combat predicate stop when it fails.
        /// </summary>
        public static bool CanContinue(AerialClawFinisher state)
        {
            Plugin p = instance;
            return p != null && p.enabled && p.sharedSpecial.IsPaid(state) && p.playing == state && p.owner && p.EligibleBody() == p.owner
                   && !p.TerrainGrounded(p.owner) && p.session != null;
        }
        /// <summary>
        /// Exit callback for the claw. Audio completes normally only if the clip reached its end,
        /// and the conviction award is tried if any hit was accepted.
        /// </summary>
        public static void EndFinisher(AerialClawFinisher state)
        {
            Plugin p = instance;
            if (p == null || p.playing != state) return;
            if (p.session != null
                && p.clawClock.Source(Time.time - p.started, p.session.Duration) >= p.session.Duration)
                p.audio?.Complete(true);
            if (p.clawReward != null && p.clawReward.TryAward(p.owner,
                p.combat != null && p.combat.Accepted > 0))
                p.Log("CONVICTION claw accepted damage (ended before the swipe finished)");
            p.DisposeGameplay(); p.sharedSpecial.Clear(); p.playing = null;
            p.ClearOpportunity("context cleared"); p.Fade(); p.Log("EXIT own state");
        }
        /// <summary>
        /// Per-step claw driver. It evaluates the session at the clocked time and ticks detection
        /// and audio; after the swipe end, with an accepted hit, it tries the conviction award.
        /// </summary>
        public static void TickFinisher(AerialClawFinisher state, float age)
        {
            Plugin p = instance;
            if (p == null || p.playing != state) return;
            if (!CanContinue(state) || state.outer.HasPendingState()) { p.DisposeGameplay(); return; }
            try
            {
                float source = p.clawClock.Source(Time.time - p.started, p.session.Duration);
                float progress = source / p.session.Duration;
                SwipeTiming swipe = SwipeTiming.ExportedFrames;
                // Example: for a swipe spanning progress 0.55 to 0.63, a previous progress of 0.50
                // and a current one of 0.70 skip it entirely. The session is then evaluated first
                // at 0.59 of its duration, so detection, VFX and audio see the swipe, and
                // afterwards at the real time.
                if (p.lastCombatProgress < swipe.Start && progress >= swipe.End)
                {
                    // A single fixed step crossed the whole swipe: evaluate once at its
                    // authored center so the swipe is still processed.
                    p.session.Evaluate((swipe.Start + swipe.End) * 0.5f * p.session.Duration);
                    try { p.vfx?.Tick(p.session.NormalizedTime); }
                    catch (Exception vfxFailure)
                    {
                        p.vfx?.Dispose(); p.vfx = null;
                        p.Logger.LogWarning("VFX stopped; combat preserved: " + vfxFailure);
                    }
                    p.gameplay?.Tick(p.session.NormalizedTime);
                    p.TickAudio();
                }
                p.session.Evaluate(source);
                p.gameplay?.Tick(p.session.NormalizedTime);
                p.TickAudio();
                // The award is tried on every tick after the swipe end; ConvictionReward decides
                // whether a given try grants.
                if (progress >= swipe.End && p.clawReward.TryAward(p.owner,
                        p.combat != null && p.combat.Accepted > 0))
                    p.Log("CONVICTION claw completed swipe + accepted damage; AddSouls(1), native cap");
                p.lastCombatProgress = progress;
            }
            catch (Exception e) { p.Fail(e); }
        }
        /// <summary>
        /// A failing audio tick disposes only the audio; the finisher keeps going.
        /// </summary>
        void TickAudio()
        {
            try { audio?.Tick(session.NormalizedTime); }
            catch (Exception exception) { audio?.Dispose(); audio = null; Logger.LogWarning("Contextual audio stopped; finisher preserved: " + exception); }
        }
        /// <summary>
        /// Local accepted claw hit: broadcasts the hit to other machines first, then plays local
        /// hit VFX and audio, each dropped on its own if it fails.
        /// </summary>
        void AcceptedHit(Vector3 contact)
        {
            Log("CLAW_FEEDBACK contact=" + contact + " vfxReady=" + (hitVfx != null) + " audioReady=" + (audio != null));
            if (owner) AcolyteNet.Broadcast(AcolyteNet.FxClawHit, owner.gameObject, contact, Quaternion.identity, 0f);
            try { hitVfx?.Hit(contact); } catch (Exception e) { hitVfx?.Dispose(); hitVfx = null; Logger.LogWarning("Hit VFX stopped; combat preserved: " + e.Message); }
            try { audio?.Impact(contact); } catch (Exception e) { audio?.Dispose(); audio = null; Logger.LogWarning("Hit audio stopped; combat preserved: " + e.Message); }
        }
        /// <summary>
        /// Releases everything that can deal damage or play combat effects and leaves the replica
        /// and session alone. dashCombat stays alive if a PendingPop took it over, and audio is
        /// completed as interrupted.
        /// </summary>
        void DisposeGameplay()
        {
            DisposeUtilityGameplay();
            dash?.Dispose(); dash = null;
            dashPresentation?.Dispose(); dashPresentation = null;
            if (!dashCombatHandedOff) dashCombat?.Dispose();
            dashCombat = null; dashCombatHandedOff = false; dashCombatPending = false;
            dashImpact?.Dispose(); dashImpact = null;
            combat?.Dispose(); combat = null; hitVfx?.Dispose(); hitVfx = null;
            audio?.Complete(false); audio = null;
            vfx?.Dispose(); vfx = null;
            if (gameplay == null) return;
            Log("DETECTION_END unique=" + gameplay.Targets + "; damage window closed");
            gameplay.Dispose(); gameplay = null;
        }

        /// <summary>
        /// Per-frame upkeep: NKUHANA presence, the brand and NoGrace icons, impact scale changes
        /// shown on screen for 3 s, and the debug hotkey.
        /// </summary>
        void Update()
        {
            presence?.Tick();
            Brand.EnsureIcons();
            NoGrace.EnsureIcon();
            nativeVfx?.UpdateImpactScale(message =>
            {
                impactScaleNotice = message;
                impactScaleNoticeUntil = Time.unscaledTime + 3f;
                Logger.LogInfo("[ACS] " + message);
            });
            if (aerial != null) HandleCombatDebugHotkey();
        }
        void HandleCombatDebugHotkey()
        {
            // The toggle redraws at once. Because the call is null-conditional, session is read
            // only when gameplay exists.
            if (!aerial.Toggle.Value.IsDown()) return;
            debugVisible = !debugVisible;
            Logger.LogInfo("[ACS] LOCAL hitbox debug " + (debugVisible ? "ON — active window; 800% CLAW" : "OFF"));
            gameplay?.Draw(debugVisible, session.NormalizedTime, visualWarning);
        }
        /// <summary>
        /// Shows the impact scale notice until its deadline and, in the debug view, whether the
        /// claw is in its active swipe window, with the unique target count.
        /// </summary>
        void OnGUI()
        {
            if (Time.unscaledTime < impactScaleNoticeUntil) GUI.Label(new Rect(20,135,1000,30), impactScaleNotice);
            if (!debugVisible || gameplay == null) return;
            var color = GUI.color;
            GUI.color = gameplay.Active ? new Color(0.2f,1f,0.35f) : new Color(0.65f,0.8f,1f);
            GUI.Label(new Rect(20, 100, 850, 30), "ACS COMBAT TEST — " + (gameplay.Active ? "ACTIVE SWIPE WINDOW" : "STARTUP / RECOVERY") + " — 800% CLAW" + " — unique targets: " + gameplay.Targets);
            GUI.color = color;
        }
        /// <summary>
        /// Starts the interruption fade once: gameplay is torn down, the replica captures its
        /// current pose and fadeStarted is stamped. Later calls during a fade change nothing.
        /// </summary>
        void Fade()
        {
            DisposeGameplay();
            if (session == null || fading) return;
            replica.CaptureInterruption();
            fading = true;
            fadeStarted = Time.time;
        }
        /// <summary>
        /// Per-frame driver. It ticks observers, hit-stop restores and diagnostics, then checks the
        /// bound owner: death, lost authority, an unsupported form, an echo change or a swapped
        /// Animator clears everything. Ineligibility or landing outside the dash and utility
        /// cancels and fades. Last, it poses the replica by clip time or fade and disposes it after
        /// the fade or hold.
        /// </summary>
        void LateUpdate()
        {
            TickObservers();
            TickRemoteFrozen();
            TickAnimatorDiagnostics();
            if (Time.timeScale <= 0f || !owner) return;
            // A reservation that is neither the current nor the pending weapon state has been lost
            // and is cancelled.
            if (authorized != null && (!weapon || (weapon.state != authorized && nextState.GetValue(weapon) != authorized)))
                CancelQueued("reservation no longer pending");
            CharacterBody eligible = EligibleBody();
            AcolyteFormController form = owner.GetComponent<AcolyteFormController>();
            AcolyteBodySwapController swap = owner.GetComponent<AcolyteBodySwapController>();
            // These invalidations clear everything at once, without a fade.
            if (!owner.healthComponent || !owner.healthComponent.alive || !owner.hasEffectiveAuthority
                || !ClawForm.Supported(form, swap,
                    EntityStateMachine.FindByCustomName(owner.gameObject, "Backpack")?.state)
                || (playing != null && finisherEcho != form.isEchoForm)
                || !owner.modelLocator || (session != null
                    && (!native || !native.isActiveAndEnabled
                        || owner.modelLocator.modelAnimator != native)))
            { Clear(); return; }
            // Ineligibility always ends the opportunity. Outside the dash and utility, standing on
            // terrain ends it as well, unless a trigger sequence is active whose queue does not
            // yet report landing.
            if (eligible != owner || (!sprintSequence && !(playing is SprintDashFinisher)
                                      && !(playing is UtilityComboState) && TerrainGrounded(owner)
                                      && (!sequenceQueue.Active(weapon.state) || sequenceQueue.Landed(true))))
            { CancelQueued("landing/invalid local context"); ClearOpportunity("context cleared");
              // If a finisher is still playing, the weapon machine returns to main unless another
              // state is already pending.
              if (playing != null && !weapon.HasPendingState()) weapon.SetNextStateToMain(); Fade(); }
            if (sequenceQueue.Active(weapon.state)) sequenceQueue.Landed(TerrainGrounded(owner));
            // Keeps specialPress updated with the Special button every frame.
            specialPress.Blocks(owner.inputBank.skill4.down);
            if (session == null) return;
            try
            {
                float elapsed = Time.time - started;
                float source = clawClock.Source(elapsed, session.Duration);
                source = DashTiming.WithHold(source, Time.time - started,
                    clawClock.Duration(session.Duration), session.Duration, clawClock.Rate, visualHold);
                // The blend weight is computed against the clip length plus the hold; with no
                // hold, as for the claw and utility, that is the clip length alone.
                float total = session.Duration + visualHold;
                replica.SynchronizeAppearance();
                if (fading)
                {
                    replica.BlendInterruption(BlendTiming.InterruptWeight(
                        1f, Time.time - fadeStarted, interrupt));
                }
                else
                {
                    // Evaluation is capped at the clip length, so the last pose stays during the
                    // hold, while the weight uses the uncapped time.
                    lastTime = Mathf.Min(source, session.Duration);
                    session.Evaluate(lastTime);
                    lastWeight = BlendTiming.Weight(source, total, enter, exit);
                    replica.Blend(lastWeight, source < enter);
                }
                replica.SynchronizeItemDisplays();
                try { vfx?.Tick(session.NormalizedTime); }
                catch (Exception visualFailure)
                {
                    vfx?.Dispose(); vfx = null;
                    Logger.LogWarning("VFX stopped; finisher preserved: " + visualFailure);
                }
                TickAudio();
                gameplay?.Draw(debugVisible, session.NormalizedTime, visualWarning);
                // A valid miss remains owned until its exported contact cycle ends;
                // visual interruption still wins through the ordinary fade tail.
                if (!fading && playing == null && source >= session.Duration)
                    audio?.Complete(true);
                // Visuals end when the interruption fade has lasted its length or, with no state
                // playing, once clip time passes clip plus hold; a state still playing keeps them.
                if ((fading && Time.time - fadeStarted >= interrupt)
                    || (!fading && playing == null && source >= total))
                    DisposeVisuals();
            }
            catch (Exception e) { Fail(e); }
        }
        /// <summary>
        /// Logs only when verbose, at most 240 lines per 60 s window of unscaled time. Trace: calls
        /// with events 0 to 239 log; the next call moves events to 241 and logs the limit notice
        /// once; later calls stay silent until the window resets events to 0.
        /// </summary>
        void Log(string s)
        {
            if (!Settings.Verbose) return;
            // Diagnostics stay available, but cannot grow without bound.
            if (Time.unscaledTime - logWindow >= 60f) { events = 0; logWindow = Time.unscaledTime; }
            if (events++ < 240) Logger.LogInfo("[ACS] fixedTime=" + Time.fixedTime + " " + s);
            else if (events == 241) Logger.LogInfo("[ACS] diagnostic limit reached; resumes next 60-second window");
        }
        /// <summary>
        /// Shared exception path: drops any reservation and opportunity, fades the replica and
        /// forgets the playing state, so later ticks for that state return early.
        /// </summary>
        void Fail(Exception e)
        {
            CancelQueued("exception: " + e.Message); ClearOpportunity("context cleared"); Fade(); playing = null; Logger.LogError(e);
        }
        /// <summary>
        /// The finally block resets replica, native and fading even if disposing the session
        /// throws.
        /// </summary>
        void DisposeVisuals() { DisposeGameplay(); try { var current = session; if (current != null) current.Dispose(); } finally { session = null; replica?.Dispose(); replica = null; native = null; fading = false; } }
        /// <summary>
        /// Full reset for the bound body. It cancels and releases reservations, tears down gameplay
        /// and tail effects, and sends a still running finisher back to main when this machine has
        /// authority and nothing is pending. Then it forgets the owner and the weapon.
        /// </summary>
        void Clear()
        {
            CancelQueued("body/death/scene/plugin cleanup");
            sharedSpecial.Clear(); DisposeGameplay(); ImpactAudioTail.Clear(); SacrificeGhostTail.Clear();
            if (playing != null && weapon && weapon.state == playing && owner
                && owner.hasEffectiveAuthority && !weapon.destroying && !weapon.HasPendingState()) weapon.SetNextStateToMain();
            ClearUtility();
            ClearOpportunity("body/death/form/scene/plugin cleanup");
            authorized = null; playing = null; specialPress.Clear(); DisposeVisuals(); owner = null; weapon = null;
        }
        void BodyRemoved(CharacterBody b) { if (b == owner) Clear(); }
        /// <summary>
        /// A scene change also drops delayed strikes, the claw echo, network tables, flurries,
        /// lingering effects and pending pops.
        /// </summary>
        void SceneChanged(UnityEngine.SceneManagement.Scene oldScene, UnityEngine.SceneManagement.Scene newScene)
        { DelayedStrikes.Clear(); ClawCombat.ClearEcho(); Clear(); ClearNetwork(); flurries.Clear(); DisposeLingering(); foreach (PendingPop p in pendingPops) { try { p.Dispose(); } catch { } } pendingPops.Clear(); }
        void OnDisable() { Clear(); ClearNetwork(); }
        /// <summary>
        /// Teardown mirrors Awake: it unhooks events, unpatches, disposes the helpers, unloads
        /// every bundle and releases the static link only if it still points at this plugin.
        /// </summary>
        void OnDestroy()
        {
            presence?.Dispose(); BrandRecovery.Uninstall(); Brand.Clear(); DelayedStrikes.Clear(); RedSwing.Clear(); RedTint.Clear(); AcolyteNet.Uninstall(); ClearNetwork();
            ContentManager.collectContentPackProviders -= AddContent;
            CharacterBody.onBodyDestroyGlobal -= BodyRemoved; UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= SceneChanged;
            harmony?.UnpatchAll(harmony.Id); rebalance?.Dispose(); Clear(); nativeAudio?.Dispose(); DisposeLingering(); nativeVfx?.Dispose();
            if (bundle) bundle.Unload(true);
            if (sprintBundle) sprintBundle.Unload(true);
            if (utilityBundle) utilityBundle.Unload(true);
            if (jumpUtilityBundle) jumpUtilityBundle.Unload(true);
            if (debugBundle) debugBundle.Unload(true);
            if (instance == this) instance = null;
        }
        // ---- multiplayer replication --------------------------------

        static string Key(CharacterBody b, uint activation)
        {
            // Key for one activation of one body. Example: netId 7 and activation 3 give "7:3".
            return b.netId.Value + ":" + activation;
        }
        // Every activation gets a fresh id so receivers can dedupe per activation.
        uint localActivation = 0;
        /// <summary>
        /// Connects the network layer to this plugin: server-side claw hits and dash events, client
        /// effect playback, and soul and echo effects that play locally and are also broadcast.
        /// </summary>
        void InstallNetwork()
        {
            AcolyteNet.Log = Log; RedSwing.Log = Log; ClawEchoReplay.Log = Log;
            AcolyteNet.ServerClawHit = ServerClawHit;
            AcolyteNet.ServerDashEvent = ServerDashEvent;
            AcolyteNet.ClientFx = PlayFx;
            SoulExtraction.Effect = (body, at, rot, pull) =>
            {
                LocalSoulFx(at, rot, pull);
                AcolyteNet.Broadcast(AcolyteNet.FxSoul,
                    body ? body.gameObject : null, at, rot, pull ? 1 : 0);
            };
            ClawCombat.EchoImpact = (a, at) =>
            {
                LocalEchoClawSound(a ? a.gameObject : null);
                AcolyteNet.Broadcast(AcolyteNet.FxEchoClaw, a ? a.gameObject : null, at, Quaternion.identity, 0f);
            };
            AcolyteNet.Install();
        }
        #region Multiplayer: validated host + observer playback
        /// <summary>
        /// A new activation id separates this claw or dash from earlier ones in the server's
        /// session keys and duplicate pop check, and empties the per-activation set of reported
        /// enemies.
        /// </summary>
        void BeginActivation()
        {
            localActivation++;
            remoteClawSent.Clear();
        }
        // The server applies claw hits directly; a client reports each enemy once.
        void ClawDetected(HurtBox hurt)
        {
            if (NetworkServer.active) { if (combat != null) combat.Hit(hurt); return; }
            HealthComponent health = hurt ? hurt.healthComponent : null;
            // A client reports each enemy health component once per activation, and plays local
            // feedback only when the message was sent.
            if (!owner || !health || !DashStrike.Enemy(owner, hurt) || !remoteClawSent.Add(health)) return;
            ClawHitMessage message = new ClawHitMessage
            { attacker = owner.gameObject, activation = localActivation, target = HurtBoxReference.FromHurtBox(hurt) };
            if (AcolyteNet.SendToServer(AcolyteNet.ClawHitType, message))
            {
                Log("NET_CLAW_HIT sent activation=" + localActivation + " target="
                    + health.body?.name);
                LocalClawFeedback(ClawCombat.FeedbackContact(hurt, owner.corePosition));
            }
        }
        /// <summary>
        /// Tells the server about the dash's invulnerability; the server accepts On only while that
        /// body's weapon machine is in SprintDashFinisher.
        /// </summary>
        void SendDashInvulnerable(bool on)
        {
            if (owner == null) return;
            DashEventMessage message = new DashEventMessage
            { attacker = owner.gameObject, activation = localActivation, kind = on ? AcolyteNet.DashInvulnerableOn : AcolyteNet.DashInvulnerableOff };
            bool sent = AcolyteNet.SendToServer(AcolyteNet.DashEventType, message);
            Log("NET_DASH_INVULNERABLE " + (on ? "on" : "off") + " activation=" + localActivation + " sent=" + sent);
        }
        /// <summary>
        /// Sends every live tagged hurt box in one message; with no tags nothing is sent.
        /// </summary>
        void SendDashPop(DashCombat dc)
        {
            if (owner == null || dc == null || dc.Tagged == 0) return;
            DashEventMessage message = new DashEventMessage
            { attacker = owner.gameObject, activation = localActivation, kind = AcolyteNet.DashPop };
            foreach (HurtBox hurt in dc.Tags) if (hurt) message.tags.Add(HurtBoxReference.FromHurtBox(hurt));
            if (AcolyteNet.SendToServer(AcolyteNet.DashEventType, message))
                Log("NET_DASH_POP sent activation=" + localActivation + " tags=" + message.tags.Count);
        }
        #region Multiplayer companion tables
        /// <summary>
        /// The server acts for another player's Acolyte only while that body is alive, not under
        /// this machine's authority, and multiplayer is enabled here.
        /// </summary>
        bool RemoteAttacker(CharacterBody b) => NetworkServer.active && b && !b.hasEffectiveAuthority
            && b.healthComponent && b.healthComponent.alive
            && AcolyteRebalance.Plugin.IsAcolyteBody(b) && multiplayer.Value;

        /// <summary>
        /// Server limits on client reports: 45 m claw reach, 170 m dash reach, 0.25 s between
        /// activations, a 3 s claw session, a 3 s invulnerability deadline, and at most 64 accepted
        /// claw hit reports per session.
        /// </summary>
        public const float RemoteClawReach = 45f, RemoteDashReach = 170f,
            RemoteActivationSpacing = 0.25f, RemoteSessionSeconds = 3f, RemoteInvulnerableSeconds = 3f;
        public const int RemoteClawHitCap = 64;
        /// <summary>
        /// Per-body rate limit. Example: an activation at 10.0 s stores 10.0; another at 10.2 s is
        /// refused and does not update the stamp; one at 10.3 s is accepted and stored.
        /// </summary>
        bool NewRemoteActivation(CharacterBody b)
        {
            if (remoteActivation.TryGetValue(b, out float previous)
                && Time.time - previous < RemoteActivationSpacing) return false;
            remoteActivation[b] = Time.time;
            return true;
        }
        /// <summary>
        /// The first report of an activation opens a 3 s RemoteClaw session with its own
        /// ClawCombat, and later reports with the same key reuse it. Each report is checked for
        /// expiry, hit cap and reach before the hit is applied.
        /// </summary>
        void ServerClawHit(CharacterBody attacker, uint activation, HurtBox hurt)
        {
            if (!RemoteAttacker(attacker) || !hurt || !hurt.healthComponent) return;
            string key = Key(attacker, activation);
            if (!remoteClaws.TryGetValue(key, out RemoteClaw session))
            {
                if (!NewRemoteActivation(attacker))
                { Log("NET_CLAW rejected: activations too close"); return; }
                session = new RemoteClaw { attacker = attacker, expires = Time.time + RemoteSessionSeconds };
                session.combat = new ClawCombat(attacker, Settings.ClawCoefficient,
                    () => Time.time < session.expires, null, m => Log(m),
                    contact => RemoteClawAccepted(session, contact), upwardImpulse.Value);
                remoteClaws[key] = session;
            }
            if (Time.time >= session.expires || session.hits >= RemoteClawHitCap) return;
            // Squared distances avoid a square root: a target 50 m away gives 2500, above 45
            // squared = 2025, and is refused without counting against the cap.
            if ((hurt.transform.position - attacker.corePosition).sqrMagnitude
                > RemoteClawReach * RemoteClawReach)
            { Log("NET_CLAW target rejected: out of reach"); return; }
            session.hits++;
            session.combat.Hit(hurt);
        }
        /// <summary>
        /// Tries the remote player's conviction award, drives the matching observer replica and
        /// broadcasts the hit to the clients.
        /// </summary>
        void RemoteClawAccepted(RemoteClaw s, Vector3 contact)
        {
            if (s.reward.TryAward(s.attacker, true)) Log("CONVICTION remote claw accepted damage");
            ObserverImpact(s.attacker, contact);
            AcolyteNet.Broadcast(AcolyteNet.FxClawHit, s.attacker.gameObject, contact, Quaternion.identity, 0f);
        }
        /// <summary>
        /// Handles the three dash event kinds. Invulnerability On adds the buff once and refreshes
        /// a 3 s deadline, and Off releases it. A pop is accepted once per key and per activation
        /// spacing, and only enemies within 170 m of the attacker are adopted before a PendingPop
        /// is queued.
        /// </summary>
        void ServerDashEvent(CharacterBody attacker, uint activation, byte kind, List<HurtBox> targets)
        {
            if (!RemoteAttacker(attacker)) return;
            if (kind == AcolyteNet.DashInvulnerableOn)
            {
                EntityStateMachine dashMachine = EntityStateMachine.FindByCustomName(attacker.gameObject, "Weapon");
                if (!dashMachine || !(dashMachine.state is SprintDashFinisher))
                { Log("NET_DASH_INVULNERABLE rejected: no dash in progress"); return; }
                // The buff is added only on the first On, so repeated On messages extend the
                // deadline without adding the buff again.
                if (!remoteInvulnerable.ContainsKey(attacker)) attacker.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
                remoteInvulnerable[attacker] = Time.time + RemoteInvulnerableSeconds;
                return;
            }
            if (kind == AcolyteNet.DashInvulnerableOff) { ReleaseRemoteInvulnerable(attacker); return; }
            if (kind != AcolyteNet.DashPop) return;
            if (!remotePops.Add(Key(attacker, activation))) { Log("NET_DASH_POP duplicate ignored"); return; }
            if (!NewRemoteActivation(attacker)) { Log("NET_DASH_POP rejected: activations too close"); return; }
            Vector3 aim = ObserverPlayback.Aim(attacker);
            // The pop uses the attacker's current attack speed, floored at 0.1.
            DashCombat combat = new DashCombat(attacker, dashAssets,
                Mathf.Max(0.1f, attacker.attackSpeed),
                at => { PopImpactEverywhere(attacker, at, Util.QuaternionSafeLookRotation(aim), null); },
                f => flurries.Add(f), m => Log(m)) { Tuning = Tuning,
                FinalBurst = (at, scale) => FinalBurstEverywhere(attacker, at, scale),
                EchoImpact = c => PopImpactEverywhere(attacker, c, Util.QuaternionSafeLookRotation(aim), null) };
            foreach (HurtBox hurt in targets)
                if (hurt && DashStrike.Enemy(attacker, hurt)
                    && (hurt.transform.position - attacker.corePosition).sqrMagnitude
                        <= RemoteDashReach * RemoteDashReach) combat.Adopt(hurt);
            Log("NET_DASH_POP accepted activation=" + activation + " sent=" + targets.Count
                + " valid=" + combat.Tagged);
            if (combat.Tagged > 0) pendingPops.Add(new PendingPop(combat, null, popDelay.Value, m => Log(m), popHitStop.Value));
            else combat.Dispose();
        }
        /// <summary>
        /// Removes the buff only for bodies this table tracked, and only while the buff is present.
        /// </summary>
        void ReleaseRemoteInvulnerable(CharacterBody b)
        {
            if (!remoteInvulnerable.Remove(b)) return;
            if (b && NetworkServer.active && b.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                b.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
        }
        /// <summary>
        /// Server housekeeping: releases expired or destroyed invulnerable bodies, disposes claw
        /// sessions 1 s after expiry, empties the pop key set once it holds more than 256 keys, and
        /// forgets activation stamps older than 10 s. Key lists are copied before iterating so
        /// entries can be removed.
        /// </summary>
        void TickRemoteServer()
        {
            if (remoteInvulnerable.Count > 0)
            {
                foreach (CharacterBody owner in new List<CharacterBody>(
                    remoteInvulnerable.Keys))
                    if (!owner || Time.time >= remoteInvulnerable[owner])
                        ReleaseRemoteInvulnerable(owner);
            }
            if (remoteClaws.Count > 0) foreach (string key in new List<string>(remoteClaws.Keys))
            {
                if (Time.time < remoteClaws[key].expires + 1f) continue;
                remoteClaws[key].combat?.Dispose(); remoteClaws.Remove(key);
            }
            if (remotePops.Count > 256) remotePops.Clear();
            if (remoteActivation.Count > 0)
                foreach (CharacterBody owner in new List<CharacterBody>(remoteActivation.Keys))
                    if (!owner || Time.time - remoteActivation[owner] > 10f)
                        remoteActivation.Remove(owner);
        }
        #endregion

        #region Multiplayer: VFX / SFX / observer playback
        /// <summary>
        /// Scale of the subject's model, or one when any link in the chain is missing.
        /// </summary>
        static Vector3 ModelScale(GameObject subject)
        {
            CharacterBody b = subject ? subject.GetComponent<CharacterBody>() : null;
            Transform model = b && b.modelLocator ? b.modelLocator.modelTransform : null;
            return model ? model.lossyScale : Vector3.one;
        }
        /// <summary>
        /// Client-only pop impact, sized by the attacker's model scale and tinted for NKUHANA; it
        /// lingers 1.5 s.
        /// </summary>
        void LocalPopImpact(GameObject attacker, Vector3 at, Quaternion rotation)
        {
            if (!NetworkClient.active || nativeVfx == null) return;
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            ClawImpactVfx impact = nativeVfx.CreateImpact(ModelScale(attacker),
                () => rotation, m => Log(m),
                1f, true, Nkuhana.Any(body));
            impact.Pink = Nkuhana.Pink(body);
            impact.Hit(at);
            lingering.Add(new KeyValuePair<IDisposable, float>(impact, Time.time + 1.5f));
        }
        /// <summary>
        /// Final burst at the given scale with a random rotation; a scale of 0 or below shows
        /// nothing.
        /// </summary>
        void LocalFinalBurst(GameObject attacker, Vector3 at, float scale)
        {
            if (scale <= 0f || !NetworkClient.active || nativeVfx == null) return;
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            ClawImpactVfx impact = nativeVfx.CreateImpact(ModelScale(attacker),
                () => UnityEngine.Random.rotation, m => Log(m), scale,
                false, Nkuhana.Any(body));
            impact.Pink = Nkuhana.Pink(body);
            impact.Hit(at);
            lingering.Add(new KeyValuePair<IDisposable, float>(impact, Time.time + 1.5f));
        }
        /// <summary>
        /// The owner's own impact VFX is reused when supplied; otherwise a new one is spawned.
        /// Either way the pop is broadcast.
        /// </summary>
        void PopImpactEverywhere(CharacterBody attacker, Vector3 at, Quaternion rotation, ClawImpactVfx ownerImpact)
        {
            if (ownerImpact != null) ownerImpact.Hit(at);
            else LocalPopImpact(attacker ? attacker.gameObject : null, at, rotation);
            AcolyteNet.Broadcast(AcolyteNet.FxPopImpact, attacker ? attacker.gameObject : null, at, rotation, 0);
        }
        void FinalBurstEverywhere(CharacterBody attacker, Vector3 at, float scale)
        {
            LocalFinalBurst(attacker ? attacker.gameObject : null, at, scale);
            AcolyteNet.Broadcast(AcolyteNet.FxFinalBurst, attacker ? attacker.gameObject : null, at, Quaternion.identity, scale);
        }
        /// <summary>
        /// Soul effect: the pull or capture prefab, spawned only on a client.
        /// </summary>
        void LocalSoulFx(Vector3 at, Quaternion rotation, bool pull)
        {
            if (!NetworkClient.active) return;
            GameObject fx = pull ? SoulExtraction.PullEffect : SoulExtraction.CaptureEffect;
            if (fx) RedEffects.Spawn(fx, at, rotation, 1f, false, 2.5f, false);
        }
        void LocalEchoClawSound(GameObject subject)
        {
            if (!NetworkClient.active || !subject) return;
            try { nativeAudio?.Require("char_Croco", m => Log(m)); } catch { }
            Util.PlaySound("Play_acrid_m1_hit", subject);
            Util.PlaySound("Play_acolyte_Sacrifice_Crush", subject);
        }
        static void EchoClawSounds(CharacterBody b)
        {
            if (!b) return;
            Util.PlaySound("Play_Char_Acolyte_BladeSliceLeft", b.gameObject);
            Util.PlaySound("Play_Champ_Reaper_Primary_Swing", b.gameObject);
        }
        void LocalClawFeedback(Vector3 contact)
        {
            try { hitVfx?.Hit(contact); }
            catch (Exception e) { hitVfx?.Dispose(); hitVfx = null; Logger.LogWarning("Hit VFX stopped; combat preserved: " + e.Message); }
            try { audio?.Impact(contact); }
            catch (Exception e) { audio?.Dispose(); audio = null; Logger.LogWarning("Hit audio stopped; combat preserved: " + e.Message); }
        }
        /// <summary>
        /// Only the first unfinished claw observer for that body receives the impact.
        /// </summary>
        void ObserverImpact(CharacterBody attacker, Vector3 contact)
        {
            foreach (ObserverPlayback p in observers)
                if (!p.Finished && p.Body == attacker && !p.Dash) { p.Impact(contact); return; }
        }
        /// <summary>
        /// Client dispatcher for broadcast effects; any failure is logged and that effect is
        /// skipped.
        /// </summary>
        void PlayFx(FxMessage m)
        {
            try
            {
                GameObject subject = m.subject;
                switch (m.kind)
                {
                    case AcolyteNet.FxPopImpact: LocalPopImpact(subject, m.position, m.rotation); break;
                    case AcolyteNet.FxFinalBurst: LocalFinalBurst(subject, m.position, m.value); break;
                    case AcolyteNet.FxPopSounds:
                        if (subject)
                        { Util.PlaySound("Play_gravekeeper_attack2_shoot", subject); Util.PlaySound("Play_acolyte_Sacrifice_Crush", subject); }
                        break;
                    case AcolyteNet.FxSlash:
                        // The slash flags arrive as a float; rounding recovers the integer bit
                        // set, which is tested against the red, final and pink masks. A final
                        // slash uses the configured scale clamped to 1 to 4.
                        int bits = Mathf.RoundToInt(m.value);
                        if ((bits & AcolyteNet.SlashRed) != 0)
                            RedSwing.Spawn(DashAssets.Get(dashAssets.M1Swing), m.position, m.rotation,
                                (bits & AcolyteNet.SlashFinal) != 0 ? Mathf.Clamp(Tuning.FinalScale, 1f, 4f) : 1f,
                                (bits & AcolyteNet.SlashPink) != 0);
                        if (subject)
                        {
                            if ((bits & AcolyteNet.SlashFinal) != 0)
                            {
                                nativeAudio?.Require("char_Croco", Log);
                                Util.PlaySound("Play_acrid_m1_hit", subject);
                            }
                            Util.PlaySound("Play_Char_Acolyte_BladeSliceLeft", subject);
                        }
                        break;
                    case AcolyteNet.FxFreeze:
                        // Hit-stop: freeze the subject's Animator briefly.
                        CharacterBody frozenBody = subject ? subject.GetComponent<CharacterBody>() : null;
                        Transform frozenModel = frozenBody && frozenBody.modelLocator
                            ? frozenBody.modelLocator.modelTransform : null;
                        Animator frozenAnimator = frozenModel ? frozenModel.GetComponent<Animator>() : null;
                        // Hit-stop stores the animator's previous speed and a release time capped
                        // at 0.25 s, so a requested 0.4 s freezes for 0.25 s. An animator already
                        // at speed 0 is not frozen again.
                        if (frozenAnimator && frozenAnimator.speed > 0f && m.value > 0f)
                        {
                            remoteFrozen.Add(new KeyValuePair<Animator, KeyValuePair<float, float>>(
                                frozenAnimator, new KeyValuePair<float, float>(frozenAnimator.speed,
                                    Time.time + Mathf.Min(m.value, 0.25f))));
                            frozenAnimator.speed = 0f;
                        }
                        break;
                    case AcolyteNet.FxSoul: LocalSoulFx(m.position, m.rotation, m.value > 0f); break;
                    case AcolyteNet.FxEchoClaw: LocalEchoClawSound(m.subject); break;
                    case AcolyteNet.FxClawHit:
                        CharacterBody body = subject ? subject.GetComponent<CharacterBody>() : null;
                        if (body && body != owner) ObserverImpact(body, m.position);
                        break;
                }
            }
            catch (Exception e) { Log("NET fx play failed: " + e.Message); }
        }
        /// <summary>
        /// Restores each frozen animator once its time is up, but only if it is still at speed 0,
        /// so a speed set by something else in the meantime is kept.
        /// </summary>
        void TickRemoteFrozen()
        {
            for (int i = remoteFrozen.Count - 1; i >= 0; i--)
            {
                KeyValuePair<Animator, KeyValuePair<float, float>> f = remoteFrozen[i];
                if (!f.Key) { remoteFrozen.RemoveAt(i); continue; }
                if (Time.time >= f.Value.Value)
                {
                    if (f.Key.speed == 0f) f.Key.speed = f.Value.Key;
                    remoteFrozen.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Restores every hit-stop at once; used when network state is cleared.
        /// </summary>
        void ReleaseRemoteFrozen()
        {
            foreach (KeyValuePair<Animator, KeyValuePair<float, float>> f in remoteFrozen)
                if (f.Key && f.Key.speed == 0f) f.Key.speed = f.Value.Key;
            remoteFrozen.Clear();
        }

        // Plays another player's finisher on this machine as an observer replica.
        public static void ObserveEnter(EntityState state, bool dash, float attackSpeed, bool utility = false)
        {
            // Builds a replica of another player's claw, dash or utility combo on this machine.
            // Claw observers get their own VFX, echo handling, hit VFX and audio; dash observers
            // get presentation and an override reset; utility observers get only the reset.
            Plugin p = instance;
            if (p == null || !p.enabled || p.contract == null) return;
            try
            {
                CharacterBody b = state?.outer ? state.outer.commonComponents.characterBody : null;
                if (!b || b == p.owner || !b.healthComponent || !b.healthComponent.alive) return;
                // Utility observers pick the jump or sprint utility clip from the state type; a
                // missing clip skips the observer.
                AnimationClip c = utility ? (state is JumpUtilityCombo ? p.jumpUtilityClip : p.utilityClip)
                    : dash ? p.dashClip : p.clip;
                if (!c) return;
                // Earlier observers of this body are disposed before the new one starts.
                foreach (ObserverPlayback old in p.observers) if (old.Body == b) old.Dispose();
                Animator a = b.modelLocator ? b.modelLocator.modelAnimator : null;
                AcolyteBodySwapController swap = b.GetComponent<AcolyteBodySwapController>();
                if (!a || !a.isActiveAndEnabled || !swap || swap.acolyteModel != a.gameObject) return;
                var observer = new ObserverPlayback(b, state, dash, attackSpeed, a, c, p.hand,
                    p.contract, p.forward.Value, p.registration.Value, p.startupPlayback081.Value,
                    p.dashYaw.Value, BlendTiming.Bound(p.enterBlend.Value, 0.08f), (dash || utility)
                        ? BlendTiming.Bound(p.dashExitBlend.Value, 0.25f) : BlendTiming.Bound(p.exitBlend.Value, 0.12f),
                    BlendTiming.Bound(p.interruptBlend.Value, 0.08f), m => p.Log(m), utility);
                ClawVfx clientVisual = null;
                ClawAudio clientAudio = null;
                ClawImpactVfx clientImpact = null;
                DashPresentation observerDash = null;
                if (dash)
                {
                    try
                    {
                        observerDash = new DashPresentation(b, p.dashAssets,
                            ObserverPlayback.Aim(b), m => p.Log(m));
                    }
                    catch (Exception exception) { p.Log("OBSERVER dash presentation unavailable: " + exception.Message); }
                    ResetNativeOverrides(a, m => p.Log(m));
                    try { p.nativeAudio?.Require("char_Croco", m => p.Log(m)); }
                    catch { }
                }
                else if (utility) ResetNativeOverrides(a, m => p.Log(m));
                else
                {
                    PreviewSession session = observer.Session;
                    try
                    {
                        clientVisual = p.nativeVfx.Create(observer.ReplicaRoot, session,
                            m => p.Logger.LogWarning(m), p.aerial.Expansion(),
                            () => b.corePosition + ClawGeometry.Orientation(session.CapturedHorizontalAim)
                                * Vector3.forward * session.ForwardOffsetUnits);
                    }
                    catch (Exception e) { p.Log("OBSERVER claw VFX unavailable: " + e.Message); }
                    ClawVfx visual = clientVisual;
                    bool nkuhanaClaw = Nkuhana.Any(b), nkuhanaPink = Nkuhana.Pink(b);
                    if (nkuhanaClaw)
                    {
                        try { clientVisual?.TintGlowRed(nkuhanaPink); } catch (Exception e)
                        { p.Log("OBSERVER red glow unavailable: " + e.Message); }
                    }
                    // The echo replay follows the observed body's echo rule and the attack speed
                    // sent with the state.
                    if (clientVisual != null && EchoRule.InEcho(b))
                    {
                        clientVisual.EchoDelay = EchoRule.Delay(attackSpeed);
                        clientVisual.EchoRate = attackSpeed;
                        CharacterBody body = b;
                        clientVisual.EchoStarted = () => EchoClawSounds(body);
                    }
                    try
                    {
                        clientImpact = p.nativeVfx.CreateImpact(observer.ReplicaRoot.lossyScale,
                            () => visual != null ? visual.HandFrame : Quaternion.identity,
                            m => p.Log(m), 1f, true, nkuhanaClaw);
                        clientImpact.Pink = nkuhanaPink;
                    }
                    catch (Exception e) { p.Log("OBSERVER hit VFX unavailable: " + e.Message); }
                    try { clientAudio = p.nativeAudio.Create(b.transform, m => p.Logger.LogWarning(m), m => p.Log(m)); }
                    catch (Exception e) { p.Log("OBSERVER audio unavailable: " + e.Message); }
                }
                observer.Attach(clientVisual, clientAudio, clientImpact, observerDash);
                p.observers.Add(observer);
                p.Log("OBSERVER start " + (utility ? "utility combo" : dash ? "dash" : "claw") + " body=" + b.name
                    + " attackSpeed=" + attackSpeed);
            }
            catch (Exception e) { p.Log("OBSERVER start failed: " + e.Message); }
        }
        /// <summary>
        /// Ends every observer playing this state; dash and utility exits also reset that body's
        /// override layers.
        /// </summary>
        public static void ObserveExit(EntityState state)
        {
            Plugin p = instance;
            if (p == null) return;
            foreach (ObserverPlayback o in p.observers)
                if (o.State == state) o.Exit();
            if (state is SprintDashFinisher || state is UtilityComboState)
            {
                CharacterBody b = state.outer ? state.outer.commonComponents.characterBody : null;
                ResetNativeOverrides(b && b.modelLocator ? b.modelLocator.modelAnimator : null,
                    m => p.Log(m));
            }
        }
        /// <summary>
        /// Walks observers backwards; a throwing observer is disposed, and observers that report
        /// Finished are removed.
        /// </summary>
        void TickObservers()
        {
            for (int i = observers.Count - 1; i >= 0; i--)
            {
                try { observers[i].Tick(); }
                catch (Exception e) { Log("OBSERVER stopped: " + e.Message); observers[i].Dispose(); }
                if (observers[i].Finished) observers.RemoveAt(i);
            }
        }
        /// <summary>
        /// Tears down all multiplayer state: observers, remote invulnerability buffs, claw
        /// sessions, duplicate and rate tables, this client's reported set and the hit-stops.
        /// </summary>
        void ClearNetwork()
        {
            foreach (ObserverPlayback o in observers) { try { o.Dispose(); } catch { } }
            observers.Clear();
            foreach (CharacterBody owner in new List<CharacterBody>(remoteInvulnerable.Keys))
                ReleaseRemoteInvulnerable(owner);
            foreach (RemoteClaw s in remoteClaws.Values) s.combat?.Dispose();
            remoteClaws.Clear(); remotePops.Clear(); remoteActivation.Clear();
            remoteClawSent.Clear(); ReleaseRemoteFrozen();
        }
        /// <summary>
        /// Server-side session for one remote claw activation: the attacker, its combat, expiry
        /// time, accepted report count and conviction reward.
        /// </summary>
        sealed class RemoteClaw
        {
            public CharacterBody attacker;
            public ClawCombat combat;
            public float expires;
            public int hits;
            public readonly ConvictionReward reward = new ConvictionReward();
        }
        /// <summary>
        /// BepInEx clamps assigned values through this; input that is not a float becomes 1 before
        /// VisualPlacement bounds it.
        /// </summary>
        sealed class RegistrationRange : AcceptableValueRange<float>
        {
            public RegistrationRange() : base(0f, 1f) { }
            public override object Clamp(object value) =>
                VisualPlacement.BoundRootRegistration(value is float f ? f : 1f);
        }
        /// <summary>
        /// On a client, the enemies already reported in the current activation. On a server, claw
        /// sessions by key, handled pop keys, and per body the last activation time and
        /// invulnerability deadline.
        /// </summary>
        readonly HashSet<HealthComponent> remoteClawSent = new HashSet<HealthComponent>();
        readonly Dictionary<string, RemoteClaw> remoteClaws = new Dictionary<string, RemoteClaw>();
        readonly HashSet<string> remotePops = new HashSet<string>();
        readonly Dictionary<CharacterBody, float> remoteActivation = new Dictionary<CharacterBody, float>();
        readonly Dictionary<CharacterBody, float> remoteInvulnerable = new Dictionary<CharacterBody, float>();
        /// <summary>
        /// Observer replicas, and pending hit-stop restores as animator, previous speed and release
        /// time.
        /// </summary>
        readonly List<ObserverPlayback> observers = new List<ObserverPlayback>();
        readonly List<KeyValuePair<Animator, KeyValuePair<float, float>>> remoteFrozen =
            new List<KeyValuePair<Animator, KeyValuePair<float, float>>>();

        #endregion
        #endregion
        #region Utility
        // The tuning is read once and cached.
        public static UtilityTuning UtilityTuningNow
        {
            get
            {
                // Read on first use and cached in a static field, so later changes to its source
                // are not read again.
                return utilityTuning ?? (utilityTuning = UtilityTuning.Read(
                    m => instance?.Logger.LogWarning("[ACS] " + m)));
            }
        }
        static UtilityTuning utilityTuning;
        bool fxLogged;

        /// <summary>
        /// Returns null when the plugin is off, FX are disabled or the state has no body. Otherwise
        /// it builds UtilityFx from the cached tuning and the current FX settings, logging the
        /// tuning summary once.
        /// </summary>
        public static UtilityFx CreateUtilityFx(UtilityComboState s)
        {
            Plugin p = instance;
            if (p == null || !p.enabled || p.utilityFxEnabled == null
                || !p.utilityFxEnabled.Value || s == null || s.outer == null) return null;
            CharacterBody body = s.outer.commonComponents.characterBody;
            if (!body) return null;
            try
            {
                UtilityTuning t = UtilityTuningNow;
                if (!p.fxLogged)
                {
                    p.fxLogged = true;
                    p.Logger.LogInfo("[ACS] UTILITY_FX " + t.FxSummary);
                }
                return new UtilityFx(body, t, s.Kind,
                    new UtilityFxSettings
                    {
                        VortexScale = p.fxVortexScale.Value,
                        JavelinSounds = p.fxJavelinSounds.Value,
                        BodyWidth = p.fxBodyWidth.Value, BodyLength = p.fxBodyLength.Value,
                        SlashSpin = p.fxSlashSpin.Value, SlashHeight = p.fxSlashHeight.Value,
                        StabSlash = p.fxStabSlash.Value, SlashTilt = p.fxSlashTilt.Value
                    }, m => p.Logger.LogWarning("[ACS] " + m));
            }
            catch (Exception e)
            {
                p.Logger.LogWarning("[ACS] UTILITY_FX unavailable: "
                    + e.GetType().Name + " " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Falls back to 0.25 when the plugin or the setting is missing.
        /// </summary>
        public static float JumpHeightRoot => UtilityJump.Root(
            instance && instance.jumpHeight != null ? instance.jumpHeight.Value : 0.25f);

        public static bool Classic202 => Settings.Classic202;

        /// <summary>
        /// Binds the utility combo settings; BeginUtility reads them when a combo starts.
        /// </summary>
        void BindUtility()
        {
            utilityEnabled = SettingsConfig.Hidden.Bind("SprintUtility210", "Enable", true,
                "Lunge: Sprint Quickstrike, then Utility (pressed or held during it). The Sprint Utility combo. Uses one Utility charge. Internal test build.");
            utilityPullForward = SettingsConfig.Hidden.Bind("SprintUtility210", "PullForwardMetres221", 8f,
                new ConfigDescription("Hit enemies are pulled to a point this far in front of her... v2.2.1: 8, was 5 (Alrilio 16 Nov 20:25: further in front, to land another Sprint Quickstrike).",
                    new AcceptableValueRange<float>(0f, 15f)));
            utilityPullHeight = SettingsConfig.Hidden.Bind("SprintUtility210", "PullHeightMetres", 0f,
                new ConfigDescription("...and this high above her feet, arriving at the top of their arc. 0 = Jump Quickstrike's own knockback height. Also used by the Jump Utility combo.",
                    new AcceptableValueRange<float>(0f, 20f)));
            utilityUpward = SettingsConfig.Hidden.Bind("SprintUtility210", "UpwardLaunchMultiplier", 2f,
                new ConfigDescription("v2.1.3: upward launch speed of the pull, x this. 2 = doubled (Alrilio 16 Nov 16:13).",
                    new AcceptableValueRange<float>(0.1f, 10f)));
            utilityLarge = SettingsConfig.Hidden.Bind("SprintUtility210", "LargeEnemyKnockbackMultiplier221", 1f,
                new ConfigDescription("Whole pull x this on golem-size and bigger enemies (stone golem, bison). v2.2.1: 1, was 3.5 (Alrilio 16 Nov 20:25: golems sent to space). Champions stay at 20%, bosses unmoved. Also used by the Jump Utility combo.",
                    new AcceptableValueRange<float>(1f, 10f)));
            utilityStab = SettingsConfig.Hidden.Bind("SprintUtility210", "StabLengthMultiplier", 1.3f,
                new ConfigDescription("v2.1.3: stab hitbox reach from her body to the blade tip, x this. 1.3 = 30% longer.",
                    new AcceptableValueRange<float>(0.5f, 3f)));
            utilityArea = SettingsConfig.Hidden.Bind("SprintUtility210", "BladeAreaScale", 1f,
                new ConfigDescription("Size of the stab's reach and the sweep's blade arc (not the Jump Quickstrike-sized box). 1 = the blade's path in the animation.",
                    new AcceptableValueRange<float>(0.5f, 3f)));
            jumpUtilityEnabled = SettingsConfig.Hidden.Bind("JumpUtility220", "Enable", true,
                "Vortex: Jump Quickstrike, then Utility (pressed or held during it). The Jump Utility combo. Uses one Utility charge. Internal test build.");
            jumpPullForward = SettingsConfig.Hidden.Bind("JumpUtility220", "PullForwardMetres221", 3f,
                new ConfigDescription("v2.2.1: hit enemies drift to a point this far in front of her over their time in the air (slow, capped at 10 m/s), as well as rising and moving with her (Alrilio 16 Nov 20:25).",
                    new AcceptableValueRange<float>(0f, 15f)));
            jumpUpward = SettingsConfig.Hidden.Bind("JumpUtility220", "UpwardLaunchMultiplier221", 1f,
                new ConfigDescription("v2.2.1: upward launch speed, x this. 1 = her Jump Quickstrike's own knock-up.",
                    new AcceptableValueRange<float>(0.1f, 10f)));
            jumpHitboxScale = SettingsConfig.Hidden.Bind("JumpUtility220", "HitboxScale", 3f,
                new ConfigDescription("Hitbox = the Blade Sling/Javelin arrival (catch) hitbox x this. 3 (Alrilio).",
                    new AcceptableValueRange<float>(0.5f, 10f)));
            jumpFollow = SettingsConfig.Hidden.Bind("JumpUtility220", "FollowAcolyteMultiplier", 1f,
                new ConfigDescription("v2.2.1: her own horizontal speed is added to hit enemies, x this, so they travel with her. 0 = off.",
                    new AcceptableValueRange<float>(0f, 3f)));
            jumpHeight = SettingsConfig.Hidden.Bind("JumpUtility220", "HeightFraction", 0.25f,
                new ConfigDescription("Jump height as a fraction of Jump Quickstrike's; the motion is shortened to match. 0.25 (Alrilio).",
                    new AcceptableValueRange<float>(0.01f, 1f)));
            utilityFxEnabled = SettingsConfig.Hidden.Bind("UtilityVfx222", "Enable", true,
                "Lunge/Vortex VFX and sounds (Alrilio 16 Nov 22:01, 17 Nov 18:37-18:46, 21:30), all native. Lunge: Sprint Quickstrike's cast VFX, a short slim Blade Sling travel VFX on her body and a small M1 slash at the blade tip during the stab, an M1 slash facing the sky over her head on the second swipe. Vortex: Blade Sling/Javelin arrival sounds and VFX. Cosmetic only.");
            fxVortexScale = SettingsConfig.Hidden.Bind("UtilityVfx222", "VortexVfxScale", 1.75f,
                new ConfigDescription("v2.2.3: Vortex VFX size, x the native arrival VFX. 1.75 (Alrilio; was 3 = the hitbox).",
                    new AcceptableValueRange<float>(0.1f, 10f)));
            fxJavelinSounds = SettingsConfig.Hidden.Bind("UtilityVfx222", "VortexJavelinSounds", true,
                "v2.2.3: Vortex also plays the Javelin arrival sounds (Javelin catch swing sound and the Javelin explosion sound).");
            fxBodyWidth = SettingsConfig.Hidden.Bind("UtilityVfx222", "LungeBodyVfxWidth", 0.3f,
                new ConfigDescription("v2.2.3: Lunge stab VFX (Blade Sling travel VFX on her body, facing forward): width/height, x native.",
                    new AcceptableValueRange<float>(0.05f, 2f)));
            fxBodyLength = SettingsConfig.Hidden.Bind("UtilityVfx222", "LungeBodyVfxLength", 0.15f,
                new ConfigDescription("v2.2.3: Lunge stab VFX length, x native (shorter).",
                    new AcceptableValueRange<float>(0.02f, 2f)));
            fxSlashSpin = SettingsConfig.Hidden.Bind("UtilityVfx222", "LungeSlashSpinDegrees226", 90f,
                new ConfigDescription("v2.2.6: the M1 slash on Lunge's overhead swipe faces the sky and is turned this far about the vertical so it lies along the blade (Alrilio 18 Nov: 90). Try -90 or 0 if it's off.",
                    new AcceptableValueRange<float>(-180f, 180f)));
            fxSlashTilt = SettingsConfig.Hidden.Bind("UtilityVfx222", "LungeSlashTiltDegrees226", 0f,
                new ConfigDescription("v2.2.6: extra tilt about her facing. 0 = flat, facing the sky (Alrilio 18 Nov: 2.2.5's 90 made it face her side).",
                    new AcceptableValueRange<float>(-180f, 180f)));
            fxStabSlash = SettingsConfig.Hidden.Bind("UtilityVfx222", "LungeStabSlashScale", 0.5f,
                new ConfigDescription("v2.2.4: size of the smaller M1 slash at the blade tip on Lunge's first stab (Alrilio 21:30), x the M1 slash. 0.5 = half.",
                    new AcceptableValueRange<float>(0.1f, 2f)));
            fxSlashHeight = SettingsConfig.Hidden.Bind("UtilityVfx222", "LungeSlashHeightMetres", 0.6f,
                new ConfigDescription("v2.2.3: height of that slash above her chest.",
                    new AcceptableValueRange<float>(-1f, 3f)));
        }
        /// <summary>Loads a clip; a missing bundle disables only the
        /// combo that needs it, never the claw, dash or Sacrifice.</summary>
        AnimationClip LoadClip(string bundleFile, string asset, string label, out AssetBundle loaded)
        {
            // loaded is assigned before the clip check, so a bundle that loads without the wanted
            // clip is still handed back for OnDestroy to unload.
            loaded = null;
            try
            {
                loaded = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(
                    Info.Location), bundleFile));
                AnimationClip c = loaded ? loaded.LoadAsset<AnimationClip>(asset) : null;
                if (!c) throw new InvalidOperationException(label
                    + " bundle/clip missing; that combo is disabled, everything else unaffected");
                if (c.events.Length != 0 || c.legacy)
                    throw new InvalidOperationException("Unexpected " + label + " clip");
                if (Settings.Verbose)
                    Logger.LogInfo("[ACS] " + label + " clip " + c.name + " length=" + c.length);
                return c;
            }
            catch (Exception exception)
            {
                Logger.LogWarning(exception.Message);
                return null;
            }
        }
        void LoadUtility()
        {
            utilityClip = LoadClip("acolyte-sprint-utility",
                "Assets/Output/Alrilio_SprintUtility_NativeBindings.anim",
                "Sprint Utility", out utilityBundle);
            jumpUtilityClip = LoadClip("acolyte-jump-utility",
                "Assets/Output/Alrilio_JumpUtility_NativeBindings.anim",
                "Jump Utility", out jumpUtilityBundle);
        }
        /// <summary>
        /// Same readiness rule as SpecialReady, applied to the Utility slot, and false without an
        /// owner or a skill locator.
        /// </summary>
        bool UtilityStockReady()
        {
            GenericSkill u = owner && owner.skillLocator ? owner.skillLocator.utility : null;
            return u && u.stock >= 1 && u.IsReady() && !u.isCooldownBlocked;
        }

        bool UtilityReady => !Classic202 && utilityEnabled != null && utilityEnabled.Value
                              && utilityClip;
        bool JumpUtilityReady => !Classic202 && jumpUtilityEnabled != null
                                  && jumpUtilityEnabled.Value && jumpUtilityClip;
        /// <summary>
        /// Exact type match: a sprint strike needs the Sprint combo ready, a jump strike needs the
        /// Jump combo ready, and any other state gives false.
        /// </summary>
        bool ComboReady(object quickstrike)
            => quickstrike != null && (quickstrike.GetType() == typeof(BladeSprintStrike) ? UtilityReady
               : quickstrike.GetType() == typeof(BladeJumpStrike) && JumpUtilityReady);
        /// <summary>Utility pressed or held during a Sprint or Jump Quickstrike
        /// queues the matching combo; the press is claimed so vanilla never
        /// acts on it.</summary>
        bool HandleOtherSkill(CharacterBody b, GenericSkill slot,
            ref RoR2.InputBankTest.ButtonState button)
        {
            // Handles the slots other than Special, and returning true lets vanilla use the skill.
            // Only the bound owner is considered.
            if (!owner || b != owner || !weapon || !owner.skillLocator) return true;
            EntityState ws = weapon.state;
            UtilityComboState combo = ws as UtilityComboState;
            // A running combo consumes the utility and primary slot polling.
            if (combo != null && playing == combo)
                return slot != owner.skillLocator.utility && slot != owner.skillLocator.primary;
            // From here on, only a Utility press during a combo-ready Quickstrike under authority
            // is handled.
            if (slot != owner.skillLocator.utility
                || !ComboReady(ws) || !owner.hasEffectiveAuthority) return true;
            // Queued, awaiting entry: hold the press without fresh debt.
            if (utilityQueuedFor == ws)
            {
                if (button.down) button.hasPressBeenClaimed = true;
                return false;
            }
            // A new unclaimed press, with no Special queued, Utility stock ready and the owner
            // eligible, queues the combo for this exact strike; nothing is spent yet.
            if (button.down && !button.hasPressBeenClaimed && authorized == null
                && UtilityStockReady() && EligibleBody() == owner)
            {
                button.hasPressBeenClaimed = true;
                utilityQueuedFor = ws;
                Log("UTILITY_QUEUED from=" + ws.GetType().Name
                    + " stock=" + owner.skillLocator.utility.stock
                    + " skill=" + (owner.skillLocator.utility.skillDef
                        ? owner.skillLocator.utility.skillDef.skillName : "none"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Called from BeforeBladeAuthority on each authority step. The queue is dropped when the
        /// strike or eligibility is lost, a Special is already queued, or Utility stock is gone at
        /// recovery. Otherwise it waits for final recovery and a free pending slot, then sets the
        /// matching combo as the next state.
        /// </summary>
        bool TryEnterUtility(BaseBladeComboRepeating s)
        {
            if (utilityQueuedFor == null || utilityQueuedFor != s) return false;
            if (!owner || EligibleBody() != owner || !weapon || weapon.state != s)
            { utilityQueuedFor = null; return false; }
            if (authorized != null)
            { utilityQueuedFor = null; Log("UTILITY_DROPPED reason=Special variant already queued"); return false; }
            // The queue carries until the first recovered moment.
            if (!Recovery(s)) return false;
            if (!UtilityStockReady())
            { utilityQueuedFor = null; Log("UTILITY_DROPPED reason=Utility not ready"); return false; }
            if (weapon.HasPendingState() && !weapon.IsPendingMainState()) return false;
            UtilityComboState state = s.GetType() == typeof(BladeJumpStrike)
                ? (UtilityComboState)new JumpUtilityCombo()
                : new SprintUtilityCombo();
            utilityQueuedFor = null;
            utilityAuthorized = state;
            weapon.SetNextState(state);
            Log("UTILITY_ENTER_QUEUED kind=" + state.Kind);
            return true;
        }

        /// <summary>
        /// Entry callback for a utility combo. It checks readiness and authorization and needs a
        /// Utility charge, then builds the replica, session, input recorder and combat. After that
        /// it deducts one charge and fires the activation callback unless the skill suppresses it.
        /// A failure disposes combat and visuals and returns false.
        /// </summary>
        public static bool BeginUtility(UtilityComboState state)
        {
            Plugin p = instance;
            if (p == null || !p.enabled) return false;
            UtilityKind kind = state.Kind;
            if (!(kind == UtilityKind.Jump ? p.JumpUtilityReady : p.UtilityReady)
                || p.utilityAuthorized != state || !p.owner || p.EligibleBody() != p.owner)
            { p.utilityAuthorized = null;
              p.Log("UTILITY_REJECT eligibility/authorization kind=" + kind); return false; }
            p.utilityAuthorized = null;
            GenericSkill utilitySkill = p.owner.skillLocator.utility;
            if (!utilitySkill || utilitySkill.stock < 1 || utilitySkill.isCooldownBlocked)
            { p.Log("UTILITY_REJECT no Utility charge"); return false; }
            try
            {
                UtilityTuning tuning = UtilityTuningNow;
                AnimationClip clip = kind == UtilityKind.Jump ? p.jumpUtilityClip : p.utilityClip;
                p.DisposeVisuals();
                p.finisherEcho = p.owner.GetComponent<AcolyteFormController>().isEchoForm;
                p.playing = state;
                p.native = p.owner.modelLocator.modelAnimator;
                AcolyteBodySwapController swap = p.owner.GetComponent<AcolyteBodySwapController>();
                if (!p.native || !p.native.isActiveAndEnabled || !swap
                    || swap.acolyteModel != p.native.gameObject)
                    throw new InvalidOperationException("Native Animator changed");
                p.enter = BlendTiming.Bound(p.enterBlend.Value, 0.08f);
                // The combo blends out on the same setting as the dash.
                p.exit = BlendTiming.Bound(p.dashExitBlend.Value, 0.25f);
                p.interrupt = BlendTiming.Bound(p.interruptBlend.Value, 0.08f);
                p.visualHold = 0f;   // the combo ends itself; never the shared dash tail
                ResetNativeOverrides(p.native, m => p.Log(m));
                p.replica = new VisualReplica(p.native, m => p.Log(m));
                Vector3 aim = p.owner.inputBank.aimDirection;
                // Aim is frozen at combo entry.
                p.session = new PreviewSession(p.replica.Animator, clip, null, p.contract,
                    null, aim, p.forward.Value, p.registration.Value, clip.length, false, 0f);
                // Utility combos play at a fixed rate of 1 regardless of attack speed.
                p.clawClock = new ClawClock(1f, 1f, float.PositiveInfinity, 1f);
                p.started = Time.time; p.lastTime = 0; p.lastWeight = 0f; p.fading = false;
                p.replica.Blend(0f, true);
                p.utilityInput = new UtilityInputs(state.Frames);
                // Jump and Sprint combos share UtilityCombat but differ in damage, pull, upward
                // factor (Sprint uses 0.85 of its setting), blade scale, hitbox scale and follow
                // factor.
                p.utilityCombat = kind == UtilityKind.Jump
                    ? new UtilityCombat(p.owner, tuning, p.session.CapturedHorizontalAim,
                        p.forward.Value, Settings.VortexDamage, p.jumpPullForward.Value,
                        p.utilityPullHeight.Value, 1f, p.dashHitbox.Value, m => p.Log(m),
                        p.jumpUpward.Value, p.utilityLarge.Value, 1f, UtilityKind.Jump,
                        p.jumpHitboxScale.Value, p.jumpFollow.Value, float.NaN)
                    : new UtilityCombat(p.owner, tuning, p.session.CapturedHorizontalAim,
                        p.forward.Value, Settings.LungeDamage, p.utilityPullForward.Value,
                        p.utilityPullHeight.Value, p.utilityArea.Value, p.dashHitbox.Value,
                        m => p.Log(m), p.utilityUpward.Value * 0.85f,
                        p.utilityLarge.Value, p.utilityStab.Value, UtilityKind.Sprint,
                        3f, 1f, Settings.LungeFirstDamage);
                // The charge is deducted only after every object was created, so a failure above
                // costs no charge.
                utilitySkill.DeductStock(1);
                if (utilitySkill.skillDef && !utilitySkill.skillDef.suppressSkillActivation)
                {
                    try { p.owner.OnSkillActivated(utilitySkill); }
                    catch (Exception activationFailure)
                    { p.Log("UTILITY activation callback threw: " + activationFailure.Message); }
                }
                p.Log("ENTER own " + state.GetType().Name + " utilityStock=" + utilitySkill.stock
                    + " " + p.utilityCombat.Layout + " tuning: " + tuning);
                return true;
            }
            catch (Exception e)
            {
                p.utilityCombat?.Dispose(); p.utilityCombat = null; p.utilityInput = null;
                p.DisposeVisuals(); p.playing = null; p.Logger.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// While a Sacrifice is being queued out of this combo, the priority is Any so that queuing
        /// can replace it. Otherwise the combo can be interrupted by anything only from its cancel
        /// frame on.
        /// </summary>
        public static InterruptPriority UtilityInterruptPriority(UtilityComboState state)
        {
            Plugin p = instance;
            if (p && p.utilityInterruptNow && p.playing == state) return InterruptPriority.Any;
            return state.Age >= state.Frames.Cancel ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// True once the combo's first strike has hit, except in the classic mode.
        /// </summary>
        public static bool UtilityFirstStrikeHit(UtilityComboState state)
        {
            Plugin p = instance;
            return p && p.playing == state && p.utilityCombat != null
                   && p.utilityCombat.FirstStrikeHit && !Classic202;
        }

        /// <summary>
        /// Per-step combo driver. It records inputs and ticks combat, then, if nothing is pending,
        /// may queue an early Sacrifice or pick a cancel. Losing eligibility disposes combat and
        /// sends the machine back to main.
        /// </summary>
        public static void TickUtility(UtilityComboState state)
        {
            Plugin p = instance;
            if (p == null || p.playing != state || p.utilityInput == null) return;
            if (!p.owner || !p.enabled || p.EligibleBody() != p.owner || p.session == null)
            {
                p.DisposeUtilityGameplay();
                if (!state.outer.HasPendingState()) state.outer.SetNextStateToMain();
                return;
            }
            try
            {
                float age = state.Age;
                InputBankTest inputs = p.owner.inputBank;
                SkillLocator locator = p.owner.skillLocator;
                p.utilityInput.Record(age, inputs.skill4.down, inputs.skill3.down,
                                    inputs.skill1.down);
                p.utilityCombat?.Tick(age);
                // Once a transition is pending, no further cancel is chosen this step.
                if (state.outer.HasPendingState()) return;
                if (p.utilityInput.EarlySacrificeDue(age))
                {
                    p.utilityInput.EarlyTried = true;
                    p.SacrificeFromUtility(state.Kind, "Sacrifice buffered on frames 1-20, frame 22");
                    return;
                }
                GenericSkill primary = locator.primary, utility = locator.utility;
                bool invert = false;
                try
                {
                    invert = p.owner.master && p.owner.master.playerCharacterMasterController
                        && p.owner.master.playerCharacterMasterController.networkUser
                        && p.owner.master.playerCharacterMasterController.networkUser.localUser?.userProfile != null
                        && p.owner.master.playerCharacterMasterController.networkUser.localUser.userProfile.toggleAcolyteInvert;
                }
                catch { }
                // invert carries the owning user's invert setting; a lookup failure leaves it
                // false.
                UtilityCancel cancel = p.utilityInput.Choose(age, inputs.skill3.down,
                    utility != null && utility.stock >= 1 && utility.IsReady(),
                    inputs.skill1.down,
                    primary != null && primary.stock > 0, invert);
                switch (cancel)
                {
                    case UtilityCancel.Sacrifice:
                        // The first Sacrifice choice flagged late uses up the late attempt; any
                        // other uses up the early attempt.
                        if (p.utilityInput.SacrificeLate && !p.utilityInput.LateTried) p.utilityInput.LateTried = true;
                        else p.utilityInput.EarlyTried = true;
                        p.SacrificeFromUtility(state.Kind,
                            "Sacrifice, frame " + UtilityTiming.Frame(state.Frames.Cancel).ToString("0") + "+");
                        break;
                    case UtilityCancel.JumpStrike:
                    case UtilityCancel.SprintStrike:
                        EntityState follow;
                        if (cancel == UtilityCancel.JumpStrike)
                            follow = new EntityStates.Acolyte.Weapon.BladeJumpStrike();
                        else
                            follow = new EntityStates.Acolyte.Weapon.BladeSprintStrike();
                        // A Quickstrike cancel queues a new strike state and fires the primary's
                        // activation callback.
                        state.outer.SetNextState(follow);
                        // The follow-up Quickstrike spends a primary charge.
                        primary.stock -= 1;
                        p.owner.OnSkillActivated(primary);
                        p.Log("UTILITY_CANCEL into " + cancel + " frame="
                            + UtilityTiming.Frame(age).ToString("0.0"));
                        break;
                    case UtilityCancel.Utility:
                        if (utility.ExecuteIfReady())
                        {
                            inputs.skill3.hasPressBeenClaimed = true;
                            p.Log("UTILITY_CANCEL into Utility frame="
                                + UtilityTiming.Frame(age).ToString("0.0"));
                        }
                        break;
                    case UtilityCancel.Primary:
                        if (primary.ExecuteIfReady())
                        {
                            inputs.skill1.hasPressBeenClaimed = true;
                            p.Log("UTILITY_CANCEL into M1 frame="
                                + UtilityTiming.Frame(age).ToString("0.0"));
                        }
                        else if (!p.utilityInput.PrimaryRefusalLogged)
                        {
                            // Logged once per press.
                            p.utilityInput.PrimaryRefusalLogged = true;
                            p.Log("UTILITY_M1_REFUSED frame=" + UtilityTiming.Frame(age).ToString("0.0")
                                + " stock=" + primary.stock + " ready=" + primary.IsReady()
                                + " weapon=" + state.outer.state?.GetType().Name);
                        }
                        break;
                }
            }
            catch (Exception e) { p.Fail(e); }
        }

        /// <summary>
        /// Queues a claw from the Jump combo or a dash from the Sprint combo with the shared
        /// Special reservation. It is refused if a finisher is already queued or, for the dash, if
        /// the dash is unavailable. utilityInterruptNow is set only around TryQueue and is reset in
        /// finally even if TryQueue throws.
        /// </summary>
        void SacrificeFromUtility(UtilityKind kind, string reason)
        {
            bool clawKind = kind == UtilityKind.Jump;
            if (authorized != null || !clawKind && !DashReady)
            {
                Log("UTILITY_SACRIFICE_REJECT reason=" + (authorized != null ? "already queued" : "dash disabled")
                    + " (" + reason + ")");
                return;
            }
            EntityState variant = clawKind ? (EntityState)new AerialClawFinisher()
                                           : new SprintDashFinisher();
            authorized = variant;
            sprintSequence = !clawKind;
            utilityInterruptNow = true;
            bool entered;
            try { entered = sharedSpecial.TryQueue(owner, weapon, variant); }
            finally { utilityInterruptNow = false; }
            if (!entered)
            {
                authorized = null;
                Log("UTILITY_SACRIFICE_REJECT reason=Special not ready (" + reason + ")");
                return;
            }
            Log("UTILITY_CANCEL into " + (clawKind ? "claw" : "dash") + " Sacrifice (" + reason + ")");
        }

        // Records jump and sprint presses during a utility combo before the
        // character main state reads them; the jump press is claimed.
        static void BeforeAcolyteGatherInputs(AcolyteCharacterMain __instance)
        {
            Plugin p = instance;
            if (p == null || !p.enabled || !p.owner || !p.weapon || p.utilityInput == null) return;
            try
            {
                UtilityComboState state = p.weapon.state as UtilityComboState;
                if (state == null || p.playing != state
                    || __instance.outer.commonComponents.characterBody != p.owner) return;
                InputBankTest inputs = p.owner.inputBank;
                if (inputs == null) return;
                // report is a fresh unclaimed jump press. Any jump press is then marked claimed,
                // so later readers of the input bank see it as taken.
                bool report = inputs.jump.justPressed && !inputs.jump.hasPressBeenClaimed;
                bool sprintPressed = inputs.rawSprintInput.justPressed;
                if (inputs.jump.justPressed) inputs.jump.hasPressBeenClaimed = true;
                p.utilityInput.RecordPresses(state.Age, report, sprintPressed);
            }
            catch (Exception e) { p.Fail(e); }
        }

        /// <summary>
        /// Exit callback for a combo: resets the override layers, logs the layers and hits,
        /// disposes combat and fades the replica.
        /// </summary>
        public static void EndUtility(UtilityComboState state)
        {
            Plugin p = instance;
            if (p == null || p.playing != state) return;
            ResetNativeOverrides(p.native, m => p.Log(m));
            p.LogLayers("UTILITY_EXIT", p.native, p.owner);
            p.Log("EXIT " + state.Kind + " utility combo age=" + state.Age.ToString("0.000")
                  + " frame=" + UtilityTiming.Frame(state.Age).ToString("0.0")
                  + " hits=" + (p.utilityCombat != null
                      ? string.Join("/", p.utilityCombat.Hits) : "-"));
            p.DisposeUtilityGameplay();
            p.playing = null;
            p.Fade();
        }

        /// <summary>Sends override and gesture layers back to their empty
        /// state unless they are already there or heading there.</summary>
        public static void KeepNativeEmpty(UtilityComboState s)
        {
            CharacterBody body = (s != null && s.outer != null)
                ? s.outer.commonComponents.characterBody : null;
            Animator native = body && body.modelLocator ? body.modelLocator.modelAnimator : null;
            if (!native) return;
            try
            {
                for (int layerIndex = 1; layerIndex < native.layerCount; layerIndex++)
                {
                    string n = native.GetLayerName(layerIndex) ?? "";
                    if (n.IndexOf("Override", StringComparison.OrdinalIgnoreCase) < 0
                        && n.IndexOf("Gesture", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    if (!native.HasState(layerIndex, BufferEmpty)) continue;
                    // done means the layer already rests in BufferEmpty, and targeted means it is
                    // already crossing into it. Only layers that are neither get a new 0.1 s
                    // cross-fade.
                    bool done = native.GetCurrentAnimatorStateInfo(layerIndex).shortNameHash == BufferEmpty
                        && !native.IsInTransition(layerIndex);
                    bool targeted = native.IsInTransition(layerIndex)
                        && native.GetNextAnimatorStateInfo(layerIndex).shortNameHash == BufferEmpty;
                    if (!done && !targeted)
                        native.CrossFadeInFixedTime(BufferEmpty, 0.1f, layerIndex);
                }
            }
            catch (Exception e) { instance?.Log("UTILITY native hold: " + e.Message); }
        }

        /// <summary>
        /// Diagnostic dump of the Body and override layers with the ground state; every failure is
        /// ignored.
        /// </summary>
        void LogLayers(string tag, Animator a, CharacterBody b)
        {
            try
            {
                var sb = new System.Text.StringBuilder(tag);
                for (int i = 0; i < a.layerCount; i++)
                {
                    string n = a.GetLayerName(i);
                    if (n != "Body" && n.IndexOf("Override", StringComparison.Ordinal) < 0) continue;
                    var cur = a.GetCurrentAnimatorStateInfo(i);
                    sb.Append(" [" + n + "=" + StateName(cur.shortNameHash)
                        + " t=" + cur.normalizedTime.ToString("0.00")
                        + " w=" + a.GetLayerWeight(i).ToString("0.00")
                        + (a.IsInTransition(i) ? " ->" + StateName(a.GetNextAnimatorStateInfo(i).shortNameHash) : "") + "]");
                }
                sb.Append(" grounded=" + (b && b.characterMotor && b.characterMotor.isGrounded));
                Log(sb.ToString());
            }
            catch { }
        }
        void DisposeUtilityGameplay()
        {
            utilityCombat?.Dispose();
            utilityCombat = null;
        }
        /// <summary>
        /// Forgets the queued and authorized combos and the input history, and disposes the combo's
        /// combat.
        /// </summary>
        void ClearUtility()
        {
            utilityQueuedFor = null; utilityAuthorized = null; utilityInput = null;
            utilityInterruptNow = false;
            DisposeUtilityGameplay();
        }

        AssetBundle utilityBundle, jumpUtilityBundle;
        AnimationClip utilityClip, jumpUtilityClip;
        ConfigEntry<bool> jumpUtilityEnabled, utilityEnabled, utilityFxEnabled;
        ConfigEntry<float> fxVortexScale, fxBodyWidth, fxBodyLength, fxSlashSpin,
                           fxSlashHeight, fxStabSlash, fxSlashTilt;
        ConfigEntry<bool> fxJavelinSounds;
        ConfigEntry<float> utilityPullForward, utilityPullHeight, utilityArea,
                           utilityUpward, utilityLarge, utilityStab,
                           jumpPullForward, jumpUpward, jumpHitboxScale, jumpHeight,
                           jumpFollow;
        /// <summary>
        /// The strike instance a Utility press was queued for, compared by reference with the
        /// weapon state.
        /// </summary>
        object utilityQueuedFor;
        /// <summary>
        /// Combo instance that TryEnterUtility sets as the next state; BeginUtility checks it once
        /// and clears it.
        /// </summary>
        UtilityComboState utilityAuthorized;
        UtilityCombat utilityCombat;
        UtilityInputs utilityInput;
        /// <summary>True only while a Sacrifice is being queued out of a
        /// utility combo.</summary>
        bool utilityInterruptNow;
        #endregion
    }
}
