/*
 * Builds the claw attack's visual effects from native game effect prefabs and a companion asset
 * bundle, all tuned by hidden configuration entries, and defines three network messages. NativeVfx
 * binds its settings in the constructor. Create lazily loads the bundle and halo shader, resolves
 * the audited native prefabs, folds the sizing presets into final arguments and passes them to
 * ClawVfx; CreateImpact does the same for ClawImpactVfx. UpdateImpactScale polls two key bindings
 * and rewrites the stored impact scale, so only effects created afterwards see the change. Dispose
 * releases the native references and unloads the bundle, and each message writes and reads its
 * fields in one matching order.
 */
using AcolyteRebalance;
using BepInEx.Configuration;
using RoR2;
using RoR2.AsyncManagement;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace AcolyteAnimationTest
{
    /// <summary>
    /// Owns the settings, the loaded bundle and the native prefab references that every claw effect
    /// is built from; one instance can create many ClawVfx and ClawImpactVfx objects, which borrow
    /// these resources until Dispose runs.
    /// </summary>
    public sealed class NativeVfx : IDisposable
    {
        readonly ConfigEntry<CastingCue> cue;
        readonly ConfigEntry<bool> rootEmergence;
        readonly ConfigEntry<float> rootIntensity;
        /// <summary>
        /// These six entries are the base slash shape controls; Create replaces scale, spacing, fan
        /// and alignment with fixed values whenever a maximum profile is forced.
        /// </summary>
        readonly ConfigEntry<float> brightness, opacity, scale, spacing, fan, alignment;
        readonly ConfigEntry<bool> initialCast;
        readonly ConfigEntry<int> castParticles;
        readonly ConfigEntry<float> castSize;
        readonly ConfigEntry<float> javelinSize;
        readonly ConfigEntry<float> reachVisualScale;
        readonly ConfigEntry<float> impactSize, impactIntensity;
        readonly ConfigEntry<bool> startupFlash;
        readonly ConfigEntry<float> hitStarSize;
        readonly ConfigEntry<float> spacingMultiplier, widthMultiplier, slashForward, slashDown, slashSide;
        readonly ConfigEntry<float> contourScale;
        readonly ConfigEntry<float> impactScaleMultiplier;
        readonly ConfigEntry<SlashPresentation> slashPresentation;
        readonly ConfigEntry<SlashSizingPreset> sizingPreset;
        readonly ConfigEntry<float> presentationScale;
        readonly ConfigEntry<float> presentationSpacing;
        readonly ConfigEntry<KeyboardShortcut> smallerImpact;
        readonly ConfigEntry<KeyboardShortcut> largerImpact;
        readonly string directory;
        /// <summary>
        /// The entries suffixed 081 are passed straight into ClawVfx or ClawImpactVfx on every
        /// call; no preset overrides them.
        /// </summary>
        readonly ConfigEntry<float> impactBoost081;
        readonly ConfigEntry<float> separation081;
        readonly ConfigEntry<float> rear081;
        readonly ConfigEntry<bool> ghostTrails081;
        readonly ConfigEntry<float> ghostScale081;
        readonly ConfigEntry<float> depthContour081;
        readonly ConfigEntry<float> verticalContour081;
        readonly ConfigEntry<float> forwardRegistration081;
        /// <summary>
        /// Loaded on the first Create call and reused afterwards; unloaded with all its assets in
        /// Dispose.
        /// </summary>
        AssetBundle bundle;
        /// <summary>
        /// Loaded from the bundle on first use, so it lives only as long as the bundle does.
        /// </summary>
        Shader haloShader;
        /// <summary>
        /// Each native reference is checked against an expected object name by Resolve before use
        /// and released in Dispose.
        /// </summary>
        readonly EntityStateGameObject javelin = new EntityStateGameObject("80ca3c96d3948cd4c813dd54cf12c453");
        readonly EntityStateGameObject pod = new EntityStateGameObject("6064d5d7e2a526f4b95be8198a70d6e3");
        readonly EntityStateGameObject glow = new EntityStateGameObject("0c0346eff966c4d47814348d792af0ca");
        readonly EntityStateGameObject slash = new EntityStateGameObject("5baca40ee564c764d8b33071f2a388d3");
        readonly EntityStateGameObject impact = new EntityStateGameObject("dd4addef539fa87488db39e4133a198e");

        /// <summary>
        /// Only stores the directory and binds entries; no assets are loaded here, so a missing
        /// bundle surfaces later, on the first Create call.
        /// </summary>
        public NativeVfx(ConfigFile config, string directory)
        {
            this.directory = directory;
            // All entries are bound on SettingsConfig.Hidden under their section names; a value
            // already saved in that file wins over the default given here.
            depthContour081 = SettingsConfig.Hidden.Bind("ClawPresentation081", "DepthContourMultiplier", .9f, new ConfigDescription("Measured depth fit after the shared 2x reach scaling; .9 gives 1.8x depth to keep crescent tips inside F7. Native orientation retained.", new AcceptableValueRange<float>(.8f, 1f)));
            verticalContour081 = SettingsConfig.Hidden.Bind("ClawPresentation081", "VerticalContourMultiplier", .96f, new ConfigDescription("Four-percent vertical contour fit after downward expansion; prevents the lowest particle tips overstating collision.", new AcceptableValueRange<float>(.85f, 1f)));
            forwardRegistration081 = SettingsConfig.Hidden.Bind("ClawPresentation081", "ForwardRegistrationMetres", .55f, new ConfigDescription("Attack-axis translation of expanded trails, measured against collision in the isolated Unity fixture.", new AcceptableValueRange<float>(0f, 1f)));
            ghostTrails081 = SettingsConfig.Hidden.Bind("ClawPresentation081", "NativeSacrificeGhostTrails", true, "Accepted damage only: clone the native SkullTrails particle leaf on at most two targets per cast. No Sacrifice skill/orb or extra damage. Three-second lifetime cap.");
            ghostScale081 = SettingsConfig.Hidden.Bind("ClawPresentation081", "GhostTrailScale", .65f, new ConfigDescription("Native skull/trail host scale relative to character model, independent of explosion size. Native emission retained with eight-particle cap.", new AcceptableValueRange<float>(.25f, 1f)));
            impactBoost081 = SettingsConfig.Hidden.Bind("ClawPresentation081", "ImpactSizeMultiplier", 1.5f, new ConfigDescription("Additional linear multiplier on the saved accepted-hit burst scale; default 50% larger than v080. Particle counts unchanged.", new AcceptableValueRange<float>(1f, 1.5f)));
            separation081 = SettingsConfig.Hidden.Bind("ClawPresentation081", "SlashSeparationMultiplier", 1.56f, new ConfigDescription("Visual-only mark separation before shared reach expansion. v082 default 1.56 is 30% farther apart than v081 1.2. Existing saved values are respected; set 1.56 for the new candidate spacing. Lower toward 1.2 if the art overstates collision; F7 geometry is unchanged.", new AcceptableValueRange<float>(1f, 1.6f)));
            rear081 = SettingsConfig.Hidden.Bind("ClawPresentation081", "OpeningSlashRearOffsetMetres", 0f, new ConfigDescription("Optional additional opening-mark rear offset before expansion; default 0 already extends visibly behind Acolyte. Nonzero values may overhang F7.", new AcceptableValueRange<float>(0f, .25f)));
            // When this is HistoricalMaximum071, Create forces the full maximum profile and also
            // sets both presentation multipliers to 1, so SizeMultiplier and SpacingMultiplier
            // have no effect.
            sizingPreset = SettingsConfig.Hidden.Bind("ClawSlash0725", "Preset", SlashSizingPreset.Tunable0725, "Tunable0725 uses the independent SizeMultiplier and SpacingMultiplier. HistoricalMaximum071 restores the exact measured v071/v0724 arc dimensions and spacing at the current approved alignment; ignores both multipliers and the older Presentation selection.");
            presentationScale = SettingsConfig.Hidden.Bind("ClawSlash0725", "SizeMultiplier", 1.075f,
                new ConfigDescription("Visual-only multiplier on the selected historical slash profile. 1 preserves measured v071/v0724 arc size. Default 1.075 gives about 15.6% more area per planar slash; the full 1.15 linear enlargement was capped due to almost .9m of visual overhang. Range .9-1.15; values above 1 exceed the verified historical defaults and may overhang unchanged F7 collision. No hand, animation, lifetime or impact scaling.",
                    new AcceptableValueRange<float>(.9f, 1.15f)));
            presentationSpacing = SettingsConfig.Hidden.Bind("ClawSlash0725", "SpacingMultiplier", 1f,
                new ConfigDescription("Visual-only separation of the three marks relative to the selected profile. 1 preserves historical spacing. Conservative .9-1.15 range. F7 remains authoritative; collision is unchanged.",
                    new AcceptableValueRange<float>(.9f, 1.15f)));
            // LargestVerified071 forces the same fixed slash shape as the historical preset, but
            // unlike it still lets the two ClawSlash0725 multipliers apply.
            slashPresentation = SettingsConfig.Hidden.Bind("ClawSlash0724", "Presentation", SlashPresentation.LargestVerified071, "Restore verified v071 crescent shape/spacing at current aim-relative placement. The art can extend about 0.20m behind / 0.11m in front of collision in the fixture; collision is unchanged. CollisionAligned0723 restores the measured contained v0723 profile and its existing custom controls.");
            // The only entry this class writes back at runtime: UpdateImpactScale steps it by .25
            // within .5 to 3.
            impactScaleMultiplier = SettingsConfig.Hidden.Bind("ClawImpact0723", "ScaleMultiplier", 2.0f,
                new ConfigDescription("Linear size of the existing accepted-hit burst relative to v0722. Default 2 doubles width/height/depth; 1 restores v0722. Range .5-3. F8/F9 decrease/increase by .25 for subsequent hits, with the same three systems and four-target cap. No collision or damage change.", new AcceptableValueRange<float>(.5f, 3f)));
            smallerImpact = SettingsConfig.Hidden.Bind("ClawImpact0723", "DecreaseScaleKey", KeyboardShortcut.Empty, "Decrease impact scale by .25 for subsequent accepted hits.");
            largerImpact = SettingsConfig.Hidden.Bind("ClawImpact0723", "IncreaseScaleKey", KeyboardShortcut.Empty, "Increase impact scale by .25 for subsequent accepted hits.");
            hitStarSize = SettingsConfig.Hidden.Bind("ClawImpact072", "StarSizeMultiplier", 3f,
                new ConfigDescription("Legacy compact-burst setting retained for config compatibility. v0722 restores the v050 native particle recipe; this multiplier is unused.", new AcceptableValueRange<float>(1f, 4f)));
            contourScale = SettingsConfig.Hidden.Bind("ClawAlignment072", "ContourScale", .95f, new ConfigDescription("Five percent safety reduction of native crescent dimensions after reach scaling; prevents art suggesting reach beyond collision across the sampled active window. Spacing is separate. Set 1 for v071 contour scale.", new AcceptableValueRange<float>(.9f, 1f)));
            // The three offset entries are clamped again in Create through ClawVfx.Bound with
            // their defaults and ranges, then rotated into the captured aim frame.
            slashForward = SettingsConfig.Hidden.Bind("ClawAlignment072", "ForwardOffsetMetres", 3.3f, new ConfigDescription("Visual trails only: fixed translation along captured horizontal aim, measured against unchanged F7 volumes. 0 restores v071 placement.", new AcceptableValueRange<float>(0f, 4f)));
            slashDown = SettingsConfig.Hidden.Bind("ClawAlignment072", "DownOffsetMetres", 2.9f, new ConfigDescription("Visual trails only: downward translation. Corrects the old arc above the collision footprint. 0 restores v071 placement.", new AcceptableValueRange<float>(0f, 3f)));
            slashSide = SettingsConfig.Hidden.Bind("ClawAlignment072", "RightOffsetMetres", -.75f, new ConfigDescription("Visual trails only: lateral centring correction in captured aim axes. 0 restores v071 placement.", new AcceptableValueRange<float>(-1f, 1f)));
            spacingMultiplier = SettingsConfig.Hidden.Bind("ClawAlignment072", "SpacingMultiplier", 1.3f, new ConfigDescription("Neighboring trail separation, multiplying the existing SlashSpacing. Default .65 becomes .845 m at unit model scale; 1 restores v071. Geometry and timing unchanged.", new AcceptableValueRange<float>(1f, 1.5f)));
            widthMultiplier = SettingsConfig.Hidden.Bind("ClawAlignment072", "WidthMultiplier", 1.08f, new ConfigDescription("Native trail local X width only, after the existing reach scale. 1 restores v071; conservative default +8%. Does not enlarge collision.", new AcceptableValueRange<float>(1f, 1.15f)));
            startupFlash = SettingsConfig.Hidden.Bind("ClawCast071", "AdditionalStartupGlow", true,
                "One small 0.1-second native Javelin HarshGlow particle, with reduced size/brightness. No distortion, light or projectile. Disable for the Ring/Sparks-only version.");
            javelinSize = SettingsConfig.Hidden.Bind("ClawCast071", "SizeMultiplier", 1.3f,
                new ConfigDescription("Javelin Ring/Sparks linear size relative to v070 at unchanged intensity. 1 restores v070; default 1.3.", new AcceptableValueRange<float>(.7f, 1.6f)));
            reachVisualScale = SettingsConfig.Hidden.Bind("ClawReach071", "SlashVisualScale", 1.8f,
                new ConfigDescription("Scale the three approved native claw trails for expanded reach; hand glow and authored hand remain unchanged. F7 shows the exact collision area.", new AcceptableValueRange<float>(1f, 2.5f)));
            impactSize = SettingsConfig.Hidden.Bind("ClawImpact071", "Size", .25f,
                new ConfigDescription("Legacy compact-burst size retained for config compatibility. v0722 uses the recovered v050 model-scale x0.65 burst, including AreaIndicator Front; this value is unused.", new AcceptableValueRange<float>(.1f, .5f)));
            impactIntensity = SettingsConfig.Hidden.Bind("ClawImpact071", "Intensity", .55f,
                new ConfigDescription("0 disables accepted-hit impact presentation. Any positive value selects the original v050 authored particle recipe without changing its curves/count. Maximum four targets per cast.", new AcceptableValueRange<float>(0f, 1f)));
            // Create tests this through its underlying integer value: only the member whose value
            // is zero selects the Javelin cue path.
            cue = SettingsConfig.Hidden.Bind("ClawCast070", "Cue", CastingCue.JavelinRing, "Default isolates the native Javelin muzzle Ring and Sparks, with no projectile or gameplay scripts. RootEmergence061 and Wisps060 retain earlier configurations for comparison.");
            rootEmergence = SettingsConfig.Hidden.Bind("ClawCast061", "UseRootEmergence", true,
                "Use isolated native pod SpawnVFX Streaks and Flames only. False selects v060 streak/flash fallback. No roots or spawn state.");
            rootIntensity = SettingsConfig.Hidden.Bind("ClawCast070", "Intensity", .7f,
                new ConfigDescription("Casting cue particle count, footprint and brightness. Modest default .7; 0 disables casting particles. Hand and trails unchanged.", new AcceptableValueRange<float>(0f, 1.5f)));
            brightness = SettingsConfig.Hidden.Bind("ClawVfx052", "HandBrightness", 2.1f,
                new ConfigDescription("Native Cloud Remap _Boost and HDR green-tint multiplier throughout the hand animation, eased at entry/exit. Does not guarantee bloom or alter mesh size.", new AcceptableValueRange<float>(1f, 3f)));
            opacity = SettingsConfig.Hidden.Bind("ClawVfx052", "HaloOpacity", .16f,
                new ConfigDescription("Soft attached palm/finger halo opacity; 0 disables the halo. No light or screen-space effect.", new AcceptableValueRange<float>(0f, .3f)));
            scale = SettingsConfig.Hidden.Bind("ClawVfx052", "SlashLength", .52f,
                new ConfigDescription("Native M1 Z length; v050 full width/depth retained at .45. Default is 15.6% longer than v050. Hitboxes unchanged.", new AcceptableValueRange<float>(.45f, .58f)));
            spacing = SettingsConfig.Hidden.Bind("ClawVfx052", "SlashSpacing", .65f,
                new ConfigDescription("Distance between neighboring marks along the measured swipe normal, as in v050, in model units.", new AcceptableValueRange<float>(.42f, .8f)));
            fan = SettingsConfig.Hidden.Bind("ClawVfx052", "FanDegrees", 6f,
                new ConfigDescription("Angle between adjacent claw trails, around the projected finger-forward axis, as in v050.", new AcceptableValueRange<float>(0f, 10f)));
            alignment = SettingsConfig.Hidden.Bind("ClawVfx052", "AlignmentDegrees", 0f,
                new ConfigDescription("Artistic angle adjustment around projected finger-forward, as in v050.", new AcceptableValueRange<float>(-15f, 15f)));
            initialCast = SettingsConfig.Hidden.Bind("ClawVfx052", "InitialCastWisps", true,
                "Master casting-particle switch for the selected ClawCast070 cue. Independent of audio and approved hand/trails.");
            castParticles = SettingsConfig.Hidden.Bind("ClawCast060", "ParticleCount", 14,
                new ConfigDescription("Single native green burst; v052 used 6. Hard cap 20; no continuous emission.", new AcceptableValueRange<int>(6, 20)));
            castSize = SettingsConfig.Hidden.Bind("ClawCast060", "SizeMultiplier", 2.4f,
                new ConfigDescription("Isolated cast streak width; native base .1. Does not alter the approved hand or claw trails. Hard cap 3.", new AcceptableValueRange<float>(1f, 3f)));
        }

        /// <summary>
        /// Converts the reference to a GameObject, then requires both that Unity considers it alive
        /// and that its name equals the expected one; any mismatch throws instead of returning a
        /// wrong or destroyed prefab.
        /// </summary>
        static GameObject Resolve(EntityStateGameObject reference, string expected)
        {
            var value = (GameObject)reference;
            if (!value || value.name != expected) throw new InvalidOperationException("Audited native VFX identity unavailable: " + expected);
            return value;
        }

        /// <summary>
        /// Returns a new ClawVfx for one cast. The two optional casting prefabs are resolved inside
        /// try blocks, so their failure only reports through warning and leaves them null; the
        /// glow, slash and impact prefabs are resolved without a catch, so a failure there makes
        /// Create throw.
        /// </summary>
        public ClawVfx Create(Transform visualModel, PreviewSession session, Action<string> warning = null, ClawExpansion expansion = null, Func<Vector3> collisionOrigin = null)
        {
            // Unity's boolean test also treats a destroyed bundle as absent, so loading is retried
            // whenever the field is null or unloaded; the second check throws if the file still
            // could not be loaded.
            if (!bundle) bundle = AssetBundle.LoadFromFile(Path.Combine(directory, "acolyte-claw-vfx"));
            if (!bundle) throw new InvalidOperationException("Companion acolyte-claw-vfx bundle missing");
            if (!haloShader) haloShader = bundle.LoadAsset<Shader>("Assets/Vfx/HandHalo.shader");
            GameObject casting = null, javelinCasting = null;
            // Javelin cue: requires the casting master switch, the cue with underlying value zero,
            // and a positive intensity; otherwise javelinCasting stays null.
            if (initialCast.Value && (int)cue.Value == 0 && rootIntensity.Value > 0f)
            {
                try { javelinCasting = Resolve(javelin, "MuzzleflashBladeSling"); }
                catch (Exception error) { warning?.Invoke("Javelin cast unavailable; using v060 wisps: " + error.Message); }
            }
            // Root cue: additionally requires UseRootEmergence; with it off, or when resolution
            // fails, casting stays null.
            if (initialCast.Value && cue.Value == CastingCue.RootEmergence061 && rootEmergence.Value && rootIntensity.Value > 0f)
            {
                try { casting = Resolve(pod, "AcolyteSurvivorPod"); }
                catch (Exception error) { warning?.Invoke("Root cast unavailable; using v060 wisps: " + error.Message); }
            }
            // historical forces everything forceMax does and also resets the two presentation
            // multipliers to 1.
            bool historical = sizingPreset.Value == SlashSizingPreset.HistoricalMaximum071;
            // Example: preset Tunable0725 with Presentation LargestVerified071 gives forceMax true
            // and historical false, so slash length .52, spacing .65, fan 6, alignment 0, reach
            // 1.8 and spacing, width and contour multipliers of 1 are used, while SizeMultiplier
            // 1.075 still applies.
            bool forceMax = historical || slashPresentation.Value == SlashPresentation.LargestVerified071;
            // The trail offset is built as a local vector of right, negated down and forward, then
            // rotated by the orientation of the captured horizontal aim; with the defaults that is
            // (-.75, -2.9, 3.3) in aim space. Casting particles are enabled whenever the master
            // switch is on and intensity is positive, even if neither native cue resolved. The
            // same aim orientation is passed again for the expansion arguments.
            return new ClawVfx(visualModel, Resolve(glow, "AcoReapArmSpawnVFX"), Resolve(slash, "BladeComboSwingEffect"), Resolve(impact, "AcoSacrificeImpactVFX"), ClawVfx.SampleSweep(session, visualModel),
                haloShader, brightness.Value, opacity.Value, forceMax ? .52f : scale.Value, forceMax ? .65f : spacing.Value, forceMax ? 6f : fan.Value, forceMax ? 0f : alignment.Value,
                initialCast.Value && rootIntensity.Value > 0f, castParticles.Value, castSize.Value, casting, rootIntensity.Value, warning, javelinCasting, javelinSize.Value, forceMax ? 1.8f : reachVisualScale.Value, startupFlash.Value,
                forceMax ? 1f : spacingMultiplier.Value, forceMax ? 1f : widthMultiplier.Value,
                ClawGeometry.Orientation(session.CapturedHorizontalAim) * new Vector3(ClawVfx.Bound(slashSide.Value, -.75f, -1f, 1f), -ClawVfx.Bound(slashDown.Value, 2.9f, 0f, 3f), ClawVfx.Bound(slashForward.Value, 3.3f, 0f, 4f)),
                forceMax ? 1f : contourScale.Value,
                historical ? 1f : presentationScale.Value,
                historical ? 1f : presentationSpacing.Value,
                expansion, ClawGeometry.Orientation(session.CapturedHorizontalAim), collisionOrigin, separation081.Value, rear081.Value,
                depthContour081.Value, verticalContour081.Value, forwardRegistration081.Value);
        }
        /// <summary>
        /// Builds a one-line log summary of the effective slash profile: under the historical
        /// preset it reports LargestVerified071 and multipliers of 1, matching what Create uses.
        /// The offsets are printed from the raw entries, with a minus sign prefixed to the down
        /// value, and not through Bound.
        /// </summary>
        public string SlashDescription => "preset=" + sizingPreset.Value + " profile=" + (sizingPreset.Value == SlashSizingPreset.HistoricalMaximum071 ? SlashPresentation.LargestVerified071 : slashPresentation.Value) + " sizeMultiplier=" + (sizingPreset.Value == SlashSizingPreset.HistoricalMaximum071 ? 1f : presentationScale.Value) + " spacingMultiplier=" + (sizingPreset.Value == SlashSizingPreset.HistoricalMaximum071 ? 1f : presentationSpacing.Value) + " alignedOffset=(" + slashSide.Value + ",-" + slashDown.Value + "," + slashForward.Value + ") collision=shared_ClawReach081; slash horizontal=shared expansion; vertical=downward multiplier";

        /// <summary>
        /// Default impact: no extra scale, area indicator shown, normal colour.
        /// </summary>
        public ClawImpactVfx CreateImpact(Vector3 modelScale, Func<Quaternion> orientation, Action<string> log) => CreateImpact(modelScale, orientation, log, 1f, true, false);

        /// <summary>
        /// Final linear scale is ScaleMultiplier times ImpactSizeMultiplier times extraScale, e.g.
        /// 2 x 1.5 x 1 = 3 with defaults. An Intensity of 0 passes false as the enable flag rather
        /// than skipping creation. Red is set through the initializer after the constructor has
        /// run.
        /// </summary>
        public ClawImpactVfx CreateImpact(Vector3 modelScale, Func<Quaternion> orientation, Action<string> log, float extraScale, bool areaIndicator = true, bool red = false)
            => new ClawImpactVfx(Resolve(impact, "AcoSacrificeImpactVFX"), modelScale, orientation, log, impactIntensity.Value > 0f, impactScaleMultiplier.Value * impactBoost081.Value * extraScale, ghostTrails081.Value, ghostScale081.Value, areaIndicator) { Red = red };

        /// <summary>
        /// Intended to be called every frame: it reacts only to the frame in which a bound key goes
        /// down, and both shortcuts default to Empty, so nothing changes until they are bound.
        /// </summary>
        public void UpdateImpactScale(Action<string> log)
        {
            // Pressing both keys in the same frame cancels out to zero.
            float direction = (largerImpact.Value.IsDown() ? .25f : 0f) - (smallerImpact.Value.IsDown() ? .25f : 0f);
            // Returning early avoids rewriting the entry and logging on frames without input.
            if (direction == 0f) return;
            // Example: 2.75 + .25 gives 3, and a further increase is held at the upper bound 3 by
            // Bound. The new value is written to the config entry, so existing effects keep their
            // scale and only later CreateImpact calls use it.
            impactScaleMultiplier.Value = ClawVfx.Bound(impactScaleMultiplier.Value + direction, 2f, .5f, 3f);
            log?.Invoke("Impact scale x" + impactScaleMultiplier.Value + " relative to v0722; applies to next cast. F8 smaller / F9 larger.");
        }

        /// <summary>
        /// Releases the five native references, then unloads the bundle together with every asset
        /// loaded from it, including the halo shader; effects still using them should be gone by
        /// then.
        /// </summary>
        public void Dispose()
        {
            javelin.Release();
            pod.Release();
            glow.Release();
            slash.Release();
            impact.Release();
            // The bundle may never have been loaded if Create was not called.
            if (bundle)
            {
                bundle.Unload(true);
             }
        }
    }
    /// <summary>
    /// Reports one accepted claw hit: the attacking object, an activation counter and the hit hurt
    /// box.
    /// </summary>
    public sealed class ClawHitMessage : MessageBase
    {
        public GameObject attacker;
        public uint activation;
        public HurtBoxReference target;
        /// <summary>
        /// Fields are written attacker, activation, target; Deserialize reads them in that same
        /// order, which both sides must keep in step.
        /// </summary>
        public override void Serialize(NetworkWriter w) { w.Write(attacker); w.Write(activation); target.Write(w); }
        /// <summary>
        /// target is reset to default before Read so no value from an earlier message survives on a
        /// reused instance.
        /// </summary>
        public override void Deserialize(NetworkReader r) { attacker = r.ReadGameObject(); activation = r.ReadUInt32(); target = default(HurtBoxReference); target.Read(r); }
    }

    /// <summary>
    /// Carries one dash event with a kind code and up to MaxTags hurt box references.
    /// </summary>
    public sealed class DashEventMessage : MessageBase
    {
        /// <summary>
        /// Keeps the tag count below 256, so it fits in the single byte used on the wire.
        /// </summary>
        public const int MaxTags = 64;
        public GameObject attacker;
        public uint activation;
        public byte kind;
        public readonly List<HurtBoxReference> tags = new List<HurtBoxReference>();
        public override void Serialize(NetworkWriter w)
        {
            w.Write(attacker); w.Write(activation); w.Write(kind);
            // Any tags beyond the first 64 are left out of the message, and the count byte records
            // only how many are written.
            int n = Math.Min(tags.Count, MaxTags); w.Write((byte)n);
            for (int i = 0; i < n; i++) tags[i].Write(w);
        }
        public override void Deserialize(NetworkReader r)
        {
            attacker = r.ReadGameObject(); activation = r.ReadUInt32(); kind = r.ReadByte();
            // The read count is capped at MaxTags as well, and the list is cleared first so a
            // reused message does not keep tags from an earlier read.
            int n = Math.Min((int)r.ReadByte(), MaxTags); tags.Clear();
            for (int i = 0; i < n; i++) { var value = new HurtBoxReference(); value.Read(r); tags.Add(value); }
        }
    }

    /// <summary>
    /// Generic effect message: a kind code, a subject object, a pose and one float, written and
    /// read in the same field order.
    /// </summary>
    public sealed class FxMessage : MessageBase
    {
        public byte kind;
        public GameObject subject;
        public Vector3 position;
        public Quaternion rotation;
        public float value;
        public override void Serialize(NetworkWriter w)
        {
            w.Write(kind); w.Write(subject); w.Write(position); w.Write(rotation); w.Write(value);
        }
        public override void Deserialize(NetworkReader r)
        {
            kind = r.ReadByte(); subject = r.ReadGameObject(); position = r.ReadVector3(); rotation = r.ReadQuaternion(); value = r.ReadSingle();
        }
    }
}
