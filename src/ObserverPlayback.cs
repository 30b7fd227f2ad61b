/*
 * Replays an attack for co-op observers on a VisualReplica built from a body's native animator.
 * The constructor picks a dash, utility or melee PreviewSession and ClawClock. Attach then hands
 * over the optional VFX, audio, impact and dash presentation. Each Tick turns time since
 * construction into source time through the clock and the DashTiming hold, evaluates the session,
 * blends the replica and drives the attachments. Exit switches to a fade from a captured pose that
 * lasts `interrupt` seconds. Dispose runs once and tears down the attachments, then the session,
 * then the replica.
 */
using System;
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest
{
    /// <summary>Co-op observer presentation of an attack replayed on a visual replica.</summary>
    public sealed class ObserverPlayback : IDisposable
    {
        public readonly CharacterBody Body;
        public readonly object State;
        public readonly bool Dash;

        private readonly Animator native;
        private readonly VisualReplica replica;
        private readonly PreviewSession session;
        private readonly ClawClock clock;
        /// <summary>
        /// `started` is the construction time. `enter` and `exit` are blend windows in source time,
        /// and `interrupt` is the fade length after Exit.
        /// </summary>
        private readonly float started, enter, exit, interrupt;
        private ClawVfx vfx;
        private ClawAudio audio;
        private ClawImpactVfx hitVfx;
        private DashPresentation presentation;
        private bool fading, exited, disposed;
        private float fadeStarted;
        private readonly Action<string> log;

        public bool Finished { get { return disposed; } }

        public ObserverPlayback(CharacterBody body, object state, bool dash, float attackSpeed,
            Animator native, AnimationClip clip, Mesh hand, IntegrationContract contract,
            float forward, float registration, float startupRate, float yaw, float enter,
            float exit, float interrupt, Action<string> log, bool utility = false)
        {
            this.Body = body;
            this.State = state;
            this.Dash = dash;
            this.native = native;
            this.log = log;
            this.enter = enter;
            this.exit = exit;
            this.interrupt = interrupt;
            replica = new VisualReplica(native, log);
            // If the session or clock throws, the replica is disposed before rethrowing, so no
            // replica is left behind.
            try
            {
                Vector3 aim = Aim(body);
                // Dash and utility play the full clip length without the hand mesh; utility forces
                // yaw to 0. Melee uses the hand mesh, a fixed duration and a yaw of 90.
                session = dash || utility
                    ? new PreviewSession(replica.Animator, clip, null, contract, null, aim,
                        forward, registration, clip.length, false, utility ? 0f : yaw)
                    : new PreviewSession(replica.Animator, clip, hand, contract, null, aim,
                        forward, registration, 0.98333335f, true, 90f);
                // Only dashes pass a finite DashTiming.SlowFrom and SlowRate. Utility also ignores
                // attack speed and startupRate.
                clock = utility
                    ? new ClawClock(1f, 1f, float.PositiveInfinity, 1f)
                    : dash ? new ClawClock(attackSpeed, 1f, DashTiming.SlowFrom, DashTiming.SlowRate)
                    : new ClawClock(attackSpeed, startupRate, float.PositiveInfinity, 1f);
                started = Time.time;
                replica.Blend(0f, true);
            }
            catch { replica.Dispose(); throw; }
        }

        public PreviewSession Session { get { return session; } }

        public Transform ReplicaRoot { get { return replica.Root; } }

        public void Attach(ClawVfx vfx, ClawAudio audio, ClawImpactVfx hitVfx,
            DashPresentation presentation)
        {
            this.vfx = vfx;
            this.audio = audio;
            this.hitVfx = hitVfx;
            this.presentation = presentation;
        }

        public static Vector3 Aim(CharacterBody body)
        {
            Vector3 a = body && body.inputBank ? body.inputBank.aimDirection : Vector3.zero;
            // A horizontal aim under 0.01 long falls back to the facing direction. Example: aiming
            // straight up projects to zero, so characterDirection.forward is used, then
            // transform.forward, then world forward when there is no body.
            if (Vector3.ProjectOnPlane(a, Vector3.up).sqrMagnitude < 0.0001f)
                a = body && body.characterDirection ? body.characterDirection.forward
                    : body ? body.transform.forward : Vector3.forward;
            return a;
        }

        public void Impact(Vector3 contact)
        {
            if (disposed) return;
            try { if (hitVfx != null) hitVfx.Hit(contact); }
            catch (Exception e) { if (log != null) log("OBSERVER hit VFX: " + e.Message); }
            try { if (audio != null) audio.Impact(contact); }
            catch (Exception e) { if (log != null) log("OBSERVER hit audio: " + e.Message); }
        }

        public void Exit()
        {
            if (disposed || exited) return;
            // `exited` is later passed to audio.Complete. The fade starts only once.
            exited = true;
            if (!fading)
            {
                replica.CaptureInterruption();
                fading = true;
                fadeStarted = Time.time;
            }
        }

        public void Tick()
        {
            if (disposed) return;
            // Playback ends at once if the body dies, the native animator is lost or disabled, or
            // the model's animator is replaced.
            if (!Body || !Body.healthComponent || !Body.healthComponent.alive || !native
                || !native.isActiveAndEnabled || !Body.modelLocator
                || Body.modelLocator.modelAnimator != native) { Dispose(); return; }

            float source = clock.Source(Time.time - started, session.Duration);
            // Dashes add DashTiming.RecoveryHold after the clip, which extends both the hold and
            // the blend-out span.
            float tail = Dash ? DashTiming.RecoveryHold : 0f;
            source = DashTiming.WithHold(source, Time.time - started,
                clock.Duration(session.Duration), session.Duration, clock.Rate, tail);
            replica.SynchronizeAppearance();
            if (fading) replica.BlendInterruption(BlendTiming.InterruptWeight(1f, Time.time
                - fadeStarted, interrupt));
            else
            {
                // Clamping keeps the last pose during the hold and the extra second past the end.
                session.Evaluate(Mathf.Min(source, session.Duration));
                replica.Blend(BlendTiming.Weight(source, session.Duration + tail, enter,
                    exit), source < enter);
            }
            replica.SynchronizeItemDisplays();
            // A failing attachment is disposed and dropped on its own, and the others keep
            // running.
            try { if (vfx != null) vfx.Tick(session.NormalizedTime); }
            catch (Exception e) { vfx.Dispose(); vfx = null; if (log != null) log("OBSERVER VFX stopped: " + e.Message); }
            try { if (audio != null) audio.Tick(session.NormalizedTime); }
            catch (Exception e) { audio.Dispose(); audio = null; if (log != null) log("OBSERVER audio stopped: " + e.Message); }
            try { if (presentation != null) presentation.Tick(source, !fading
                && DashTiming.Dashing(source)); }
            catch (Exception e) { presentation.Dispose(); presentation = null;
                if (log != null) log("OBSERVER dash presentation stopped: " + e.Message); }

            // Example: a session of 0.8 s ends once source time reaches 1.8. A fade ends after
            // `interrupt` seconds.
            if ((fading && Time.time - fadeStarted >= interrupt) || (!fading
                && source >= session.Duration + 1f)) Dispose();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            // audio.Complete is told whether playback ended through Exit, and any exception it
            // throws is ignored.
            try { if (audio != null) audio.Complete(exited); } catch { }
            try
            {
                if (presentation != null) presentation.Dispose();
                if (vfx != null) vfx.Dispose();
                if (hitVfx != null) hitVfx.Dispose();
            }
            finally
            {
                // The nested finally blocks make sure the session and then the replica are
                // disposed even if an earlier step throws.
                try { if (session != null) session.Dispose(); }
                finally { replica.Dispose(); }
            }
        }
    }
}
