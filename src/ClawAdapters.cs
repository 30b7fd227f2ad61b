/*
 * Builds and drives two disposable, cast-scoped presentation effects for a claw attack, plus the
 * tail objects that outlive them. JavelinCastVfx first checks leaves of a particle prefab, then
 * copies them under one hidden root and steps them by hand from the cast's elapsed time.
 * NativeAudio reads hidden config entries, loads Wwise banks once each, and turns the chosen
 * options into a ClawAudio. ClawAudio posts native events on up to six owned child emitters, and
 * Impact and Complete pass on to ImpactAudioTail any hit sounds still playing. NativeAudio.Dispose
 * clears every live tail before it unloads banks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using KinematicCharacterController;
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest {
  /// <summary>
  /// Short-lived cast ring. Tick must be called each frame with seconds elapsed since the cast, and
  /// Dispose must be called even after the ring has closed itself, because only Dispose destroys
  /// the root and the copied materials.
  /// </summary>
  public sealed class JavelinCastVfx : IDisposable {
    public JavelinCastVfx(GameObject prefab, int layer, float intensity, float sizeMultiplier = 1.3f, bool startupFlash = true) {
      // Intensity and size are passed through ClawVfx.Bound before anything else uses them.
      this.intensity = ClawVfx.Bound(intensity, 0.7f, 0f, 1.5f);
      this.sizeMultiplier = ClawVfx.Bound(sizeMultiplier, 1.3f, .7f, 1.6f);
      // The glow leaf is appended only when startupFlash is set, so Leaves itself is never
      // modified.
      string[] leaves = startupFlash ? Leaves.Concat(new[] { StartupFlashLeaf }).ToArray() : Leaves;
      foreach (string leaf in leaves) {
        Transform t = prefab ? prefab.transform.Find(leaf) : null;
        ParticleSystem ps = t ? t.GetComponent<ParticleSystem>() : null;
        ParticleSystemRenderer pr = t ? t.GetComponent<ParticleSystemRenderer>() : null;
        // All leaves are checked before any object is created, so a throw here leaves nothing to
        // clean up. Each leaf must have no children and carry only Transform, ParticleSystem and
        // ParticleSystemRenderer components, so that a copy brings nothing else with it.
        if (!t || t.childCount != 0 || !ps || !pr || t.GetComponents<Component>().Any(c => !c || (!(c is Transform) && !(c is ParticleSystem) && !(c is ParticleSystemRenderer)))) throw new InvalidOperationException("Javelin particle leaf changed: " + leaf);
        // Rejects modules and shape sources that would tie a copied system to other objects or
        // other emitters.
        if (ps.subEmitters.enabled || ps.trails.enabled || ps.collision.enabled || ps.trigger.enabled || ps.externalForces.enabled || ps.main.simulationSpace == ParticleSystemSimulationSpace.Custom || ps.shape.meshRenderer || ps.shape.skinnedMeshRenderer || ps.shape.spriteRenderer) throw new InvalidOperationException("Unsafe Javelin particle dependencies: " + leaf);
        // A copy needs a shader the current platform supports, and mesh render mode also needs a
        // mesh.
        if (!pr.sharedMaterial || !pr.sharedMaterial.shader || !pr.sharedMaterial.shader.isSupported || (pr.renderMode == ParticleSystemRenderMode.Mesh && !pr.mesh)) throw new InvalidOperationException("Javelin material/mesh unavailable: " + leaf);
      }
      // The root starts inactive, so copies instantiated under it do not play on awake before they
      // are reconfigured below.
      Root = new GameObject("ACS isolated Javelin cast ring"); Root.SetActive(false); Root.layer = layer;
      try {
        foreach (string leaf in leaves) {
          Transform source = prefab.transform.Find(leaf);
          GameObject copy = UnityEngine.Object.Instantiate(source.gameObject, Root.transform, false);
          // Every leaf is centred on the root and keeps only the rotation and scale it had in the
          // prefab.
          copy.layer = layer; copy.transform.localPosition = Vector3.zero; copy.transform.localRotation = source.localRotation; copy.transform.localScale = source.localScale;
          ParticleSystem ps = copy.GetComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
          // Local space plus Hierarchy scaling let the root scale set in Tick resize the
          // particles. AlwaysSimulate keeps manual Simulate calls working when the ring is off
          // screen.
          var m = ps.main; m.playOnAwake = false; m.loop = false; m.stopAction = ParticleSystemStopAction.None; m.startDelay = 0f; m.simulationSpeed = 1f; m.simulationSpace = ParticleSystemSimulationSpace.Local; m.scalingMode = ParticleSystemScalingMode.Hierarchy; m.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
          bool primary = leaf.EndsWith("Ring"), glow = leaf == StartupFlashLeaf;
          // The glow becomes a single still flash that lasts .1 s at 30% of its size. The sparks
          // keep their spread but move at a quarter of their speed.
          if (glow) { m.startSpeed = 0f; m.startLifetime = .1f; m.startSizeMultiplier *= .3f; }
          else if (!primary) m.startSpeedMultiplier *= .25f;
          // Ring and glow emit exactly one particle. Sparks scale with intensity, with a minimum
          // of one: intensity .7 gives 12 × .7 = 8.4, which rounds to 8. The same count also caps
          // maxParticles, so the single burst is all the leaf ever shows.
          short count = (short)((primary || glow) ? 1 : Mathf.Max(1, Mathf.RoundToInt(12 * this.intensity))); m.maxParticles = count;
          var e = ps.emission; e.enabled = true; e.rateOverTime = 0f; e.rateOverDistance = 0f; e.SetBursts(new[] { new ParticleSystem.Burst(0f, count) });
          var l = ps.lights; l.enabled = false;
          ParticleSystemRenderer r = copy.GetComponent<ParticleSystemRenderer>();
          // Each copy gets its own material instance, so changing _Boost never touches the
          // prefab's shared material. The instance is recorded so Dispose can destroy it. The
          // glow's boost is cut to a quarter.
          Material material = new Material(r.sharedMaterial) { name = "ACS owned Javelin " + copy.name }; materials.Add(material); if (material.HasProperty("_Boost")) material.SetFloat("_Boost", material.GetFloat("_Boost") * this.intensity * (glow ? .25f : 1)); r.sharedMaterial = material;
          // Seeds are fixed per leaf (7001, 7002, …), so every cast looks the same. Pausing hands
          // playback over to Tick's Simulate calls.
          ps.useAutoRandomSeed = false; ps.randomSeed = (uint)(7001 + particles.Count); ps.Pause(false); particles.Add(ps); copy.SetActive(true);
        }
      } catch { Dispose(); throw; }
    }
    /// <summary>
    /// Advances the particles only forward, by the difference between the new time and the time
    /// already simulated. Once closed or disposed, the ring ignores every later call.
    /// </summary>
    public void Tick(float seconds, Vector3 anchor, Vector3 modelScale, Quaternion orientation) {
      if (disposed || closed) return;
      // At .45 s the ring hides and clears for good; nothing reopens it.
      if (seconds >= .45f) { closed = true; Root.SetActive(false); foreach (ParticleSystem p in particles) p.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear); return; }
      // Zero intensity keeps the root inactive, so nothing is ever shown.
      if (intensity <= 0f) return;
      Root.transform.SetPositionAndRotation(anchor, orientation);
      // With intensity .7 and size 1.3, the scale is 0.7 × √.7 × 1.3 ≈ 0.76 of the model scale.
      Root.transform.localScale = modelScale * (0.7f * Mathf.Sqrt(intensity) * sizeMultiplier);
      Root.SetActive(true);
      // The .001 floor makes a first call at 0 s still simulate a step. That moves sampled off
      // zero, so the restart flag is set on that first step only.
      float target = Mathf.Max(.001f, seconds);
      if (target <= sampled) return;
      // Each call simulates only the new delta and then pauses again, so no time passes between
      // Tick calls.
      foreach (ParticleSystem p in particles) { p.Simulate(target - sampled, false, sampled == 0f, false); p.Pause(false); }
      sampled = target; Presentations = 1;
    }
    public void Dispose() {
      // Can be called more than once. Destroying the root takes the particle copies with it, but
      // the material instances are separate objects and are destroyed one by one.
      if (disposed) return; disposed = true;
      if (Root) { Root.SetActive(false); UnityEngine.Object.Destroy(Root); }
      foreach (Material m in materials) if (m) UnityEngine.Object.Destroy(m);
    }
    /// <summary>
    /// Presentations becomes 1 after the first step that actually simulates particles.
    /// </summary>
    public readonly GameObject Root; public int Presentations { get; private set; }
    readonly List<ParticleSystem> particles = new List<ParticleSystem>(); readonly List<Material> materials = new List<Material>(); readonly float intensity, sizeMultiplier; float sampled; bool closed, disposed;
    /// <summary>
    /// Asset path and leaf paths of the prefab whose particles are copied.
    /// </summary>
    public const string Asset = "RoR2/DLC4/Acolyte/MuzzleflashBladeSling.prefab"; public static readonly string[] Leaves = { "Transform/Ring", "Transform/Sparks" };
    public const string StartupFlashLeaf = "Transform/HarshGlow";
  }

  /// <summary>
  /// Factory and bank owner for claw audio. It keeps the loaded bank names so that Dispose can
  /// unload exactly those.
  /// </summary>
  public sealed class NativeAudio : IDisposable {
    /// <summary>
    /// All entries are bound on AcolyteRebalance.SettingsConfig.Hidden, and their values are read
    /// at each Create. Changes therefore take effect on the next cast.
    /// </summary>
    public NativeAudio(BepInEx.Configuration.ConfigFile config) {
      impactGain081 = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio081", "ImpactGainMultiplier", 1.75f, new BepInEx.Configuration.ConfigDescription("Linear owned-emitter output-bus gain multiplier on AcridImpactVolume and SacrificeImpactVolume only. Default .8 -> 1.4 and .45 -> .7875 (+4.86 dB amplitude equivalent). Range 0-2; once per cast. Audition native bus mix for clipping.", new BepInEx.Configuration.AcceptableValueRange<float>(0f, 2f)));
      nativeSwing = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio0723", "HarvesterNativeSwing", true, "Include the separately verified SlashStormProjectile/BigSlashProjectile native Primary_Swing event during windup. This missing source complements the ghost loop; whistle identity must be auditioned. False restores the v0722 event selection.");
      swingLayerVolume = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio0723", "HarvesterNativeSwingVolume", .45f, new BepInEx.Configuration.ConfigDescription("Independent owned-emitter gain for the native Swing source. Native pitch, routing and Wwise mix are unchanged.", new BepInEx.Configuration.AcceptableValueRange<float>(0, 1)));
      enabled = AcolyteRebalance.SettingsConfig.Hidden.Bind<bool>("ClawAudio060", "Enabled", true, "Native Harvester M1 startup and Acolyte M1 active swipe. Accepted enemy hits add the native Acrid impact event.");
      windup = AcolyteRebalance.SettingsConfig.Hidden.Bind<WindupSound>("ClawAudio061", "Windup", WindupSound.HarvesterPrimary, new BepInEx.Configuration.ConfigDescription("HarvesterPrimary (default), Sacrifice (v060 fallback), or Off. HarvesterPrimary optionally layers the verified projectile loop through ClawAudio071."));
      swipe = AcolyteRebalance.SettingsConfig.Hidden.Bind<SwipeSound>("ClawAudio061", "Swipe", SwipeSound.AcolytePrimary, new BepInEx.Configuration.ConfigDescription("AcolytePrimary (default), AcridAirSlash (v060 comparison), or Off. Impact audio is separate and requires accepted damage."));
      castVolume = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio060", "CastVolume", .65f, new BepInEx.Configuration.ConfigDescription("Direct-output gain on an owned emitter only; 0 mutes. Native bus mix/reverb still applies.", new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1f)));
      swipeVolume = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio060", "SwipeVolume", .8f, new BepInEx.Configuration.ConfigDescription("Direct-output gain on an owned emitter only; 0 mutes. No native character volume is changed.", new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1f)));
      projectileLayer = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio071", "HarvesterProjectileLayer", true, "Native Harvester projectile loop alongside Harvester windup only. Stops at the configured source time or interruption; no projectile is created.");
      projectileStopSeconds = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio072", "HarvesterProjectileStopSeconds", .8f, new BepInEx.Configuration.ConfigDescription("Source seconds before stopping the native loop. Bank has a 300 ms fade-in; v071 stopped at .55 s. Range .55-.9; interruption always stops immediately.", new BepInEx.Configuration.AcceptableValueRange<float>(.55f, .9f)));
      projectileGain = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio072", "HarvesterProjectileGainMultiplier", 1.5f, new BepInEx.Configuration.ConfigDescription("Multiplies existing HarvesterProjectileVolume (default .3 becomes .45), capped at 1. Set 1 with stop .55 for v071 comparison. Native pitch/mix unchanged; audition required.", new BepInEx.Configuration.AcceptableValueRange<float>(0f, 2f)));
      projectileVolume = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio071", "HarvesterProjectileVolume", .3f, new BepInEx.Configuration.ConfigDescription("Owned startup emitter gain. Verify pitch match in-game.", new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1f)));
      acridVolume = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio071", "AcridImpactVolume", .8f, new BepInEx.Configuration.ConfigDescription("First accepted target per cast; synchronized with Sacrifice on separate owned emitters.", new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1f)));
      sacrificeVolume = AcolyteRebalance.SettingsConfig.Hidden.Bind("ClawAudio071", "SacrificeImpactVolume", .45f, new BepInEx.Configuration.ConfigDescription("Native Sacrifice Crush hit, once per cast. 0 mutes this layer.", new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1f)));
    }
    /// <summary>
    /// Returns null when audio is disabled and throws when Wwise is not initialized, so callers
    /// must handle both. Each enum maps to one native event name, or to null for Off. A null event
    /// never gets an emitter.
    /// </summary>
    public ClawAudio Create(Transform body, Action<string> warning, Action<string> diagnostic = null) {
      if (!enabled.Value) { diagnostic?.Invoke("AUDIO_DISABLED config=ClawAudio060.Enabled"); return null; }
      if (!AkSoundEngine.IsInitialized()) throw new InvalidOperationException("Wwise is not initialized; contextual audio skipped");
      string cast = windup.Value == WindupSound.Off ? null : windup.Value == WindupSound.Sacrifice ? FallbackCastEvent : CastEvent, swing = swipe.Value == SwipeSound.Off ? null : swipe.Value == SwipeSound.AcridAirSlash ? FallbackSwipeEvent : SwipeEvent;
      // The Harvester windup needs the DLC4_Champions bank, and the Sacrifice fallback needs
      // DLC4_Acolyte.
      if (cast != null) Acquire(cast == CastEvent ? "DLC4_Champions" : "DLC4_Acolyte", diagnostic);
      if (swing != null) Acquire(swing == SwipeEvent ? "DLC4_Acolyte" : "char_Croco", diagnostic);
      // These two banks are always requested because the Acrid and Sacrifice impact events come
      // from them, whatever the windup and swipe choices.
      Acquire("char_Croco", diagnostic); Acquire("DLC4_Acolyte", diagnostic);
      // The projectile loop and the native swing layer are only used with the Harvester windup. In
      // every other case their volume is 0, so ClawAudio creates no emitter for them.
      bool projectile = projectileLayer.Value && cast == CastEvent;
      // The projectile volume is the product of volume and gain, capped at 1. Defaults give .3 ×
      // 1.5 = .45, and the highest values give 1 × 2, which is capped to 1.
      return new ClawAudio(body, ClawVfx.Bound(castVolume.Value, .65f, 0f, 1f), ClawVfx.Bound(swipeVolume.Value, .8f, 0, 1), warning, cast, swing, projectile ? Mathf.Clamp01(ClawVfx.Bound(projectileVolume.Value, 0.3f, 0f, 1f) * ClawVfx.Bound(projectileGain.Value, 1.5f, 0f, 2f)) : 0f, ImpactGain(ClawVfx.Bound(acridVolume.Value, 0.8f, 0f, 1f), impactGain081.Value), ImpactGain(ClawVfx.Bound(sacrificeVolume.Value, 0.45f, 0f, 1f), impactGain081.Value), ClawVfx.Bound(projectileStopSeconds.Value, .8f, .55f, .9f), diagnostic, nativeSwing.Value && cast == CastEvent ? ClawVfx.Bound(swingLayerVolume.Value, 0.45f, 0f, 1f) : 0f);
    }
    /// <summary>
    /// Does nothing when Wwise is not initialized, unlike Create, which throws.
    /// </summary>
    public void Require(string name, Action<string> diagnostic) { if (AkSoundEngine.IsInitialized()) Acquire(name, diagnostic); }
    /// <summary>
    /// Each bank name is loaded at most once per NativeAudio. Later requests only return early.
    /// </summary>
    void Acquire(string name, Action<string> diagnostic) { if (banks.Contains(name)) return; AkBankManager.LoadBank(name, false, false); banks.Add(name); diagnostic?.Invoke("AUDIO_BANK referenceRequested=" + name + " syncManager=true nativeLoadResult=seeWwiseLog"); }
    /// <summary>
    /// Unlike the other volumes, the result can go above 1. For example .8 × 1.75 = 1.4, .45 × 1.75
    /// = .7875, and the highest is 1 × 2 = 2.
    /// </summary>
    public static float ImpactGain(float basis, float multiplier) { return ClawVfx.Bound(basis, 0f, 0f, 1f) * ClawVfx.Bound(multiplier, 1.75f, 0f, 2f); }
    /// <summary>
    /// Releases every live tail, including tails started by other instances, before the banks their
    /// sounds depend on are unloaded.
    /// </summary>
    public void Dispose() { ImpactAudioTail.Clear(); foreach (string b in banks) AkBankManager.UnloadBank(b); banks.Clear(); }
    readonly BepInEx.Configuration.ConfigEntry<bool> enabled;
    readonly BepInEx.Configuration.ConfigEntry<float> castVolume, swipeVolume, projectileVolume, acridVolume, sacrificeVolume, projectileStopSeconds, projectileGain, impactGain081, swingLayerVolume;
    readonly BepInEx.Configuration.ConfigEntry<bool> projectileLayer, nativeSwing;
    readonly BepInEx.Configuration.ConfigEntry<WindupSound> windup;
    readonly BepInEx.Configuration.ConfigEntry<SwipeSound> swipe;
    /// <summary>
    /// ClawAudio repeats several of these names as string literals, so renaming a constant here
    /// does not change ClawAudio's own comparisons.
    /// </summary>
    public const string CastEvent = "Play_Champ_Reaper_Primary_Windup", SwipeEvent = "Play_Char_Acolyte_BladeSliceLeft", FallbackCastEvent = "Play_acolyte_Sacrifice_Windup", FallbackSwipeEvent = "Play_acrid_m1_slash", HarvesterSwingEvent = "Play_Champ_Reaper_Primary_Swing", ProjectileEvent = "Play_Champ_Reaper_Primary_Projectile", ProjectileStopEvent = "Stop_Champ_Reaper_Primary_Projectile", AcridHitEvent = "Play_acrid_m1_hit", SacrificeHitEvent = "Play_acolyte_Sacrifice_Crush";
    readonly HashSet<string> banks = new HashSet<string>();
  }

  /// <summary>
  /// One cast's audio. Channels are fixed: 0 windup, 1 swipe, 2 projectile loop, 3 Acrid hit, 4
  /// Sacrifice hit, 5 Harvester swing. Each channel has at most one owned emitter and one Wwise
  /// playing ID, and 0 means nothing is playing.
  /// </summary>
  public sealed class ClawAudio : IDisposable {
    public ClawAudio(Transform body, float castVolume, float swipeVolume, Action<string> warning, string castEvent = "Play_Champ_Reaper_Primary_Windup", string swipeEvent = "Play_Char_Acolyte_BladeSliceLeft", float projectileVolume = 0f, float acridVolume = .8f, float sacrificeVolume = .45f, float projectileStopSeconds = .8f, Action<string> diagnostic = null, float harvesterSwingVolume = .45f) {
      created = Time.unscaledTime; this.diagnostic = diagnostic;
      volumes = new[] { castVolume, swipeVolume, projectileVolume, acridVolume, sacrificeVolume, harvesterSwingVolume };
      this.warning = warning; this.swipeEvent = swipeEvent; this.projectileStopSeconds = ClawVfx.Bound(projectileStopSeconds, .8f, .55f, .9f);
      // An emitter exists only when its channel's volume is above zero and, for channels 0 and 1,
      // when the channel has an event. Emitters are children of the body, so they follow it.
      // forceUpdateEveryFrame keeps their Wwise position current.
      try { for (int i = 0; i < emitters.Length; i++) if (!(volumes[i] <= 0) && (i != 0 || castEvent != null) && (i != 1 || swipeEvent != null)) { var g = new GameObject("ACS owned audio channel " + i); emitters[i] = g; g.transform.SetParent(body, false); g.AddComponent<AkGameObj>().forceUpdateEveryFrame = true; }
        // Startup events are posted only when cues.Cast() returns true.
        if (cues.Cast()) {
          if (castEvent != null) Play(0, castEvent);
          if (projectileVolume > 0f) Play(2, "Play_Champ_Reaper_Primary_Projectile");
          // The swing layer is posted only alongside the Harvester windup. The Sacrifice fallback
          // never gets it.
          if (harvesterSwingVolume > 0f && castEvent == "Play_Champ_Reaper_Primary_Windup") Play(5, "Play_Champ_Reaper_Primary_Swing");
        }
      } catch { Dispose(); throw; }
    }
    /// <summary>
    /// Posts one event on a channel's emitter. A missing emitter, a rejected registration, or no
    /// active listener each only log and return, and the event is not retried later.
    /// </summary>
    void Play(int channel, string eventName) {
      GameObject e = emitters[channel]; if (!e) { diagnostic?.Invoke("AUDIO_SKIP event=" + eventName + " channel=" + channel + " gain=" + volumes[channel] + " hostMissingOrMuted=true"); return; }
      AKRESULT register = e.GetComponent<AkGameObj>().Register();
      if (register != AKRESULT.AK_Success) { diagnostic?.Invoke("AUDIO_REGISTER_REJECT event=" + eventName + " result=" + register); return; }
      int n = 0;
      // The channel's gain is set as output-bus volume per active listener. A failed gain call
      // throws: Impact catches it, while the constructor disposes and rethrows.
      foreach (AkAudioListener l in AkAudioListener.DefaultListeners.ListenerList) if (l && l.isActiveAndEnabled) { AKRESULT gain = AkSoundEngine.SetGameObjectOutputBusVolume(e, l.gameObject, volumes[channel]); if (gain != AKRESULT.AK_Success) throw new InvalidOperationException("Owned emitter gain failed: " + gain); n++; }
      if (n == 0) { diagnostic?.Invoke("AUDIO_SKIP event=" + eventName + " listeners=0"); warning?.Invoke("No active Wwise listener; " + eventName + " skipped"); return; }
      // The emitter position is pushed to Wwise before posting, so the first frame of sound plays
      // from the right spot.
      e.GetComponent<AkGameObj>().SetPosition(); playing[channel] = RoR2.Util.PlaySound(eventName, e);
      diagnostic?.Invoke("AUDIO_POST event=" + eventName + " eventId=" + AkSoundEngine.GetIDFromString(eventName) + " playingId=" + playing[channel] + " register=" + register + " host=" + e.GetInstanceID() + " age=" + (Time.unscaledTime - created) + " position=" + e.transform.position + " listeners=" + n + " gain=" + volumes[channel] + " audible=unverified");
      if (playing[channel] == 0) warning?.Invoke("Native audio event unavailable: " + eventName + " (not retried)");
    }
    /// <summary>
    /// Called each frame with the cast progress. It stops the loop once and fires the swipe when
    /// cues.Swipe reports the exported frame window.
    /// </summary>
    public void Tick(float progress) {
      if (disposed) return;
      var timing = SwipeTiming.ExportedFrames;
      // The loop stops when progress × 59/60 reaches the stop time. With the default .8, that is
      // at a progress of about .8136.
      if (progress * (59f / 60f) >= projectileStopSeconds) StopProjectile();
      if (cues.Swipe(progress, timing.Start, timing.End) && swipeEvent != null) Play(1, swipeEvent);
    }
    /// <summary>
    /// Only the first call per cast has any effect. Emitters 3 and 4 are detached and moved to the
    /// contact point, so the hit sounds stay where the hit landed.
    /// </summary>
    public void Impact(Vector3 contact) {
      if (disposed || impacted) return; impacted = true; impactAt = Time.unscaledTime;
      for (int i = 3; i < 5; i++) if (emitters[i]) { emitters[i].transform.SetParent(null, true); emitters[i].transform.position = contact; }
      // Each hit layer has its own try, so a failure on one does not stop the other from playing.
      try { Play(3, NativeAudio.AcridHitEvent); } catch (Exception e) { warning?.Invoke("Acrid impact dispatch failed: " + e.Message); }
      try { Play(4, NativeAudio.SacrificeHitEvent); } catch (Exception e) { warning?.Invoke("Sacrifice impact dispatch failed: " + e.Message); }
    }
    /// <summary>
    /// Ends the cast. Hit sounds that are still playing are moved to ImpactAudioTail objects, and
    /// Dispose then stops everything else.
    /// </summary>
    public void Complete(bool natural = false) {
      if (disposed) return;
      if (impacted) for (int i = 3; i < 5; i++) if (emitters[i] && playing[i] != 0) {
        GameObject e = emitters[i]; e.transform.SetParent(null, true);
        // A tail lives until 1.8 s after the impact. Completing .5 s after the hit gives 1.3 s;
        // after 1.8 s it gives 0, and the tail is released on its next frame.
        e.AddComponent<ImpactAudioTail>().Begin(playing[i], Mathf.Max(0f, 1.8f - (Time.unscaledTime - impactAt)), diagnostic);
        // Clearing the slot keeps Dispose from stopping or destroying a sound that now belongs to
        // the tail.
        emitters[i] = null; playing[i] = 0;
      }
      // Only a natural completion lets the Harvester swing keep playing, up to 2.8 s after this
      // object was created. An interrupted cast stops it in Dispose.
      if (natural && emitters[5] && playing[5] != 0) { GameObject e = emitters[5]; e.transform.SetParent(null, true); e.AddComponent<ImpactAudioTail>().Begin(playing[5], Mathf.Max(0f, 2.8f - (Time.unscaledTime - created)), diagnostic); emitters[5] = null; playing[5] = 0; }
      Dispose();
    }
    /// <summary>
    /// Runs at most once, from Tick or from Dispose.
    /// </summary>
    void StopProjectile() { if (projectileStopped) return; projectileStopped = true; if (playing[2] != 0 && AkSoundEngine.IsInitialized()) { diagnostic?.Invoke("AUDIO_STOP projectile playingId=" + playing[2] + " hostAge=" + (Time.unscaledTime - created) + " sourceStop=" + projectileStopSeconds); AkSoundEngine.StopPlayingID(playing[2]); playing[2] = 0; } }
    public void Dispose() {
      // Closes the cues and stops the loop before releasing the remaining channels.
      if (disposed) return; disposed = true; cues.Close(); diagnostic?.Invoke("AUDIO_HOST_RELEASE castAge=" + (Time.unscaledTime - created) + " acceptedHit=" + impacted); StopProjectile();
      for (int i = 0; i < emitters.Length; i++) {
        // Stops whatever each remaining channel is still playing, then destroys its emitter.
        if (playing[i] != 0 && AkSoundEngine.IsInitialized()) AkSoundEngine.StopPlayingID(playing[i]);
        if (emitters[i]) { emitters[i].SetActive(false); UnityEngine.Object.Destroy(emitters[i]); }
        playing[i] = 0;
      }
    }
    readonly float[] volumes;
    readonly Action<string> warning;
    readonly Action<string> diagnostic;
    readonly float created;
    readonly string swipeEvent;
    readonly float projectileStopSeconds;
    bool disposed, impacted, projectileStopped; float impactAt;
    readonly AudioCues cues = new AudioCues();
    readonly GameObject[] emitters = new GameObject[6];
    readonly uint[] playing = new uint[6];
  }

  /// <summary>
  /// Keeps one detached emitter and its playing sound alive until a set time on the unscaled clock,
  /// then stops the sound and destroys the object. Live tails are kept in a static set so Clear can
  /// reach every one of them.
  /// </summary>
  public sealed class ImpactAudioTail : MonoBehaviour {
    uint playing; float expires; Action<string> diagnostic;
    public void Begin(uint id, float remaining, Action<string> log = null) { playing = id; expires = Time.unscaledTime + remaining; diagnostic = log; owned.Add(this); diagnostic?.Invoke("AUDIO_TAIL host=" + gameObject.GetInstanceID() + " playingId=" + id + " remaining=" + remaining + " position=" + transform.position); }
    void Update() { if (Time.unscaledTime >= expires) Release(); }
    /// <summary>
    /// Stops the sound first, then removes the tail from the set and destroys its host object.
    /// </summary>
    void Release() { diagnostic?.Invoke("AUDIO_TAIL_RELEASE host=" + gameObject.GetInstanceID() + " playingId=" + playing); Stop(); owned.Remove(this); gameObject.SetActive(false); UnityEngine.Object.Destroy(gameObject); }
    void Stop() { if (playing != 0 && AkSoundEngine.IsInitialized()) AkSoundEngine.StopPlayingID(playing); playing = 0; }
    /// <summary>
    /// Covers a host destroyed by other means, such as a scene unload, so the sound is stopped and
    /// the set holds no dead entries.
    /// </summary>
    void OnDestroy() { Stop(); owned.Remove(this); }
    /// <summary>
    /// Loops over a copy because Release removes entries from owned while the loop runs.
    /// </summary>
    public static void Clear() { foreach (ImpactAudioTail tail in new List<ImpactAudioTail>(owned)) if (tail) tail.Release(); owned.Clear(); }
    static readonly HashSet<ImpactAudioTail> owned = new HashSet<ImpactAudioTail>();
  }
}
