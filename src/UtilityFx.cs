/*
 * Plays the sounds and effects for one use of a two-kind utility ability, and holds the timing,
 * input and physics helpers that go with it. A Sprint use is a lunge with a stab and a sweep, and
 * a Jump use is a vortex. A caller builds one UtilityFx per use, calls Enter once, calls Tick with
 * the elapsed seconds, may call LungeArrival, and ends with Dispose. Tick checks UtilityFrames
 * windows, which come from 1-based animation frames at 60 fps, and shares those windows with
 * UtilityInputs, which buffers button presses and picks a cancel. The static classes turn raw or
 * configured numbers into bounded launch velocities, knockback scales, hitbox extents and effect
 * settings, replacing NaN or infinite input with defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using HG;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using AcolyteAnimationTest;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using Logger = BepInEx.Logging.Logger;

namespace AcolyteAnimationTest
{
    /// <summary>
    /// One instance serves one use of the ability. Its flags make each one-shot sound or effect
    /// fire at most once, and after Dispose every public entry point returns early.
    /// </summary>
    public sealed class UtilityFx : IDisposable
    {
        private readonly CharacterBody body;
        private readonly UtilityTuning t;
        private readonly UtilityKind kind;
        private readonly UtilityFrames frames;
        private readonly UtilityFxSettings cfg;
        private readonly Action<string> log;
        /// <summary>
        /// Each flag is set before its Safe call, so an effect that throws is logged once and not
        /// retried on every tick.
        /// </summary>
        private bool stabSound, stabSlashShown, sweepShown, catchShown;
        /// <summary>
        /// trailTried allows only one attempt to create the trail, even when the prefab is missing.
        /// bladeLooked caches the blade bone search, including a failed one.
        /// </summary>
        private bool trailTried, bladeLooked, disposed;
        /// <summary>
        /// Filled once by BladeTip. Any of these stays null when its bone is absent.
        /// </summary>
        private Transform spear, tipTop, tipBottom;
        private GameObject trail;
        /// <summary>
        /// Non-null only when the trail came from the effect pool. EndTrail uses it to choose
        /// between returning the trail to the pool and destroying it.
        /// </summary>
        private EffectManagerHelper trailHelper;
        private bool arrivalPlayed;

        public UtilityFx(CharacterBody body, UtilityTuning tuning, UtilityKind kind, UtilityFxSettings settings, Action<string> log)
        {
            this.body = body;
            this.t = tuning;
            this.kind = kind;
            this.frames = UtilityFrames.For(kind);
            this.log = log;
            // Null settings become defaults, and every value is then bounded, so VortexScale 25
            // becomes 10 and NaN becomes 1.75. A NaN SlashTilt is swapped for DefaultSlashTilt (0)
            // before Spin, because Spin would turn NaN into DefaultSlashSpin (90). JavelinSounds
            // is copied as is.
            var s = settings ?? new UtilityFxSettings();
            this.cfg = new UtilityFxSettings
            {
                VortexScale = UtilityFxScale.Clamp(s.VortexScale, UtilityFxScale.DefaultVortex),
                BodyWidth = UtilityFxScale.Clamp(s.BodyWidth, UtilityFxScale.DefaultBodyWidth),
                BodyLength = UtilityFxScale.Clamp(s.BodyLength, UtilityFxScale.DefaultBodyLength),
                SlashSpin = UtilityFxScale.Spin(s.SlashSpin),
                SlashHeight = UtilityFxScale.Height(s.SlashHeight),
                StabSlash = UtilityFxScale.Clamp(s.StabSlash, UtilityFxScale.DefaultStabSlash),
                SlashTilt = UtilityFxScale.Spin(float.IsNaN(s.SlashTilt) ? UtilityFxScale.DefaultSlashTilt : s.SlashTilt),
                JavelinSounds = s.JavelinSounds
            };
        }

        /// <summary>
        /// The Unity bool checks also treat destroyed objects as missing, so this returns null once
        /// the body or its model locator is gone.
        /// </summary>
        private Transform Model()
        {
            return body && body.modelLocator ? body.modelLocator.modelTransform : null;
        }

        /// <summary>
        /// index stays -1 when the name is empty, there is no ChildLocator, or the name is not
        /// found. SpawnAt reads -1 as "do not attach the effect to a child".
        /// </summary>
        private Transform Child(string name, out int index)
        {
            index = -1;
            if (string.IsNullOrEmpty(name)) return null;
            Transform model = Model();
            var loc = model ? model.GetComponent<ChildLocator>() : null;
            if (!loc) return null;
            index = loc.FindChildIndex(name);
            return index < 0 ? null : loc.FindChild(index);
        }

        /// <summary>
        /// Catches any exception from one effect step and logs its type and message, so a missing
        /// asset does not stop the ability's logic.
        /// </summary>
        private void Safe(Action a, string what)
        {
            try { a(); }
            catch (Exception e) { log?.Invoke("UTILITY_FX " + what + " unavailable: " + e.GetType().Name + " " + e.Message); }
        }

        private void Sound(string name)
        {
            if (!string.IsNullOrEmpty(name) && body) Util.PlaySound(name, body.gameObject);
        }

        /// <summary>
        /// Movement input wins when its squared length exceeds 0.0001 (length above 0.01).
        /// Otherwise the character or transform forward is used. The result is not normalized, so
        /// callers pass it through QuaternionSafeLookRotation.
        /// </summary>
        private Vector3 Facing()
        {
            var move = body.inputBank ? body.inputBank.moveVector : Vector3.zero;
            if (move.sqrMagnitude > 0.0001f) return move;
            return body.characterDirection ? body.characterDirection.forward : body.transform.forward;
        }

        /// <summary>
        /// Flattens forward onto the ground plane. When forward is nearly vertical there is no
        /// usable horizontal part, so it falls back to world forward.
        /// </summary>
        private Vector3 Ahead()
        {
            var f = Vector3.ProjectOnPlane(body.characterDirection ? body.characterDirection.forward : body.transform.forward, Vector3.up);
            return f.sqrMagnitude > 0.0001f ? f.normalized : Vector3.forward;
        }

        /// <summary>
        /// Jump plays only the vortex enter sound. Sprint spawns the hop effect at the feet, facing
        /// the move direction, and the swing muzzle flash, each in its own Safe so one failure does
        /// not skip the other.
        /// </summary>
        public void Enter()
        {
            if (disposed || !body) return;
            if (kind == UtilityKind.Jump)
            {
                Safe(delegate { Sound(t.CatchEnterSound); }, "Vortex enter sound");
                return;
            }
            Safe(delegate
            {
                if (t.SprintHop)
                    EffectManager.SpawnEffect(t.SprintHop, new EffectData { origin = body.footPosition, rotation = Util.QuaternionSafeLookRotation(Facing()) }, false);
            }, "Lunge hop VFX");
            Safe(delegate
            {
                if (t.SprintSwing)
                    EffectManager.SimpleMuzzleFlash(t.SprintSwing, body.gameObject, t.SprintSwingMuzzle, false);
            }, "Lunge cast swing VFX");
        }

        /// <summary>
        /// age is in seconds since the ability began. Windows are half-open, so with the Sprint map
        /// the stab runs for ages 0.25 to under 0.333 (frames 16 to 20). A one-shot fires only if
        /// some Tick age falls inside its window.
        /// </summary>
        public void Tick(float age)
        {
            if (disposed || !body) return;
            if (kind == UtilityKind.Jump)
            {
                if (!catchShown && frames.Active(0, age))
                {
                    catchShown = true;
                    // When CatchAttackSound is empty, the ordinary AttackSound is used instead.
                    Safe(delegate { Sound(string.IsNullOrEmpty(t.CatchAttackSound) ? t.AttackSound : t.CatchAttackSound); }, "Vortex sound");
                    if (cfg.JavelinSounds)
                    {
                        Safe(delegate { Sound(t.JavelinCatchSound); }, "Vortex Javelin arrival sound");
                        Safe(delegate { Sound("Play_DLC4_Char_Acolyte_Javelin_Explode"); }, "Vortex Javelin explosion sound");
                    }
                    // Spawned at the CatchMuzzle child and scaled by the clamped VortexScale
                    // (default 1.75).
                    Safe(delegate { SpawnScaled(t.CatchSwing, t.CatchMuzzle, cfg.VortexScale); }, "Vortex VFX");
                }
                return;
            }
            // Runs every tick of the stab so the trail keeps following the current facing, while
            // the sound and the blade-tip slash play only once.
            if (frames.Active(0, age))
            {
                if (!stabSound)
                {
                    stabSound = true;
                    Safe(delegate { Sound(t.AttackSound); }, "Lunge stab sound");
                }
                if (!stabSlashShown)
                {
                    stabSlashShown = true;
                    Safe(StabSlash, "Lunge stab slash VFX");
                }
                Safe(UpdateBodyVfx, "Lunge stab VFX");
            }
            else if (trail)
            {
                Safe(EndTrail, "Lunge stab VFX end");
            }
            // The sweep is checked on its own, so it still plays when the stab window was never
            // sampled.
            if (!sweepShown && frames.Active(1, age))
            {
                sweepShown = true;
                Safe(delegate { Sound(t.AttackSound); }, "Lunge sweep sound");
                Safe(OverheadSlash, "Lunge M1 slash VFX");
            }
        }

        /// <summary>
        /// LookRotation(up, ahead) points the effect's forward straight up with its up along the
        /// facing. SlashSpin (default 90) then turns it about its own forward axis, and SlashTilt
        /// rolls the result about the horizontal facing. The effect sits SlashHeight (default 0.6)
        /// above the core position.
        /// </summary>
        private void OverheadSlash()
        {
            var prefab = t.M1Swing;
            if (!prefab) return;
            var ahead = Ahead();
            Quaternion rot = Quaternion.AngleAxis(cfg.SlashTilt, ahead) * (Quaternion.LookRotation(Vector3.up, ahead) * Quaternion.AngleAxis(cfg.SlashSpin, Vector3.forward));
            EffectManager.SpawnEffect(prefab, new EffectData { origin = body.corePosition + Vector3.up * cfg.SlashHeight, rotation = rot }, false);
        }

        /// <summary>
        /// A depth-first search in pre-order, root included, that returns the first transform whose
        /// name matches exactly.
        /// </summary>
        private static Transform Find(Transform root, string name)
        {
            if (!root) return null;
            if (root.name == name) return root;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform hit = Find(root.GetChild(i), name);
                if (hit) return hit;
            }
            return null;
        }

        /// <summary>
        /// best is shared by reference across the whole recursion, so a match replaces the current
        /// one only if it is strictly deeper. The result is the first node, in pre-order, at the
        /// greatest matching depth, skipping names that end in "_end". For a chain p_00, p_01,
        /// p_end, the search returns p_01.
        /// </summary>
        private static Transform Deepest(Transform root, string prefix, int depth, ref int best)
        {
            Transform found = null;
            if (!root) return null;
            if (root.name.StartsWith(prefix, StringComparison.Ordinal) && !root.name.EndsWith("_end", StringComparison.Ordinal) && depth > best)
            {
                best = depth;
                found = root;
            }
            for (int i = 0; i < root.childCount; i++)
            {
                Transform hit = Deepest(root.GetChild(i), prefix, depth + 1, ref best);
                if (hit) found = hit;
            }
            return found;
        }

        /// <summary>
        /// Of the two blade ends, this picks the one that reaches further forward from the spear
        /// bone along the facing. It falls back to the top end alone, and then to a point 1.5 units
        /// ahead of the core when no tip bone exists.
        /// </summary>
        private Vector3 BladeTip()
        {
            if (!bladeLooked)
            {
                bladeLooked = true;
                spear = Find(Model(), "spear_M_00");
                int top = -1, bottom = -1;
                tipTop = Deepest(spear, "weapon_top_M", 0, ref top);
                tipBottom = Deepest(spear, "weapon_bot_M", 0, ref bottom);
                if (!spear)
                    log?.Invoke("UTILITY_FX Lunge: blade bone spear_M_00 not found; stab slash goes in front of her");
            }
            var ahead = Ahead();
            Vector3 root = spear ? spear.position : body.corePosition;
            Transform tip = tipTop;
            if (tipTop && tipBottom && Vector3.Dot(tipBottom.position - root, ahead) > Vector3.Dot(tipTop.position - root, ahead))
                tip = tipBottom;
            return tip ? tip.position : body.corePosition + ahead * 1.5f;
        }

        /// <summary>
        /// Reuses the M1Swing prefab at the blade tip, facing ahead and scaled by StabSlash
        /// (default 0.5). Index -1 leaves the effect unattached, so it stays where it spawned.
        /// </summary>
        private void StabSlash()
        {
            var prefab = t.M1Swing;
            if (!prefab) return;
            var pos = BladeTip();
            var rot = Quaternion.LookRotation(Ahead(), Vector3.up);
            SpawnAt(prefab, pos, rot, cfg.StabSlash, null, -1);
        }

        /// <summary>
        /// When the muzzle child is missing, the body's own transform gives the position and
        /// rotation. The child index is passed on so the effect data references that child.
        /// </summary>
        private void SpawnScaled(GameObject prefab, string muzzleName, float scale)
        {
            if (!prefab) return;
            int index;
            Transform muzzle = Child(muzzleName, out index);
            if (!muzzle) muzzle = body.transform;
            SpawnAt(prefab, muzzle.position, muzzle.rotation, scale, muzzleName, index);
        }

        /// <summary>
        /// Static, so it is shared by all instances. Each prefab name is logged once for as long as
        /// this set lives.
        /// </summary>
        private static readonly HashSet<string> scaleLogged = new HashSet<string>();

        /// <summary>
        /// If the prefab's EffectComponent applies scale, the effect goes through EffectManager
        /// with the scale in its data. Otherwise a copy is instantiated only in this process, given
        /// the same data, has the prefab's local scale multiplied, and is destroyed after 5
        /// seconds.
        /// </summary>
        private void SpawnAt(GameObject prefab, Vector3 position, Quaternion rotation, float scale, string muzzleName, int index)
        {
            var data = new EffectData { origin = position, rotation = rotation, scale = scale };
            if (index >= 0) data.SetChildLocatorTransformReference(body.gameObject, index);
            var component = prefab.GetComponent<EffectComponent>();
            bool appliesScale = component && component.applyScale;
            if (scaleLogged.Add(prefab.name))
                log?.Invoke("UTILITY_FX " + prefab.name + " at " + (muzzleName ?? "position") + " x" + scale.ToString() + (appliesScale ? " (EffectData scale)" : " (scaled copy: prefab ignores EffectData scale)"));
            if (appliesScale)
            {
                EffectManager.SpawnEffect(prefab, data, false);
                return;
            }
            var instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
            var comp = instance.GetComponent<EffectComponent>();
            if (comp) comp.effectData = data;
            instance.transform.localScale = prefab.transform.localScale * scale;
            UnityEngine.Object.Destroy(instance, 5f);
        }

        /// <summary>
        /// The first call builds the DashLoop trail under the "Base" child, falling back to the
        /// model and then the body, from the pool when EffectManager asks for that. Its local scale
        /// is (BodyWidth, BodyWidth, BodyLength), by default (0.3, 0.3, 0.15). Each call then
        /// re-aims its world rotation at the current facing.
        /// </summary>
        private void UpdateBodyVfx()
        {
            if (!trail && !trailTried)
            {
                trailTried = true;
                var prefab = t.DashLoop;
                if (!prefab) return;
                int baseIndex;
                Transform model = Child("Base", out baseIndex);
                if (!model) { Transform m = Model(); model = m ? m : body.transform; }
                if (EffectManager.ShouldUsePooledEffect(prefab))
                {
                    trailHelper = EffectManager.GetAndActivatePooledEffect(prefab, model, true);
                    trail = trailHelper ? trailHelper.gameObject : null;
                }
                else
                {
                    trail = UnityEngine.Object.Instantiate(prefab, model);
                }
                if (trail)
                {
                    trail.transform.localPosition = Vector3.zero;
                    trail.transform.localScale = new Vector3(cfg.BodyWidth, cfg.BodyWidth, cfg.BodyLength);
                }
            }
            if (trail) trail.transform.rotation = Util.QuaternionSafeLookRotation(Facing());
        }

        /// <summary>
        /// Clearing both fields makes later calls do nothing. Tick and Dispose can both reach this.
        /// </summary>
        private void EndTrail()
        {
            if (trailHelper) EffectManager.ReturnToPoolOrDestroyInstance(trailHelper, ref trail);
            else if (trail) UnityEngine.Object.Destroy(trail);
            trailHelper = null;
            trail = null;
        }

        /// <summary>
        /// Sprint only, and at most once per instance. When CatchAttackSound is empty,
        /// CatchEnterSound plays instead.
        /// </summary>
        public void LungeArrival()
        {
            if (arrivalPlayed || disposed || kind != UtilityKind.Sprint) return;
            arrivalPlayed = true;
            Safe(delegate { Sound(string.IsNullOrEmpty(t.CatchAttackSound) ? t.CatchEnterSound : t.CatchAttackSound); },
                "Lunge Blade Sling arrival sound");
        }

        /// <summary>
        /// Can be called more than once. The trail cleanup has its own catch, so a failure there is
        /// logged and Dispose still returns normally.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            try { EndTrail(); }
            catch (Exception e) { log?.Invoke("UTILITY_FX cleanup: " + e.Message); }
        }
    }

    /// <summary>
    /// Frames are 1-based at 60 fps. FrameStart(16) = 15/60 = 0.25 s, and Frame(0.25) = 16, its
    /// inverse. The Active checks include the start and exclude the end.
    /// </summary>
    public static class UtilityTiming
    {
        public const float Fps = 60f;
        public const float Frames = 56f;
        public static float FrameStart(float frame)
        {
            return (frame - 1f) / Fps;
        }
        public static float Frame(float seconds)
        {
            return seconds * Fps + 1f;
        }
        public static bool StabActive(float t) { return t >= StabStart && t < StabEnd; }
        public static bool SweepActive(float t) { return t >= SweepStart && t < SweepEnd; }
        public static bool Buffered(float t) { return t < BufferEnd; }
        /// <summary>
        /// Frame 56 gives 55/60 ≈ 0.917 s, and End (frame 44) gives 43/60 ≈ 0.717 s. The Sprint
        /// frame map uses End, not Duration, as its length.
        /// </summary>
        public static readonly float Duration = FrameStart(Frames);
        public static readonly float End = FrameStart(44f);
        public static readonly float StabStart = FrameStart(16f);
        public static readonly float StabEnd = FrameStart(21f);
        public static readonly float SweepStart = FrameStart(25f);
        public static readonly float SweepEnd = FrameStart(30f);
        /// <summary>
        /// Matches StabEnd (frame 21, 0.333 s), so presses are buffered until the stab window
        /// closes.
        /// </summary>
        public static readonly float BufferEnd = FrameStart(21f);
        /// <summary>
        /// EarlySacrificeCancel is frame 22 (0.35 s) and Cancel is frame 32 (31/60 ≈ 0.517 s).
        /// </summary>
        public static readonly float EarlySacrificeCancel = FrameStart(22f);
        public static readonly float Cancel = FrameStart(32f);
        /// <summary>
        /// Static initializers run in text order, so this copies Cancel only because it comes after
        /// Cancel. Placed above Cancel, it would read 0.
        /// </summary>
        public static readonly float StallEnd = Cancel;
    }

    /// <summary>
    /// One frame map per ability. Seconds are exactly (frame - 1) / 60.
    /// </summary>
    public sealed class UtilityFrames
    {
        public readonly UtilityKind Kind;
        public readonly float Duration;
        public readonly float BufferEnd;
        public readonly float EarlySacrificeCancel;
        public readonly float Cancel;
        /// <summary>
        /// start and end are parallel arrays. Window i is active from start[i] up to but not
        /// including end[i].
        /// </summary>
        private readonly float[] start;
        private readonly float[] end;
        public int Windows { get { return start.Length; } }
        private UtilityFrames(UtilityKind kind, float duration, float bufferEnd, float earlySacrifice, float cancel, float[] start, float[] end)
        { Kind = kind; Duration = duration; BufferEnd = bufferEnd; EarlySacrificeCancel = earlySacrifice; Cancel = cancel; this.start = start; this.end = end; }
        /// <summary>
        /// A window index out of range is simply inactive, not an error.
        /// </summary>
        public bool Active(int window, float t) { return window >= 0 && window < start.Length && t >= start[window] && t < end[window]; }
        public bool Buffered(float t) { return t < BufferEnd; }
        public static UtilityFrames For(UtilityKind kind)
        {
            // Any kind other than Jump gets the Sprint map.
            return kind == UtilityKind.Jump ? Jump : Sprint;
        }
        /// <summary>
        /// Window 0 is the stab (frames 16 to 20) and window 1 is the sweep (frames 25 to 29).
        /// </summary>
        public static readonly UtilityFrames Sprint = new UtilityFrames(UtilityKind.Sprint, UtilityTiming.End, UtilityTiming.BufferEnd, UtilityTiming.EarlySacrificeCancel, UtilityTiming.Cancel, new[]{UtilityTiming.StabStart,UtilityTiming.SweepStart}, new[]{UtilityTiming.StabEnd,UtilityTiming.SweepEnd});
        /// <summary>
        /// A single vortex window covers frames 10 to 18 (0.15 to 0.3 s). Buffering lasts until
        /// frame 19, cancel opens at frame 22, and an infinite early-sacrifice time means
        /// EarlySacrificeDue is never true for Jump.
        /// </summary>
        public static readonly UtilityFrames Jump = new UtilityFrames(UtilityKind.Jump, UtilityTiming.FrameStart(38f), UtilityTiming.FrameStart(19f), float.PositiveInfinity, UtilityTiming.FrameStart(22f), new[]{UtilityTiming.FrameStart(10f)}, new[]{UtilityTiming.FrameStart(19f)});
    }

    public static class UtilityJump
    {
        public const float DefaultHeightFraction = 0.25f;
        public const float DefaultUpward = 1f;
        public const float DefaultHitboxScale = 3f;
        public const float DefaultPullForward = 3f;
        public const float DefaultFollow = 1f;
        /// <summary>
        /// Clamps the fraction to [0.01, 1] and replaces NaN or infinity with 0.25, then takes the
        /// square root. So 0.25 gives 0.5 and 0.0001 gives 0.1.
        /// </summary>
        public static float Root(float heightFraction)
        {
            return (float)Math.Sqrt(float.IsNaN(heightFraction) || float.IsInfinity(heightFraction) ? DefaultHeightFraction : Math.Max(0.01f, Math.Min(1f, heightFraction)));
        }
    }

    public static class UtilityFxScale
    {
        public const float DefaultVortex = 1.75f;
        public const float DefaultBodyWidth = 0.3f;
        public const float DefaultBodyLength = 0.15f;
        public const float DefaultSlashSpin = 90f;
        public const float DefaultSlashHeight = 0.6f;
        public const float DefaultStabSlash = 0.5f;
        public const float DefaultSlashTilt = 0f;

        /// <summary>
        /// Non-finite input becomes 90 degrees, and anything else is clamped to [-180, 180].
        /// </summary>
        public static float Spin(float degrees)
        {
            if (float.IsNaN(degrees) || float.IsInfinity(degrees)) return DefaultSlashSpin;
            return Math.Max(-180f, Math.Min(180f, degrees));
        }

        /// <summary>
        /// Non-finite input becomes 0.6, and anything else is clamped to [-1, 3].
        /// </summary>
        public static float Height(float metres)
        {
            if (float.IsNaN(metres) || float.IsInfinity(metres)) return DefaultSlashHeight;
            return Math.Max(-1f, Math.Min(3f, metres));
        }

        /// <summary>
        /// Non-finite input becomes the given fallback, and anything else is clamped to [0.1, 10].
        /// </summary>
        public static float Clamp(float v, float fallback)
        {
            return float.IsNaN(v) || float.IsInfinity(v) ? fallback : Math.Max(0.1f, Math.Min(10f, v));
        }
    }

    public static class NoGraceRules
    {
        public const float Seconds = 5f;
        public const float Darken = 0.45f;
        public const float LungeDamage = 2f;
        public const float VortexDamage = 4f;
        public const double ClawBonusLifesteal = 0.15;
        public const double ClawLifesteal = 0.3;
        public const float LungeFirstDamage = 2.5f;
        public const float ProcCoefficient = 1f;
        public const float LungeUpwardScale = 0.85f;
        public const float LungeStabReachDown = 0.5f;
        public const float VortexReachDown = 0.5f;
        public const float SacrificeSlowSeconds = 2f;
        public const float LungeStabSize = 1.2f;
        public const float ExpungeHealingDisabledSeconds = 6f;
        public const float SacrificeStockWindow = 0.75f;

        /// <summary>
        /// 0.3 normally, 0.45 when expunged.
        /// </summary>
        public static double ClawLifestealFor(bool expunged)
        {
            return ClawLifesteal + (expunged ? ClawBonusLifesteal : 0d);
        }

        /// <summary>
        /// Extends a box downward while keeping its top fixed. The factor d is clamped to [0, 2],
        /// and NaN or negative becomes 0. For example, centre 1, height 2 and down 0.5 give height
        /// 3 and centre 0.5, and the top stays at 2.
        /// </summary>
        public static void ReachDown(float centreY, float height, float down, out float newCentreY, out float newHeight)
        {
            float d = float.IsNaN(down) || down < 0 ? 0 : Math.Min(2, down);
            newHeight = height * (1 + d);
            newCentreY = centreY - height * d * 0.5f;
        }
    }

    /// <summary>
    /// Every flag only ever turns on through |=. Nothing here clears them, and this class never
    /// sets EarlyTried or LateTried.
    /// </summary>
    public sealed class UtilityInputs
    {
        public bool SacrificeEarly, SacrificeLate;
        public bool EarlyTried, LateTried;
        public bool Jump, Sprint;
        public bool UtilityBuffered;
        public bool PrimaryBuffered;
        public bool PrimaryRefusalLogged;
        public readonly UtilityFrames Frames;
        /// <summary>
        /// With no frame map given, the Sprint timings are used.
        /// </summary>
        public UtilityInputs(UtilityFrames frames = null)
        {
            Frames = frames ?? UtilityFrames.Sprint;
        }
        /// <summary>
        /// Before BufferEnd, special, utility and primary presses are all buffered. After it, only
        /// special is kept, as a late sacrifice, and utility and primary presses are not recorded.
        /// </summary>
        public void Record(float t, bool special, bool utility, bool primary)
        {
            if (Frames.Buffered(t)) { SacrificeEarly |= special; UtilityBuffered |= utility; PrimaryBuffered |= primary; }
            else SacrificeLate |= special;
        }
        /// <summary>
        /// Jump and sprint presses count only during the buffer or after Cancel. With the Sprint
        /// map, presses from 0.333 to under 0.517 s are dropped.
        /// </summary>
        public void RecordPresses(float t, bool jump, bool sprint)
        {
            if (Frames.Buffered(t) || t >= Frames.Cancel) { Jump |= jump; Sprint |= sprint; }
        }
        /// <summary>
        /// True only between EarlySacrificeCancel and Cancel, which is 0.35 to under 0.517 s for
        /// Sprint. For Jump it is never true.
        /// </summary>
        public bool EarlySacrificeDue(float t) { return SacrificeEarly && !EarlyTried && t >= Frames.EarlySacrificeCancel && t < Frames.Cancel; }
        public UtilityCancel Choose(
            float t,
            bool utilityHeld, bool utilityReady,
            bool primaryHeld, bool primaryReady,
            bool invert)
        {
            // Priority runs sacrifice, then a strike combo, then utility, then primary. Nothing
            // can cancel before Frames.Cancel.
            if (t < Frames.Cancel) return UtilityCancel.None;
            // && binds tighter than ||, so either an unattempted late sacrifice or an unattempted
            // early one is enough.
            bool sacrifice = SacrificeLate && !LateTried || SacrificeEarly && !EarlyTried;
            if (sacrifice) return UtilityCancel.Sacrifice;
            // invert swaps which press picks which strike. With invert set, a recorded Sprint
            // press yields JumpStrike.
            bool wantJumpStrike = invert ? Sprint : Jump;
            bool wantSprintStrike = invert ? Jump : Sprint;
            // A strike needs primary both held and ready, and the jump strike is checked before
            // the sprint strike.
            if (primaryHeld && primaryReady)
            {
                if (wantJumpStrike) return UtilityCancel.JumpStrike;
                if (wantSprintStrike) return UtilityCancel.SprintStrike;
            }
            if (utilityReady && (utilityHeld || UtilityBuffered)) return UtilityCancel.Utility;
            // The primary fallback does not check primaryReady.
            return primaryHeld || PrimaryBuffered ? UtilityCancel.Primary : UtilityCancel.None;
        }
    }

    public static class UtilityPull
    {
        public const float MinRise = 0.5f;
        public const float MaxHorizontalSpeed = 60f;
        /// <summary>
        /// Finds a launch that reaches the horizontal offset by the apex, at least MinRise up. vy =
        /// sqrt(2·g·rise), and the time to apex is vy/g. With g = 30 and dy = 0.6, vy = 6 and the
        /// time is 0.2 s, so dx = 3 gives vx = 15. Horizontal speed is then capped at 60. Bad
        /// gravity becomes 30.
        /// </summary>
        public static void Launch(float dx, float dy, float dz, float gravity,
            out float vx, out float vy, out float vz)
        {
            float g = float.IsNaN(gravity) || float.IsInfinity(gravity) || gravity <= 0 ? 30f : gravity;
            float rise = float.IsNaN(dy) || float.IsInfinity(dy) ? MinRise : Math.Max(MinRise, dy);
            vy = (float)Math.Sqrt(2.0 * g * rise);
            float travel = vy / g;
            vx = float.IsNaN(dx) || float.IsInfinity(dx) ? 0f : dx / travel;
            vz = float.IsNaN(dz) || float.IsInfinity(dz) ? 0f : dz / travel;
            float h = (float)Math.Sqrt(vx * vx + vz * vz);
            if (h > MaxHorizontalSpeed) { vx *= MaxHorizontalSpeed / h; vz *= MaxHorizontalSpeed / h; }
        }
    }

    public static class UtilityFollow
    {
        public const float MaxPullSpeed = 10f;
        public const float FloatTime = 1f;
        public const float MaxFloatSpeed = 8f;
        /// <summary>
        /// Replaces NaN or infinity with the fallback and passes every other value through.
        /// </summary>
        static float Finite(float v, float fallback = 0)
        {
            return float.IsNaN(v) || float.IsInfinity(v) ? fallback : v;
        }
        /// <summary>
        /// Floating covers the offset in FloatTime with vy = (dy + rise) clamped to ±8 and
        /// horizontal speed capped at 8. Otherwise the launch is a full arc back to launch height:
        /// vy = sqrt(2·g·rise) and flight time 2·vy/g, with horizontal speed capped at 10. With g =
        /// 30 and rise 0.6, that is vy = 6 and time 0.4 s, so dx = 2 gives 5.
        /// </summary>
        public static void Launch(float dx, float dy, float dz, float gravity, float rise,
            float ownerVx, float ownerVz, float follow, bool floating,
            out float vx, out float vy, out float vz)
        {
            dx = Finite(dx); dy = Finite(dy); dz = Finite(dz); ownerVx = Finite(ownerVx); ownerVz = Finite(ownerVz);
            follow = Math.Max(0f, Math.Min(3f, Finite(follow, UtilityJump.DefaultFollow)));
            float up = Math.Max(0.5f, Finite(rise, 0.5f));
            float hx, hz;
            if (floating)
            {
                hx = dx / FloatTime; hz = dz / FloatTime;
                vy = Math.Max(-MaxFloatSpeed, Math.Min(MaxFloatSpeed, (dy + up) / FloatTime));
                Cap(ref hx, ref hz, MaxFloatSpeed);
            }
            else
            {
                float g = Finite(gravity, 30f); if (g <= 0) g = 30f;
                vy = (float)Math.Sqrt(2 * g * up);
                float travel = 2 * vy / g;
                hx = dx / travel; hz = dz / travel; Cap(ref hx, ref hz, MaxPullSpeed);
            }
            // The owner's velocity, times follow clamped to [0, 3], is added after capping, so the
            // final speed can exceed the cap.
            vx = hx + ownerVx * follow; vz = hz + ownerVz * follow;
        }
        /// <summary>
        /// Scales (x, z) down to length max while keeping its direction. Shorter vectors are left
        /// unchanged.
        /// </summary>
        static void Cap(ref float x, ref float z, float max)
        {
            float h = (float)Math.Sqrt(x * x + z * z);
            if (h > max) { x *= max / h; z *= max / h; }
        }
    }

    public static class UtilityKnockback
    {
        public const float DefaultUpward = 2f;

        public const float DefaultLarge = 1f;
        public const float DefaultStabLength = 1.3f;

        /// <summary>
        /// Boss is checked first and gives 0, then champion gives 0.2. Large uses the multiplier
        /// clamped to [1, 10], with non-finite giving 1, and everything else gives 1.
        /// </summary>
        public static float Overall(bool boss, bool champion, bool large, float largeMultiplier)
        {
            if (boss) return 0f;
            if (champion) return 0.2f;
            float largeScale = float.IsNaN(largeMultiplier) || float.IsInfinity(largeMultiplier)
                ? DefaultLarge : Math.Max(1f, Math.Min(10f, largeMultiplier));
            return large ? largeScale : 1f;
        }

        /// <summary>
        /// Non-finite input becomes 2, and anything else is clamped to [0.1, 10].
        /// </summary>
        public static float Upward(float multiplier)
        {
            return float.IsNaN(multiplier) || float.IsInfinity(multiplier)
                ? DefaultUpward : Math.Max(0.1f, Math.Min(10f, multiplier));
        }

        /// <summary>
        /// Extends the line from back through tip by a factor clamped to [0.5, 3], with non-finite
        /// giving 1.3. Back 0 and tip 2 give 2.6.
        /// </summary>
        public static float StabTip(float back, float tip, float lengthMultiplier)
        {
            float mult = float.IsNaN(lengthMultiplier) || float.IsInfinity(lengthMultiplier)
                ? DefaultStabLength : Math.Max(0.5f, Math.Min(3f, lengthMultiplier));
            return back + (tip - back) * mult;
        }
    }

    public static class UtilityGeometry
    {
        /// <summary>
        /// Subtracts Root component by component, so p must have at least three elements.
        /// </summary>
        public static float[] Relative(float[] p) { return new[] { p[0] - Root[0], p[1] - Root[1], p[2] - Root[2] }; }
        public static readonly float[] Root = { 0.5346f, -0.0136f, 0.7411f };

        /// <summary>
        /// SweepGrip and SweepTip each hold five points, paired by index.
        /// </summary>
        public static readonly float[][] SweepGrip = { new[] { -0.1495f, 1.8816f, 0.6665f },
                                                       new[] { -0.1311f, 2.0913f, 0.2397f },
                                                       new[] { -0.1858f, 2.1313f, -0.0451f },
                                                       new[] { -0.1266f, 2.1066f, -0.3699f },
                                                       new[] { -0.1828f, 1.5016f, -0.5942f } };
        public static readonly float[][] SweepTip = { new[] { 0.0828f, 0.4699f, 3.1252f },
                                                      new[] { 0.1133f, 2.0657f, 4.7074f },
                                                      new[] { -0.7312f, 3.3490f, 3.6579f },
                                                      new[] { -0.1594f, 4.7723f, 1.7018f },
                                                      new[] { -0.4831f, 3.5742f, -0.4495f } };

        public const float StabTipZ = 4.4582f;
    }

    public static class VisualPlacement
    {
        public const float DefaultForwardUnits = 0.5f;
        public const float MinForwardUnits = 0f;
        public const float MaxForwardUnits = 1f;

        public const float DefaultRootRegistrationStrength = 1f;

        /// <summary>
        /// Non-finite input becomes 1, and anything else is clamped to [0, 1].
        /// </summary>
        public static float BoundRootRegistration(float value)
        {
            return float.IsNaN(value) || float.IsInfinity(value) ? DefaultRootRegistrationStrength : Math.Max(0f, Math.Min(1f, value));
        }

        /// <summary>
        /// Non-finite input becomes 0.5, and anything else is clamped to [0, 1].
        /// </summary>
        public static float Sanitize(float value)
        {
            return float.IsNaN(value) || float.IsInfinity(value)
                ? DefaultForwardUnits : Math.Max(MinForwardUnits, Math.Min(MaxForwardUnits, value));
        }
    }
}
