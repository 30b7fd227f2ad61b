/*
 * Reads movement, hitbox, proc and effect tuning for the Acolyte's strikes from freshly built
 * base-game entity states by reflection, and collects it in one object. Read builds
 * BladeSprintStrike and BladeJumpStrike instances, runs EntityStateCatalog.InitializeStateFields
 * on them when that method can be found, then copies private fields by name through Get. Plain
 * reads throw out of Read on a missing or mistyped field, while reads wrapped in Optional log the
 * failure and yield default. ReadFx then fills the effect prefabs, muzzles and sounds from further
 * states, each read optional. ToString and FxSummary format the results for logging.
 */
#nullable enable

using System;
using System.Reflection;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates.Acolyte;
using EntityStates.Acolyte.Weapon;

namespace AcolyteAnimationTest {
    // Tuning read from the base game's entity states by reflection.
    public sealed class UtilityTuning {
        // Travel: base's BladeSprintStrike.
        public float ForwardSpeed, UpSpeed, BaseDuration, ExitVelocityCoefficient;
        public float MinY, MaxY, EnterHop, HitHop;
        // Movement collision and vertical damping: also BladeSprintStrike.
        public string CollisionChild;
        public float CollisionRadius, CollisionSpeedMultiplier;
        public float DampSmoothTime, DampMaxSpeed;
        public AnimationCurve ForwardCurve, UpCurve;
        // Hitbox group for the jump slash.
        public string JumpHitBoxGroup;
        public string AttackSound;
        public float JumpKnockbackHeight;
        public float ProcCoefficient;
        public bool RespectKnockupImmune;
        // Jump locomotion: base's BladeJumpStrike.
        public float JumpForwardSpeed, JumpUpSpeed, JumpBaseDuration;
        public float JumpMoveSpeed;
        public float JumpExitVelocityCoefficient;
		public AnimationCurve JumpForwardCurve, JumpUpCurve, JumpMoveCurve;
        // Blade Sling catch hitbox group (BladeCatch's hitBoxGroupName).
        public string CatchHitBoxGroup;
        // Effect prefabs, muzzles and sounds.
        public GameObject? HitEffect, CatchSwing, SprintHop, SprintSwing, DashLoop, M1Swing;
        public string? CatchMuzzle, CatchEnterSound, CatchAttackSound, JavelinCatchSound;
        public string? SprintSwingMuzzle, M1Muzzle;
        /// <summary>
        /// Unlike every other value here, this sound name is a constant and is not read from any
        /// state.
        /// </summary>
        public const string JavelinExplodeSound = "Play_DLC4_Char_Acolyte_Javelin_Explode";

        /// <summary>
        /// AccessTools.Field searches the runtime type of the instance, non-public fields included.
        /// The value comes back boxed, and callers unbox it with a direct cast, so a field whose
        /// type differs from the cast throws InvalidCastException rather than
        /// MissingFieldException.
        /// </summary>
        private static object Get(object o, string n) {
            FieldInfo f = AccessTools.Field(o.GetType(), n);
            if (f == null) throw new MissingFieldException(o.GetType().FullName, n);
            return f.GetValue(o);
        }

        // Accepts a GameObject, or a wrapper type that converts to one
        // through an implicit operator.
        private static GameObject? AsGameObject(object? v) {
            // Fast path: the value already is a GameObject, so no conversion search is needed.
            GameObject? go = v as GameObject;
            if (go != null) return go;
            // A null value also fails the as-cast above, so this check has to come after it and
            // stops the reflection search from calling GetType on null.
            if (v == null) return null;
            // Scans the value's public static methods for an implicit conversion to GameObject
            // whose single parameter accepts the value's runtime type. The first match is invoked;
            // for example, a wrapper with op_Implicit(Wrapper) returning GameObject is converted
            // through that operator.
            foreach (MethodInfo m in v.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static)) {
                if (m.Name != "op_Implicit" || m.ReturnType != typeof(GameObject)) continue;
                ParameterInfo[] p = m.GetParameters();
                if (p.Length == 1 && p[0].ParameterType.IsAssignableFrom(v.GetType()))
                    return (GameObject)m.Invoke(null, new object[] { v });
            }
            // With no usable conversion the result is null, the same as a missing prefab, so
            // FxSummary shows it as "none".
            return null;
        }

        // An optional read must not be able to take the whole read down:
        // one renamed field would otherwise blank the travel tuning too.
        // Failures are logged, not hidden.
        private static T? Optional<T>(Func<T?> read, Action<string>? log, string what) {
            // Catches MissingFieldException and InvalidCastException from Get. It also catches
            // TargetInvocationException when the catalog initializer or a conversion operator
            // fails inside the lambda.
            try {
                return read();
            } catch (Exception e) {
                if (log != null) log("UTILITY optional " + what + " unavailable: "
                    + e.GetType().Name + " " + e.Message);
                // For the reference types used here, default is null, so a failed read leaves the
                // field unset instead of aborting Read.
                return default;
            }
        }

        // SerializeField values are only populated once the state's fields
        // have been initialized from the catalog; do that explicitly.
        public static UtilityTuning Read(Action<string>? log = null) {
            // These are standalone instances made only to be read. They are never entered or run
            // as states.
            var s = new EntityStates.Acolyte.Weapon.BladeSprintStrike();
            var j = new EntityStates.Acolyte.Weapon.BladeJumpStrike();
            // If the method cannot be found, init is null and initialization is skipped. The
            // fields then keep their constructor values, which may be zero or null, and no error
            // is raised.
            MethodInfo init = AccessTools.Method(typeof(EntityStateCatalog),
                "InitializeStateFields", new Type[] { typeof(EntityStates.EntityState) });
            if (init != null) { init.Invoke(null, new object[] { s }); init.Invoke(null, new object[] { j }); }
            // The initializer runs its reads in order. Any unwrapped read that throws ends Read
            // with that exception, so no partly filled object is ever returned for the required
            // values.
            UtilityTuning t = new UtilityTuning {
                ForwardSpeed = (float)Get(s, "forwardSpeed"),
                UpSpeed = (float)Get(s, "upSpeed"),
                ForwardCurve = (AnimationCurve)Get(s, "forwardSpeedCurve"),
                UpCurve = (AnimationCurve)Get(s, "upSpeedCurve"),
                BaseDuration = (float)Get(s, "baseDuration"),
                ExitVelocityCoefficient = (float)Get(s, "exitVelocityCoefficient"),
                MinY = (float)Get(s, "minY"),
                MaxY = (float)Get(s, "maxY"),
                EnterHop = (float)Get(s, "enterHopVelocity"),
                HitHop = (float)Get(s, "hitHopVelocity"),
                CollisionChild = (string)Get(s, "movementCollisionString"),
                CollisionRadius = (float)Get(s, "movementCollisionRadius"),
                CollisionSpeedMultiplier = (float)Get(s, "collisionSpeedMultiplier"),
                DampSmoothTime = (float)Get(s, "verticalDampSmoothTime"),
                DampMaxSpeed = (float)Get(s, "verticalDampMaxSpeed"),
                JumpHitBoxGroup = (string)Get(j, "hitBoxGroupName"),
                JumpKnockbackHeight = (float)Get(j, "knockbackHeight"),
                ProcCoefficient = (float)Get(j, "procCoefficient"),
                RespectKnockupImmune = (bool)Get(j, "respectKnockupImmune"),
                HitEffect = Optional(() => AsGameObject(Get(j, "hitEffectPrefab")), log,
                    "hit effect"),
                AttackSound = Optional(() => (string)Get(j, "attackSoundString"), log,
                    "swing sound"),
                JumpForwardSpeed = (float)Get(j, "forwardSpeed"),
                JumpUpSpeed = (float)Get(j, "upSpeed"),
                JumpBaseDuration = (float)Get(j, "baseDuration"),
                JumpForwardCurve = (AnimationCurve)Get(j, "forwardSpeedCurve"),
                JumpUpCurve = (AnimationCurve)Get(j, "upSpeedCurve"),
                JumpExitVelocityCoefficient = (float)Get(j, "exitVelocityCoefficient"),
                JumpMoveCurve = (AnimationCurve)Get(j, "moveInputSpeedCurve"),
                JumpMoveSpeed = (float)Get(j, "moveInputSpeed"),
                CatchHitBoxGroup = Optional(() => {
                    // Building and initializing BladeCatch inside the lambda means a failure in
                    // either is caught by Optional too. CatchHitBoxGroup can therefore be null
                    // despite its non-nullable declaration.
                    var c = new EntityStates.Acolyte.BladeCatch();
                    if (init != null) init.Invoke(null, new object[] { c });
                    return (string)Get(c, "hitBoxGroupName");
                }, log, "Blade Sling catch hitbox name"),
            };
            // Runs after the required reads have all succeeded. Since every read in ReadFx is
            // optional, it cannot discard the travel and jump values.
            t.ReadFx(init, log);
            return t;
        }

        /// <summary>
        /// Initializes the given state in place and returns the same instance, which lets
        /// construction and initialization both run inside one Optional lambda.
        /// </summary>
        private static EntityStates.EntityState Fresh(EntityStates.EntityState s, MethodInfo? init) {
            if (init != null) init.Invoke(null, new object[] { s });
            return s;
        }

        // Effect prefabs, muzzles and sounds; every read here is optional.
        private void ReadFx(MethodInfo? init, Action<string>? log) {
            var catchS = Optional(() => Fresh(new EntityStates.Acolyte.BladeCatch(), init), log,
                "Blade Sling catch state");
            // If the state could not be built, the whole group is skipped and its fields stay
            // null.
            if (catchS != null) {
                CatchSwing = Optional(() => AsGameObject(Get(catchS, "swingEffectPrefab")), log,
                    "Vortex: Blade Sling arrival VFX");
                CatchMuzzle = Optional(() => (string)Get(catchS, "swingEffectMuzzleString"), log,
                    "Vortex: Blade Sling arrival muzzle");
                CatchEnterSound = Optional(() => (string)Get(catchS, "enterSoundString"), log,
                    "Vortex: Blade Sling arrival enter sound");
                CatchAttackSound = Optional(() => (string)Get(catchS, "attackSoundString"), log,
                    "Vortex: Blade Sling arrival sound");
            }
            var javS = Optional(() => Fresh(new EntityStates.Acolyte.JavelinCatch(), init), log,
                "Javelin catch state");
            if (javS != null) {
                JavelinCatchSound = Optional(() => (string)Get(javS, "attackSoundString"), log,
                    "Vortex: Javelin arrival sound");
            }
            // This is a second, separately initialized BladeSprintStrike, independent of the one
            // Read used for the travel values.
            var spr = Optional(() => Fresh(new EntityStates.Acolyte.Weapon.BladeSprintStrike(), init), log,
                "Sprint Quickstrike state");
            if (spr != null) {
                SprintHop = Optional(() => AsGameObject(Get(spr, "hopEffectPrefab")), log,
                    "Lunge: Sprint Quickstrike hop VFX");
                SprintSwing = Optional(() => AsGameObject(Get(spr, "swingEffectPrefab")), log,
                    "Lunge: Sprint Quickstrike swing VFX");
                SprintSwingMuzzle = Optional(() => (string)Get(spr, "swingEffectMuzzleString"), log,
                    "Lunge: Sprint Quickstrike swing muzzle");
            }
            var dash = Optional(() => Fresh(new EntityStates.Acolyte.BladeDash(), init), log,
                "Blade Sling dash state");
            if (dash != null) {
                DashLoop = Optional(() => AsGameObject(Get(dash, "dashLoopingVFX")), log,
                    "Lunge: Blade Sling travel VFX");
            }
            var m1 = Optional(() => Fresh(new EntityStates.Acolyte.Weapon.BladeCombo(), init), log,
                "M1 state");
            if (m1 != null) {
                M1Swing = Optional(() => AsGameObject(Get(m1, "swingEffectPrefab")), log,
                    "Lunge: M1 slash VFX");
                M1Muzzle = Optional(() => (string)Get(m1, "swingEffectMuzzleString"), log,
                    "Lunge: M1 slash muzzle");
            }
        }

        /// <summary>
        /// Prefabs print by name or "none". Null strings concatenate as empty, so a missing swing
        /// prefab and muzzle show as "catchSwing=none@", and a missing sound leaves an empty slot
        /// between the slashes.
        /// </summary>
        public string FxSummary {
            get {
                return "catchSwing=" + (CatchSwing != null ? CatchSwing.name : "none") + "@" + CatchMuzzle
                    + " catchSounds=" + CatchEnterSound + "/" + CatchAttackSound + "/" + JavelinCatchSound
                    + " sprintHop=" + (SprintHop != null ? SprintHop.name : "none")
                    + " sprintSwing=" + (SprintSwing != null ? SprintSwing.name : "none")
                    + "@" + SprintSwingMuzzle
                    + " dashLoop=" + (DashLoop != null ? DashLoop.name : "none")
                    + " m1Swing=" + (M1Swing != null ? M1Swing.name : "none")
                    + "@" + M1Muzzle;
            }
        }

        /// <summary>
        /// Floats are formatted by default concatenation, which uses the current culture, so the
        /// decimal separator can vary between machines. A null CollisionChild or CatchHitBoxGroup
        /// prints as an empty string.
        /// </summary>
        public override string ToString() {
            return "forward=" + ForwardSpeed + " up=" + UpSpeed + " baseDuration=" + BaseDuration
                + " exitVel=" + ExitVelocityCoefficient + " y=[" + MinY + "," + MaxY + "]"
                + " enterHop=" + EnterHop + " hitHop=" + HitHop
                + " damp=" + DampSmoothTime + "/" + DampMaxSpeed
                + " collision=" + CollisionChild + "/" + CollisionRadius + "x" + CollisionSpeedMultiplier
                + " jumpGroup=" + JumpHitBoxGroup
                + " catchGroup=" + CatchHitBoxGroup
                + " jumpMove=" + JumpForwardSpeed + "/" + JumpUpSpeed + "/" + JumpMoveSpeed
                + " jumpDuration=" + JumpBaseDuration + " knockbackHeight=" + JumpKnockbackHeight
                + " proc=" + ProcCoefficient + " hitEffect=" + (HitEffect != null ? HitEffect.name : "none");
        }
    }
}
