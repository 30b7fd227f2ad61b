/*
 * Runs a server-side sequence of slashes against one hurtbox. The constructor computes the slash
 * count and build-up once from attack speed and Nkuhana, and logs them. Each frame the owner calls
 * Tick, which adds to the elapsed time and fires every slash whose scheduled time has passed. A
 * slash first shows its visuals and then deals damage, and with Echo it also schedules a later
 * half-strength repeat. The flurry ends when all slashes are done or either side dies. Finish then
 * hands the target back through ctx.Release exactly once, and Abort is the external way to end it.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    public sealed class DashFlurry
    {
        private readonly FlurryContext ctx;
        private readonly CharacterBody attacker;
        private readonly HurtBox target;
        private readonly DashAssets assets;
        private readonly Action<string> log;
        public readonly int Count;
        private readonly DashTuning tuning;
        private readonly HealthComponent health;
        public readonly float BuildUp;
        private float elapsed;
        private int done;
        private bool spread;
        private bool released;
        public bool Finished { get; private set; }

        public DashFlurry(FlurryContext ctx, HurtBox target)
        {
            this.ctx = ctx; attacker = ctx.Attacker; this.target = target; assets = ctx.Assets; log = ctx.Log; tuning = ctx.Tuning;
            // The health component is cached here, so Release and Spread still receive it after
            // the hurtbox reference turns null.
            health = target ? target.healthComponent : null;
            Count = PopMath.FlurryCount(ctx.AttackSpeed, ctx.Nkuhana);
            BuildUp = PopMath.BuildUp(tuning.FlurryDuration, ctx.AttackSpeed, ctx.Nkuhana);
            if (log != null) log.Invoke("DASH_FLURRY scheduled count=" + Count + " target=" + (health && health.body ? health.body.name : "?") + " nkuhana=" + ctx.Nkuhana + " echo=" + ctx.Echo + " delay=" + tuning.FlurryDelay + " buildUp=" + BuildUp + " finalPause=" + tuning.FinalPause + " finalCoefficient=" + tuning.FinalCoefficient + " root=" + RootSeconds);
        }

        /// <summary>
        /// Recomputed on every read from the tuning values and BuildUp. The constructor's log line
        /// reads it too.
        /// </summary>
        public float RootSeconds { get { return PopMath.RootSeconds(tuning.FlurryDelay, BuildUp, tuning.FinalPause, tuning.SecondHang); } }

        private Vector3 RandomPointOnBody()
        {
            var collider = target ? target.GetComponent<Collider>() : null;
            if (collider == null || !collider.enabled) return target ? target.transform.position : Vector3.zero;
            var bounds = collider.bounds;
            var offset = UnityEngine.Random.insideUnitSphere * 0.8f;
            return collider.ClosestPoint(bounds.center + Vector3.Scale(bounds.extents, offset));
        }

        private void Killed(Vector3 at)
        {
            // The spread flag limits spreading to once per flurry, even when a delayed echo slash
            // also lands the kill.
            if (spread) return;
            spread = true;
            if (ctx.Spreading) ctx.Spread(at, health);
        }

        private void Present(Vector3 at, bool final, bool echo)
        {
            var rotation = UnityEngine.Random.rotation;
            // Only the final slash is scaled, and its scale is clamped: a FinalScale of 6 becomes
            // 4, and 0.5 becomes 1.
            var scale = final ? Mathf.Clamp(tuning.FinalScale, 1f, 4f) : 1f;
            var swing = DashAssets.Get(assets.M1Swing);
            if (ctx.Tinted) RedSwing.Spawn(swing, at, rotation, scale, ctx.Pink);
            else if (swing != null) EffectManager.SpawnEffect(swing, new EffectData { origin = at, rotation = rotation, scale = scale }, true);
            // The echo copy of the final slash skips the burst and the heavy hit sound, so those
            // play only once.
            if (final && !echo)
            {
                try { if (ctx.FinalBurst != null) ctx.FinalBurst(at, Mathf.Clamp(tuning.FinalBurstScale, 0f, 2f)); }
                catch (Exception ex) { if (log != null) log.Invoke("DASH_FLURRY final burst: " + ex.Message); }
                Util.PlaySound(DashAssets.FinalHitSound, target.gameObject);
            }
            Util.PlaySound(DashAssets.SlashSound, target.gameObject);
            AcolyteNet.Broadcast(AcolyteNet.FxSlash, target.healthComponent.gameObject, at, rotation, AcolyteNet.SlashFlags(final && !echo, ctx.Tinted, echo, ctx.Pink));
        }

        private bool Strike(float coefficient, float proc, Vector3 at)
        {
            // Returns false without hitting when the target is already gone or dead, which covers
            // echo slashes that arrive late.
            if (!target || !target.healthComponent || !target.healthComponent.alive) return false;
            Vector3 point;
            var hit = DashStrike.Hit(attacker, target, coefficient, proc, out point);
            if (hit)
            {
                try
                {
                    var effect = DashAssets.Get(assets.M1Hit);
                    if (effect != null) EffectManager.SimpleImpactEffect(effect, at, attacker.corePosition - at, true);
                }
                catch { }
            }
            // A kill is detected by checking the target's liveness after the hit. The spread
            // starts from the contact point that DashStrike reports.
            if (hit && (!target || !target.healthComponent || !target.healthComponent.alive)) Killed(point);
            return hit;
        }

        public void Tick(float dt)
        {
            if (Finished) return;
            // The flurry stops early off the server or when either body is gone or dead. Finish
            // still releases the target.
            if (!NetworkServer.active || !attacker || !attacker.healthComponent || !attacker.healthComponent.alive || !target || !target.healthComponent || !target.healthComponent.alive)
            {
                Finish();
                if (log != null) log.Invoke("DASH_FLURRY end early slashes=" + done);
                return;
            }
            elapsed += dt;
            // One Tick can fire several slashes when dt spans more than one scheduled time. For
            // example, with times 0.10 and 0.15, a jump from 0.05 to 0.20 fires both.
            while (done < Count && !Finished && elapsed >= PopMath.SlashTime(done, Count, tuning.FlurryDelay, BuildUp, tuning.FlurryExponent, tuning.FinalPause, tuning.SecondHang))
            {
                // IsFinal is read with the index before the increment, so the final check uses the
                // zero-based slash number.
                var final = PopMath.IsFinal(done, Count, tuning.FinalPause);
                done++;
                var at = RandomPointOnBody();
                var coefficient = final ? tuning.FinalCoefficient : tuning.SlashCoefficient;
                try { Present(at, final, false); }
                catch (Exception ex) { if (log != null) log.Invoke("DASH_FLURRY presentation: " + ex.Message); }
                Strike(coefficient, PopMath.FlurryProc, at);
                if (ctx.Echo)
                {
                    // The half coefficient and the final flag are captured now for the delayed
                    // callback. EchoSlash checks liveness again when it runs.
                    var half = coefficient * .5f;
                    DelayedStrikes.Schedule(EchoRule.Delay(ctx.AttackSpeed), delegate { EchoSlash(half, final); });
                }
                if (final && log != null) log.Invoke("DASH_FLURRY final heavy slash coefficient=" + tuning.FinalCoefficient);
                // Remaining slashes are dropped once the target dies, because the loop breaks
                // after Finish.
                if (!target || !target.healthComponent || !target.healthComponent.alive)
                {
                    Finish();
                    break;
                }
            }
            if (done >= Count && !Finished)
            {
                Finish();
                if (log != null) log.Invoke("DASH_FLURRY complete slashes=" + done);
            }
        }

        private void EchoSlash(float coefficient, bool final)
        {
            if (!NetworkServer.active || !attacker || !attacker.healthComponent || !attacker.healthComponent.alive || !target || !target.healthComponent || !target.healthComponent.alive) return;
            var at = RandomPointOnBody();
            try { Present(at, final, true); }
            catch (Exception ex) { if (log != null) log.Invoke("DASH_ECHO presentation: " + ex.Message); }
            Strike(coefficient, PopMath.FlurryProc, at);
        }

        private void Finish()
        {
            // Finish can be called more than once. The released flag keeps ctx.Release to a single
            // call across Tick and Abort.
            Finished = true;
            if (!released) { released = true; ctx.Release(health); }
        }

        /// <summary>
        /// Swallows any exception from Finish, including one from ctx.Release.
        /// </summary>
        public void Abort() { try { Finish(); } catch { } }
    }
}
