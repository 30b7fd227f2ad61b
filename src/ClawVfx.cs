/*
 * Builds and drives a claw-swipe effect on a model's right hand. The constructor validates the
 * hand renderer and copies audited particle leaves from native prefabs into owned objects. Tick
 * then maps normalized attack progress onto them on every call. Each Tick bakes the skinned hand
 * to find its centre, derives a hand frame from the wrist-to-knuckle direction projected onto the
 * precomputed sweep plane, and boosts the hand materials through property blocks. It also poses a
 * four-leaf halo, places and scrubs three slashes, feeds an optional echo replay and advances
 * whichever cast effect exists. The systems list is indexed by creation order (glow 0, slashes 1
 * to 3, impact 4, fallback cast 5), so Create calls must keep that order, and Dispose restores the
 * hand's original property blocks and destroys what the instance made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AcolyteAnimationTest {
    public sealed class ClawVfx : IDisposable {
        /// <summary>
        /// Length in seconds that normalized progress is multiplied by; every timing in Tick is
        /// derived from it.
        /// </summary>
        private const float Duration = 0.98333335f;
        /// <summary>
        /// Seconds the slashes stay visible after the swipe's end frame before Tick hides them.
        /// </summary>
        private const float Tail = 0.06f;
        private readonly Transform model, wrist, middle;
        private readonly Transform[] fingers;
        private readonly SkinnedMeshRenderer hand;
        /// <summary>
        /// Per-material-slot property blocks captured at construction and written back by Dispose,
        /// so the hand loses the emphasis.
        /// </summary>
        private readonly MaterialPropertyBlock[] original;
        /// <summary>
        /// Passed to ClawEchoReplay.Begin as its delay; at zero or below, Tick never captures an
        /// echo.
        /// </summary>
        public float EchoDelay;
        public Action EchoStarted;
        public float EchoRate = 1f;
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        /// <summary>
        /// Every container and footprint object created here; Dispose deactivates and destroys
        /// them.
        /// </summary>
        private readonly List<GameObject> owned = new List<GameObject>();
        private readonly List<Material> castMaterials = new List<Material>();
        /// <summary>
        /// Particle systems per Create call, in call order; Tick and Sample reach groups by index,
        /// so the glow must be group 0, the slashes 1 to 3 and the fallback cast 5.
        /// </summary>
        private readonly List<ParticleSystem[]> systems = new List<ParticleSystem[]>();
        private readonly ParticleSystem[] haloSystems;
        /// <summary>
        /// One-element buffer reused each Tick to write a single halo particle without allocating.
        /// </summary>
        private readonly ParticleSystem.Particle[] haloParticle = new ParticleSystem.Particle[1];
        private readonly Material haloMaterial;
        private readonly GameObject glow, impact, cast;
        private readonly GameObject[] slashes = new GameObject[3];
        /// <summary>
        /// Parent objects for the slashes, created only when an expansion is given; their scale
        /// stretches the slash layout in the attack frame.
        /// </summary>
        private readonly Transform[] footprint = new Transform[3];
        /// <summary>
        /// Both latches are set on failure too, so the echo is neither retried nor recorded again
        /// after an error.
        /// </summary>
        private bool echoCaptured, echoDone;
    private ClawEchoReplay echo;
        private readonly float brightness, opacity, scale, spacing, fan, alignment, castSize, reachVisualScale, spacingMultiplier, widthMultiplier, contourScale;
        private readonly int castParticles;
        private readonly float presentationScale, presentationSpacing;
        private readonly Vector3 placementOffset;
        private readonly ClawExpansion expansion;
        private readonly Quaternion attackFrame;
        private readonly Func<Vector3> collisionOrigin;
        private readonly float separation081, rear081, forward081;
        private readonly Vector3 contour081;
        private readonly RootCastVfx rootCast;
        private readonly JavelinCastVfx javelinCast;
        /// <summary>
        /// Furthest fallback-cast time already simulated, so each Tick advances the burst only by
        /// the new time.
        /// </summary>
        private float castSampled;
        private readonly List<Vector3> vertices = new List<Vector3>();
        /// <summary>
        /// Hands the replay the footprint pieces when they exist, so the echo copies the expanded
        /// layout, and otherwise the bare slashes; the recorded span is (End - Start) × Duration
        /// seconds.
        /// </summary>
        private void CaptureEcho() {
            echoCaptured = true;
            SwipeTiming t = SwipeTiming.ExportedFrames;
            var sources = new GameObject[3];
            for (int i = 0; i < 3; i++) sources[i] = footprint[i] ? footprint[i].gameObject : slashes[i];
            echo = ClawEchoReplay.Begin(sources, EchoDelay, EchoRate, (t.End - t.Start) * Duration, Tail, EchoStarted);
        }
        /// <summary>
        /// Recolours the three slash copies and the impact copy through RedTint; pink selects its
        /// alternate tint.
        /// </summary>
        public void TintGlowRed(bool pink = false) {
            foreach(var slash in slashes) RedTint.SwingGlow(slash, pink);
            if(impact) RedTint.Impact(impact, pink);
        }
        public int SlashPresentations { get; private set; }
        /// <summary>
        /// A constant zero.
        /// </summary>
        public int ProvisionalBursts => 0;
        /// <summary>
        /// The javelin cast takes precedence, then the root cast; only when neither was built does
        /// the count come from the fallback wisps' latch in Tick.
        /// </summary>
        public int CastPresentations => javelinCast == null ? (rootCast == null ? fallbackCastPresentations : rootCast.Presentations) : javelinCast.Presentations;
        public Quaternion HandFrame { get; private set; }
        public Vector3 HandCentre { get; private set; }
        public GameObject[] SlashObjects => slashes;
        public GameObject GlowObject => glow;
        public GameObject ImpactObject => impact;
        public GameObject CastObject => javelinCast == null ? (rootCast == null ? cast : rootCast.Root) : javelinCast.Root;
        public Vector3 SweepNormal => sweep.Normal;
        /// <summary>
        /// NaN or infinity yields the fallback, returned unclamped, and finite values are clamped:
        /// Bound(5f, 2.1f, 1f, 3f) gives 3, Bound(float.NaN, 2.1f, 1f, 3f) gives 2.1.
        /// </summary>
        public static float Bound(float n, float fallback, float min, float max) { return float.IsNaN(n) || float.IsInfinity(n) ? fallback : Mathf.Clamp(n, min, max); }
        /// <summary>
        /// Bakes the current skinned pose into the scratch mesh, averages the given vertex indices
        /// in the renderer's local space, then converts the mean to world space; indices must be
        /// non-empty and within the baked vertex count.
        /// </summary>
        private static Vector3 SurfaceCentre(SkinnedMeshRenderer skin, Mesh mesh, int[] indices, List<Vector3> v) {
            skin.BakeMesh(mesh); mesh.GetVertices(v); var sum = Vector3.zero; foreach(var i in indices) sum += v[i];
            return skin.transform.TransformPoint(sum / indices.Length);
        }
        /// <summary>
        /// Evaluates the session at 17 evenly spaced points across the swipe's frame range (i = 8
        /// lands halfway between Start and End) and stores each hand centre relative to the model
        /// position. The second ClawSweep argument is the wrist-to-middle-knuckle vector at the
        /// last sampled pose, read before the finally block restores the session's time and
        /// destroys the scratch mesh.
        /// </summary>
        public static ClawSweep SampleSweep(PreviewSession session, Transform model) {
            var hand = model.Find("right_arm").GetComponent<SkinnedMeshRenderer>();
            // Only vertices referenced by a triangle count towards the centre, so unused vertices
            // don't pull the average.
            var visible = hand.sharedMesh.triangles.Distinct().ToArray();
            var baked = new Mesh();
            var vertices = new List<Vector3>();
            var centres = new Vector3[17];
            var old = session.NormalizedTime * session.Duration;
            var t = SwipeTiming.ExportedFrames;
            try {
                for (int i = 0; i < centres.Length; i++) {
                    var seconds = Mathf.Lerp(t.Start, t.End, i / (float)(centres.Length - 1));
                    session.Evaluate(seconds * session.Duration);
                    centres[i] = SurfaceCentre(hand, baked, visible, vertices) - model.position;
                }
                // Single throws unless exactly one bone has this name, so a rig change fails
                // instead of picking an arbitrary joint.
                var wrist = hand.bones.Single(b => b && b.name == "arm_av_R_wrist_jnt");
                var middle = hand.bones.Single(b => b && b.name == "finger_middle_av_R_00_jnt");
                return new ClawSweep(centres, middle.position - wrist.position);
            } finally { session.Evaluate(old); UnityEngine.Object.Destroy(baked); }
        }
        /// <summary>
        /// Every float tuning argument passes through Bound, so NaN or infinite input takes a fixed
        /// value and finite input is clamped to a narrow range; castParticles is clamped to 6 to
        /// 20. It throws if the hand renderer is missing, inactive or not the expected mesh, and
        /// any failure inside the try block disposes the partial instance before rethrowing.
        /// </summary>
        public ClawVfx(Transform model, GameObject nativeGlow, GameObject nativeSlash, GameObject nativeImpact, ClawSweep sweep, Shader haloShader, float brightness = 2.1f, float opacity = .16f, float scale = .52f, float spacing = .65f, float fan = 6f, float alignment = 0f, bool initialCast = true, int castParticles = 14, float castSize = 2.4f, GameObject nativePod = null, float rootIntensity = 1f, Action<string> warning = null, GameObject nativeJavelin = null, float javelinSize = 1.3f, float reachVisualScale = 1f, bool startupFlash = true, float spacingMultiplier = 1.3f, float widthMultiplier = 1.08f, Vector3? placementOffset = null, float contourScale = .95f, float presentationScale = 1f, float presentationSpacing = 1f, ClawExpansion expansion = null, Quaternion? attackFrame = null, Func<Vector3> collisionOrigin = null, float separation081 = 1.56f, float rear081 = 0f, float depthContour081 = .9f, float verticalContour081 = .96f, float forward081 = .55f) {
            this.expansion = expansion;
            this.attackFrame = attackFrame ?? Quaternion.identity;
            this.collisionOrigin = collisionOrigin;
            this.separation081 = Bound(separation081, 1.56f, 1f, 1.6f);
            this.rear081 = Bound(rear081, 0f, 0f, .25f);
            // Contour scaling for the footprint: x is fixed at 1, y and z come from the vertical
            // and depth arguments, and PlaceSlashes multiplies it into the expansion scale.
            contour081 = new Vector3(1f, Bound(verticalContour081, .96f, .85f, 1f), Bound(depthContour081, .9f, .8f, 1f));
            this.forward081 = Bound(forward081, .55f, 0f, 1f);
            this.presentationScale = Bound(presentationScale, 1.075f, .9f, 1.15f);
            this.presentationSpacing = Bound(presentationSpacing, 1f, .9f, 1.15f);
            this.placementOffset = placementOffset ?? Vector3.zero;
            this.contourScale = Bound(contourScale, .95f, .9f, 1f);
            this.model = model;
            this.sweep = sweep ?? throw new ArgumentNullException("sweep");
            this.brightness = Bound(brightness, 2.1f, 1f, 3f);
            this.opacity = Bound(opacity, .16f, 0f, .3f);
            this.scale = Bound(scale, .52f, .45f, .58f);
            this.spacing = Bound(spacing, .65f, .42f, .8f);
            this.fan = Bound(fan, 6f, 0f, 10f);
            this.alignment = Bound(alignment, 0f, -15f, 15f);
            this.castParticles = Mathf.Clamp(castParticles, 6, 20);
            this.castSize = Bound(castSize, 2.4f, 1f, 3f);
            this.reachVisualScale = Bound(reachVisualScale, 1.8f, 1f, 2.5f);
            this.spacingMultiplier = Bound(spacingMultiplier, 1.3f, 1f, 1.5f);
            this.widthMultiplier = Bound(widthMultiplier, 1.08f, 1f, 1.15f);
            hand = model.Find("right_arm")?.GetComponent<SkinnedMeshRenderer>();
            if (!hand || !hand.enabled || !hand.gameObject.activeInHierarchy
                || !hand.sharedMesh || hand.sharedMesh.name != "Native_HandOnly_AnimationSpecific")
                throw new InvalidOperationException("VFX requires the accepted hand-only renderer");
            wrist = hand.bones.Single(b => b && b.name == "arm_av_R_wrist_jnt");
            middle = hand.bones.Single(b => b && b.name == "finger_middle_av_R_00_jnt");
            // Order matters: fingers[0] to [2] are the pointer, middle and ring joints, which Tick
            // pairs with halo leaves 1 to 3.
            fingers = new[] { "pointer", "middle", "ring" }.Select(n => hand.bones.Single(b => b && b.name == "finger_" + n + "_av_R_02_jnt")).ToArray();
            // Captures each slot's current block before any emphasis is written.
            original = hand.sharedMaterials.Select((m, i) => { var v = new MaterialPropertyBlock(); hand.GetPropertyBlock(v, i); return v; }).ToArray();
            visibleVertices = hand.sharedMesh.triangles.Distinct().ToArray();
            baked = new Mesh { name = "ACS hand attachment sample" };
            try {
                if (!haloShader || !haloShader.isSupported)
                    throw new InvalidOperationException("Companion soft halo shader missing or unsupported");
                haloMaterial = new Material(haloShader) { name = "ACS owned soft hand halo" };
                glow = Create(nativeGlow, GlowLeaves, "ACS steady palm and finger halo");
                // The glow is the first Create call, so systems[0][0] is the copied HarshGlow
                // system; three clones beside it give one palm leaf and one leaf per finger.
                var haloSource = systems[0][0];
                haloSystems = new ParticleSystem[4];
                haloSystems[0] = haloSource;
                for (int i = 1; i < 4; i++) haloSystems[i] = UnityEngine.Object.Instantiate(haloSource, glow.transform, false);
                foreach (var ps in haloSystems) PrepareHalo(ps);
                // Reparenting with world position kept lets the glow follow the wrist; Tick still
                // resets its position and compensating scale every call.
                glow.transform.SetParent(wrist, true);
                for (int i = 0; i < 3; i++) {
                    slashes[i] = Create(nativeSlash, SlashLeaves, "ACS coordinated native claw " + i);
                    if (expansion != null) {
                        var piece = new GameObject("ACS attack-frame slash footprint " + i);
                        // The slash keeps its local pose under the footprint, so PlaceSlashes can
                        // set it in world space and then let the footprint's scale stretch it.
                        owned.Add(piece); footprint[i] = piece.transform; slashes[i].transform.SetParent(footprint[i], false);
                    }
                }
                impact = Create(nativeImpact, ImpactLeaves, "ACS dormant isolated impact - awaiting genuine damage milestone");
                // Both cast types are built when both prefabs are given; a failure only reports
                // through warning, if supplied, and leaves that cast null so the wisps below can
                // stand in.
                if (initialCast && nativeJavelin && rootIntensity > 0f) {
                    try { javelinCast = new JavelinCastVfx(nativeJavelin, hand.gameObject.layer, rootIntensity, javelinSize, startupFlash); }
                    catch(Exception e) { if(warning!=null) warning("Javelin cast unavailable; using v060 wisps: "+e.Message); }
                }
                if (initialCast && nativePod && rootIntensity > 0f) {
                    try { rootCast = new RootCastVfx(nativePod, hand.gameObject.layer, rootIntensity); }
                    catch(Exception e) { if(warning!=null) warning("Root cast unavailable; using v060 wisps: "+e.Message); }
                }
                // The wisps are the sixth Create call, which is why Tick reads them as systems[5].
                if (initialCast && rootCast == null && javelinCast == null) cast = Create(nativeGlow, CastLeaves, "ACS once-only native cast wisps");
                // Poses everything for progress zero before the constructor returns.
                Tick(0f);
            } catch { Dispose(); throw; }
        }
        /// <summary>
        /// Each of the three slash copies receives these four trail leaves.
        /// </summary>
        public static readonly string[] SlashLeaves = { "Transform/SwingTrailMain", "Transform/SwingTrailSecondary", "Transform/SwingTrailtertiary", "Transform/SwingTrailSpikes" };
        // Palm and finger bones remain within a soft shared halo.
        public static readonly string[] GlowLeaves = { "ParticleTransform/HarshGlow" };
        // One-shot swell/flash leaves; each burst spawns once then its system
        // stops itself.
        public static readonly string[] CastLeaves = { "ParticleTransform/Streaks_Ps", "ParticleTransform/Flash, White" };
        /// <summary>
        /// Copied into the impact effect, which Tick keeps inactive.
        /// </summary>
        public static readonly string[] ImpactLeaves = { "ParticleTransform/Stars", "ParticleTransform/StreakRings", "ParticleTransform/AreaIndicator, Front" };
        /// <summary>
        /// Validates every requested leaf before creating anything, so a contract failure throws
        /// without a half-built container. It then copies each leaf under a new container on the
        /// hand's layer and records the copies' systems as the next group in systems.
        /// </summary>
        private GameObject Create(GameObject prefab, string[] paths, string name) {
            if (!prefab) throw new InvalidOperationException("Native VFX missing: " + name);
            foreach (var p in paths) {
                var leaf = prefab.transform.Find(p);
                var ps = leaf ? leaf.GetComponent<ParticleSystem>() : null;
                var pr = leaf ? leaf.GetComponent<ParticleSystemRenderer>() : null;
                // Every accepted leaf is a childless transform/system/renderer
                // node; any other or missing component, sub-emitter, trail,
                // collider, trigger or external force stops it.
                if (!leaf || leaf.childCount != 0 || !ps || !pr || leaf.GetComponents<Component>().Any(c => !c || !(c is Transform) && !(c is ParticleSystem) && !(c is ParticleSystemRenderer))) throw new InvalidOperationException("Native particle leaf contract changed: " + prefab.name + "/" + p);
                if (ps.subEmitters.enabled || ps.trails.enabled || ps.collision.enabled || ps.trigger.enabled || ps.externalForces.enabled) throw new InvalidOperationException("Unaudited particle dependencies: " + p);
                // Only the one known light on the arm spawn glow leaf is
                // accepted; it is disabled on the copy below.
                if (ps.lights.enabled && !(prefab.name == "AcoReapArmSpawnVFX" && p == "ParticleTransform/HarshGlow")) throw new InvalidOperationException("Unaudited particle light: " + p);
                if (ps.main.simulationSpace == ParticleSystemSimulationSpace.Custom || ps.shape.meshRenderer || ps.shape.skinnedMeshRenderer || ps.shape.spriteRenderer) throw new InvalidOperationException("External particle transform/renderer dependency: " + p);
                if (!pr.sharedMaterial || !pr.sharedMaterial.shader || !pr.sharedMaterial.shader.isSupported || (pr.renderMode == ParticleSystemRenderMode.Mesh && !pr.mesh)) throw new InvalidOperationException("Native particle render dependency unavailable: " + p);
            }
            // The container starts inactive and is registered in owned before any copy is made, so
            // Dispose can still destroy it if a later step throws.
            var go = new GameObject(name); go.SetActive(false); owned.Add(go); go.layer = hand.gameObject.layer;
            var list = new List<ParticleSystem>();
            foreach (var p in paths) {
                // Leaves are self-contained Transform/Renderer nodes, so copying
                // one full leaf preserves its native animation and shader.
                var source = prefab.transform.Find(p);
                var copy = UnityEngine.Object.Instantiate(source.gameObject, go.transform, false);
                copy.name = source.name; copy.layer = go.layer;
                copy.transform.localPosition = Vector3.zero;
                // Re-expresses the leaf's rotation relative to the prefab root and folds in its
                // immediate parent's scale, since the copy sits directly under the container.
                copy.transform.localRotation = Quaternion.Inverse(prefab.transform.rotation) * source.rotation;
                copy.transform.localScale = Vector3.Scale(source.localScale, source.parent.localScale);
                var ps = copy.GetComponent<ParticleSystem>();
                // Clears whatever the copy held and makes it a non-looping, non-auto-playing
                // system that always simulates and scales with its new hierarchy, so only explicit
                // Simulate calls move it.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var lights = ps.lights; lights.enabled = false;
                var main = ps.main; main.playOnAwake = false; main.loop = false; main.simulationSpeed = 1f;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
                // The impact star leaf moves at a tenth of its native start speed.
                if (name.Contains("dormant isolated impact") && source.name == "Stars") main.startSpeedMultiplier *= .1f;
                if (name.Contains("cast wisps")) {
                    // One-shot swell: each leaf spawns exactly once; the second
                    // leaf becomes a brief localised flash.
                    bool swell = source.name == "Streaks_Ps";
                    // With the default 14, the swell leaf gets one 14-particle burst at time zero
                    // and a matching particle cap, while the flash leaf gets a single particle.
                    short n = (short)(swell ? castParticles : 1);
                    var em = ps.emission; em.rateOverTime = 0f; em.rateOverDistance = 0f;
                    em.SetBursts(new[] { new ParticleSystem.Burst(0f, n) });
                    main.maxParticles = n;
                    // The swell's start size is multiplied by castSize, its speed cut to 35
                    // percent and its lifetime to 45 percent.
                    if (swell) { main.startSizeMultiplier *= castSize; main.startSpeedMultiplier *= .35f; main.startLifetimeMultiplier *= .45f; }
                    // The flash size tracks castSize (0.4 units at the default)
                    // and uses an owned, green-tinted copy of its material.
                    else { main.startSize = .4f * (castSize / 2.4f); main.startLifetime = .12f; main.startSpeed = 0f; main.startColor = new Color(.2f, 1f, .35f, .65f);
                        var renderer = copy.GetComponent<ParticleSystemRenderer>();
                        // The flash gets its own material instance, listed in castMaterials for
                        // Dispose, so the tint changes below stay off the prefab's shared
                        // material.
                        var mat = new Material(renderer.sharedMaterial); mat.name = "ACS owned cast flash"; castMaterials.Add(mat);
                        if (mat.HasProperty("_Boost")) mat.SetFloat("_Boost", .7f);
                        if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", new Color(.15f, .8f, .25f, .35f));
                        if (mat.HasProperty("_AlphaBoost")) mat.SetFloat("_AlphaBoost", 1f);
                        renderer.sharedMaterial = mat;
                    }
                    copy.GetComponent<ParticleSystemRenderer>().velocityScale = 0f;
                }
                // A fixed seed per leaf (1701, 1702, ...) makes repeated simulation to the same
                // time reproduce the same particles, which Sample's scrubbing relies on; each
                // system stays paused until simulated explicitly.
                ps.useAutoRandomSeed = false; ps.randomSeed = (uint)(1701 + list.Count); ps.Pause(); list.Add(ps); copy.SetActive(true);
            }
            systems.Add(list.ToArray()); return go;
        }
        /// <summary>
        /// Strips a halo system down to a still, unit-scaled billboard with at most one particle.
        /// Emission, shape and the over-lifetime modules are off, and it draws with the owned halo
        /// material, so Tick writes that particle directly.
        /// </summary>
        private void PrepareHalo(ParticleSystem ps) {
            ps.transform.localPosition = Vector3.zero; ps.transform.localRotation = Quaternion.identity; ps.transform.localScale = Vector3.one;
            var main = ps.main; main.maxParticles = 1; main.simulationSpace = ParticleSystemSimulationSpace.Local; main.startSpeed = 0f;
            var emission = ps.emission; emission.enabled = false;
            var shape = ps.shape; shape.enabled = false;
            var color = ps.colorOverLifetime; color.enabled = false;
            var size = ps.sizeOverLifetime; size.enabled = false;
            var velocity = ps.velocityOverLifetime; velocity.enabled = false;
            var noise = ps.noise; noise.enabled = false;
            var rend = ps.GetComponent<ParticleSystemRenderer>();
            rend.renderMode = ParticleSystemRenderMode.Billboard;
            rend.sharedMaterial = haloMaterial;
        }
        private void Sample(GameObject go, int group, bool visible, float seconds) {
            go.SetActive(visible); if (!visible) return;
            // Hides the group when not visible. Otherwise it restarts each system and simulates it
            // from zero to the given age, at least one millisecond, so the result depends only on
            // the age and scrubbing backward works.
            foreach (var ps in systems[group]) { ps.Simulate(Mathf.Max(.001f, seconds), false, true, false); ps.Pause(false); }
        }
        /// <summary>
        /// Slash i uses i - 1, so slashes 0 to 2 get -1, 0 and +1: rotated by that multiple of fan
        /// degrees about the frame's forward axis and offset along its up axis. With defaults the
        /// step is .65 × 1.3 × 1 = .845 units times the model's x scale, and the local scale is the
        /// model scale times (.486, .45, .52) × .95, about (.462, .428, .494).
        /// </summary>
        private void PlaceSlashes(Vector3 centre, Quaternion frame) {
            var scale = model.lossyScale;
            for (int i = 0; i < 3; i++) {
                var rotation = frame * Quaternion.AngleAxis((i - 1) * fan, Vector3.forward);
                var offset = frame * new Vector3(0f, (i - 1) * spacing * spacingMultiplier * presentationSpacing * scale.x, 0f);
                    var local = Vector3.Scale(scale, new Vector3(.45f * widthMultiplier, .45f, this.scale)) * reachVisualScale * contourScale * presentationScale;
                if (expansion == null) {
                    slashes[i].transform.SetPositionAndRotation(centre + offset + placementOffset, rotation);
                    slashes[i].transform.localScale = local;
                } else {
                    // The footprint is reset to unit scale first, so the slash's world placement
                    // below is not distorted by the previous call's stretch.
                    var piece = footprint[i]; piece.SetPositionAndRotation(Vector3.zero, Quaternion.identity); piece.localScale = Vector3.one;
                    // Without a collision callback the origin sits half a unit ahead of the model
                    // along the attack frame's forward axis.
                    var origin = collisionOrigin != null ? collisionOrigin() : model.position + attackFrame * new Vector3(0f, 0f, .5f);
                    var pieceOffset = centre + offset * separation081 + placementOffset;
                    // Only the first slash is pulled back along the attack forward axis, by
                    // rear081.
                    if (i == 0) pieceOffset -= attackFrame * Vector3.forward * rear081;
                    piece.SetPositionAndRotation(origin, attackFrame);
                    slashes[i].transform.SetPositionAndRotation(pieceOffset, rotation);
                    slashes[i].transform.localScale = local;
                    // Scaling the footprint after the slash is placed stretches the slash's offset
                    // from the origin and its size along the attack frame's axes: Horizontal
                    // across, Down × the vertical contour, and Horizontal × the depth contour.
                    piece.localScale = Vector3.Scale(new Vector3(expansion.Horizontal, expansion.Down, expansion.Horizontal), contour081);
                    // The whole footprint, slash included, then moves forward081 units along the
                    // attack forward axis.
                    piece.position += attackFrame * Vector3.forward * forward081;
                }
            }
        }
        /// <summary>
        /// Progress is clamped to 0..1, and after Dispose the call does nothing. Every output is
        /// recomputed from the current pose and progress, except the presentation latches, the tail
        /// placement and the fallback cast burst, which depend on earlier calls.
        /// </summary>
        public void Tick(float progress) {
            if (disposed) return;
            float p = Mathf.Clamp01(progress), seconds = p * Duration; var t = SwipeTiming.ExportedFrames;
            HandCentre = SurfaceCentre(hand, baked, visibleVertices, vertices);
            // Progress within the swipe's frame range: 0 at Start, 1 at End, clamped outside it.
            float motion = Mathf.InverseLerp(t.Start, t.End, p);
            var along = Vector3.ProjectOnPlane(middle.position - wrist.position, sweep.Normal).normalized;
            // If the finger direction lies along the sweep normal, its projection normalizes to
            // zero length, which this rejects.
            if (along.sqrMagnitude < .5f) throw new InvalidOperationException("Degenerate authored finger direction");
            // Forward follows the fingers and up is the sweep normal, then the frame is rolled by
            // alignment degrees about its own forward axis.
            HandFrame = Quaternion.LookRotation(along, sweep.Normal) * Quaternion.AngleAxis(alignment, Vector3.forward);
            // Short native emphasis on every material, centred on the hold:
            // boost brightness and shift the Reaper tint towards green.
            float weight = BlendTiming.Weight(seconds, Duration, .08f, .12f);
            for (int i = 0; i < hand.sharedMaterials.Length; i++) {
                var material = hand.sharedMaterials[i];
                // Starting from the slot's current block keeps its other properties while the two
                // below are overwritten.
                block.Clear(); hand.GetPropertyBlock(block, i);
                // With the default brightness at weight 1, a material _Boost of 1.5 becomes 3.15;
                // at weight 0 it stays at the material's value.
                if (material && material.HasProperty("_Boost")) block.SetFloat("_Boost", material.GetFloat("_Boost") * Mathf.Lerp(1f, brightness, weight));
                if (material && material.name.StartsWith("mat_BO_Reaper", StringComparison.Ordinal) && material.HasProperty("_TintColor")) {
                    var native = material.GetColor("_TintColor");
                    // At brightness 2.1 the target tint is about (.23, 2.0, .36), with alpha at
                    // least .62.
                    var tint = new Color(0.11f * brightness, 0.95f * brightness, 0.17f * brightness, Mathf.Max(native.a, .62f));
                    block.SetColor("_TintColor", Color.Lerp(native, tint, weight));
                }
                hand.SetPropertyBlock(block, i);
            }
            glow.SetActive(opacity > 0f && weight > 0f); glow.transform.position = HandCentre;
            var wrist_scale = wrist.lossyScale; var model_scale = model.lossyScale;
            // Dividing the model scale by the wrist's lossy scale cancels the wrist's scale, so
            // the halo follows the model's size.
            glow.transform.localScale = new Vector3(model_scale.x / wrist_scale.x, model_scale.y / wrist_scale.y, model_scale.z / wrist_scale.z);
            // Place one soft leaf between the wrist and knuckle joints and one
            // towards each finger, the finger leaves smaller and fainter.
            for (int i = 0; i < haloSystems.Length; i++) {
                var ps = haloSystems[i];
                ps.transform.position = i == 0 ? Vector3.Lerp(wrist.position, middle.position, .55f)
                    : Vector3.Lerp(middle.position, fingers[i - 1].position, .78f);
                haloParticle[0] = new ParticleSystem.Particle { position = Vector3.zero, startLifetime = 2f, remainingLifetime = 2f,
                    startSize = i == 0 ? .7f : .36f, startColor = new Color(1f, 1f, 1f, opacity * weight * (i == 0 ? 1f : .65f)), randomSeed = 1701u };
                // The particle is rewritten each call with a two-second lifetime and the system
                // paused, so it never ages out.
                ps.SetParticles(haloParticle, 1); ps.Pause(false);
            }
            bool active = t.Active(p);
            // Seconds past the swipe's end frame, negative before it: p = t.End + .03 gives about
            // .0295 s, still inside the .06 s tail.
            float tail = (p - t.End) * Duration;
            var claw = p >= t.Start && tail < Tail;
            // Latched when the slashes first become visible and never cleared.
            if (claw && SlashPresentations == 0) SlashPresentations = 1;
            // While active, the slashes follow the hand. Once past the end, they are placed one
            // time at the sweep's final centre facing its end direction, and tailPlaced holds them
            // there until the attack is active again.
            if (active) { PlaceSlashes(HandCentre, HandFrame); tailPlaced = false; }
            else if (p >= t.End && !tailPlaced) { PlaceSlashes(model.position + sweep.Centres[sweep.Centres.Length - 1],
                Quaternion.LookRotation(Vector3.ProjectOnPlane(sweep.EndForward, sweep.Normal), sweep.Normal) * Quaternion.AngleAxis(alignment, Vector3.forward)); tailPlaced = true; }
            // Active slashes age from .005 to .16 s across the swipe; in the tail the age grows at
            // 1.5 times real time, so .04 s past the end gives .16 + .06 = .22.
            float slashAge = active ? Mathf.Lerp(.005f, .16f, motion) : .16f + Mathf.Max(0f, tail) * 1.5f;
            for (int i = 0; i < 3; i++) Sample(slashes[i], i + 1, claw, slashAge);
            // Start the delayed slash echo once the attack is active and keep
            // recording until the tail has been placed.
            if (active && EchoDelay > 0f && !echoCaptured) { try { CaptureEcho(); } catch(Exception e) { echoCaptured = true; UnityEngine.Debug.LogWarning("[ACS] Echo slash replay unavailable: " + e.Message); } }
            // Recording time is measured from the swipe start; it stops after the tail is placed
            // or at the first error.
            if (echo != null && !echoDone) { try { echo.Record((p - t.Start) * Duration); if (p >= t.End && tailPlaced) echoDone = true; } catch(Exception e) { echoDone = true; UnityEngine.Debug.LogWarning("[ACS] Echo slash recording stopped: " + e.Message); } }
            impact.SetActive(false);
            // The root cast sits 65 percent of the way from the model origin to the hand centre;
            // the javelin sits 25 percent from the wrist towards it, facing along the sweep's end
            // direction.
            rootCast?.Tick(seconds, Vector3.Lerp(model.position, HandCentre, .65f), model_scale);
            javelinCast?.Tick(seconds, Vector3.Lerp(wrist.position, HandCentre, .25f), model_scale,
                Quaternion.LookRotation(sweep.EndForward, sweep.Normal));
            if (cast) {
                // The fallback wisps show only during the first .3 s of the attack.
                bool burst = seconds < .3f;
                if (burst && fallbackCastPresentations == 0) fallbackCastPresentations = 1;
                cast.transform.SetPositionAndRotation(Vector3.Lerp(wrist.position, HandCentre, .25f), Quaternion.identity);
                cast.transform.localScale = model_scale * .65f; cast.SetActive(burst);
                float step = Mathf.Max(.001f, seconds);
                // Only forward steps are simulated, restarting the system on the first one, so
                // scrubbing backward leaves the burst at the furthest time reached.
                if (burst && step > castSampled) {
                    // Advance only by the time not yet simulated, so the single
                    // burst spawns exactly once.
                    foreach (var ps in systems[5]) { ps.Simulate(step - castSampled, false, castSampled == 0f, false); ps.Pause(false); }
                    castSampled = step;
                }
            }
        }
        private readonly Mesh baked;
        private readonly int[] visibleVertices;
        /// <summary>
        /// tailPlaced records that the post-swipe slash placement has been made.
        /// </summary>
        private bool disposed, tailPlaced;
        private readonly ClawSweep sweep;
        /// <summary>
        /// Latched to 1 the first time the fallback burst window is reached.
        /// </summary>
        private int fallbackCastPresentations;
        public void Dispose() {
            // Repeat calls return at once. Both casts are disposed first, then each hand slot gets
            // back its construction-time block, and each owned object is hidden before Destroy
            // because Destroy takes effect later in the frame.
            if (disposed) return; disposed = true;
            rootCast?.Dispose(); javelinCast?.Dispose();
            if (hand && original != null) for (int i = 0; i < original.Length; i++) hand.SetPropertyBlock(original[i], i);
            foreach (var g in owned) if (g) { g.SetActive(false); UnityEngine.Object.Destroy(g); }
            if (baked) UnityEngine.Object.Destroy(baked);
            if (haloMaterial) UnityEngine.Object.Destroy(haloMaterial);
            // Halo clones and leaf copies are children of owned containers and go with them; the
            // halo material and flash material copies are destroyed separately.
            foreach (var m in castMaterials) if (m) UnityEngine.Object.Destroy(m);
        }
    }
}
