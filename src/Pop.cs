/*
 * Damages enemies swept by a dash in two stages: tagging, then popping. DashCombat.Sample sweeps
 * capsules along each dash step and tags each enemy body once. Pop later damages every tagged
 * enemy that is still valid, and may schedule a delayed echo hit, block healing, heal the attacker
 * from its regainable pool and grant a one-time conviction reward. PendingPop delays that Pop,
 * pauses the popped bodies' animators for the hitstop, and then disposes the combat and the impact
 * handle. FlurryContext holds what the flurries started from one pop share, including a per-target
 * count of running flurries and the spread that passes a flurry on after a kill.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    /// <summary>Grants the conviction reward at most once.</summary>
    public sealed class ConvictionReward
    {
        private bool awarded;

        /// <summary>
        /// Two souls while the form is in echo, otherwise one.
        /// </summary>
        public static int Amount(bool echo) { return echo ? 2 : 1; }

        public bool TryAward(RoR2.CharacterBody body, bool successful)
        {
            // The flag is set only after every check passes, so a failed attempt leaves the reward
            // available for a later call.
            if (awarded || !successful || !NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive || !body.inventory) return false;
            RoR2.AcolyteFormController form = body.GetComponent<RoR2.AcolyteFormController>();
            if (!form) return false;
            awarded = true;
            form.AddSouls(Amount(form.isEchoForm));
            return true;
        }
    }

    /// <summary>Once-per-dash tagging of the enemies the dash sweeps through.</summary>
    public sealed class DashCombat : IDisposable
    {
        private readonly RoR2.CharacterBody attacker; private readonly DashAssets assets; private readonly Action<string> log;
        private readonly Action<Vector3> popImpact; private readonly Action<DashFlurry> startFlurry; private readonly float attackSpeed;
        public DashTuning Tuning = DashTuning.Default;
        private readonly List<RoR2.HurtBox> tagged = new List<RoR2.HurtBox>();
        /// <summary>
        /// Deduplicates by HealthComponent, so a body with several hurtboxes is tagged once,
        /// however many of them the sweep or Adopt reports.
        /// </summary>
        private readonly HashSet<RoR2.HealthComponent> seen = new HashSet<RoR2.HealthComponent>();
        /// <summary>
        /// Each capsule query sees at most 64 colliders.
        /// </summary>
        private readonly Collider[] buffer = new Collider[64]; private readonly ConvictionReward reward = new ConvictionReward();
        /// <summary>
        /// Positions of pops that killed, used after the pop loop for spreads.
        /// </summary>
        private readonly List<Vector3> popKills = new List<Vector3>();
        /// <summary>Bodies the pop damaged. PendingPop freezes their animations
        /// for hitStop seconds so the impact lands as one beat of hitstill.</summary>
        public readonly List<RoR2.CharacterBody> PoppedBodies = new List<RoR2.CharacterBody>();
        private bool popped, disposed;
        public Action<Vector3, float> FinalBurst;
        public Action<Vector3> EchoImpact;
        public int Expunged { get; private set; }
        public int Tagged { get { return tagged.Count; } }
        public IReadOnlyList<RoR2.HurtBox> Tags { get { return tagged; } }
        public void Adopt(RoR2.HurtBox hurt)
        {
            // Tagging closes once the combat is disposed or popped.
            if (disposed || popped || !hurt || !hurt.healthComponent) return;
            if (!seen.Add(hurt.healthComponent)) return;
            // Store the body's mainHurtBox rather than the part that was hit.
            tagged.Add(hurt.hurtBoxGroup && hurt.hurtBoxGroup.mainHurtBox ? hurt.hurtBoxGroup.mainHurtBox : hurt);
        }
        public int Popped { get; private set; }
        public bool DealtDamage { get { return Popped > 0; } }
        public bool SingleTarget { get; private set; }

        public DashCombat(RoR2.CharacterBody attacker, DashAssets assets, float attackSpeed, Action<Vector3> popImpact, Action<DashFlurry> startFlurry, Action<string> log)
        { this.attacker = attacker; this.assets = assets; this.attackSpeed = attackSpeed; this.popImpact = popImpact; this.startFlurry = startFlurry; this.log = log; }

        public void Sample(Vector3 from, Vector3 step)
        {
            if (disposed || popped || !attacker) return;
            float radius = .6f, height = 2f;
            CapsuleCollider cap = attacker.characterMotor && attacker.characterMotor.Motor ? attacker.characterMotor.Motor.Capsule : null;
            // Uses the motor capsule when there is one, with a radius of at least .3 and a height
            // of at least its diameter.
            if (cap) { radius = Mathf.Max(.3f, cap.radius); height = Mathf.Max(radius * 2f, cap.height); }
            radius *= PopMath.BoundDashHitbox(Tuning.HitboxSide);
            height = Mathf.Max(radius * 2f, height * PopMath.BoundDashHitbox(Tuning.HitboxVertical));
            // half offsets the capsule end centres so the capsule's total height equals height.
            // For steps, a radius of .6 and a 3 m step give ceil(3 / .6) = 5 steps and 6 capsules
            // from from to from + step, with at most 40 steps.
            float half = Mathf.Max(0f, height * .5f - radius); int steps = Mathf.Clamp(Mathf.CeilToInt(step.magnitude / radius), 1, 40);
            for (int k = 0; k <= steps; k++)
            {
                Vector3 c = from + step * (k / (float)steps);
                int count = Physics.OverlapCapsuleNonAlloc(c - Vector3.up * half, c + Vector3.up * half, radius, buffer, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
                for (int i = 0; i < count; i++)
                {
                    RoR2.HurtBox hurt = buffer[i] ? buffer[i].GetComponent<RoR2.HurtBox>() : null;
                    // seen.Add is reached only for enemies, so a non-enemy never uses up a body's
                    // slot.
                    if (!DashStrike.Enemy(attacker, hurt) || !seen.Add(hurt.healthComponent)) continue;
                    // Store the body's mainHurtBox, NOT the shape that caught the sweep — see Adopt.
                    RoR2.HurtBox tag = hurt.hurtBoxGroup && hurt.hurtBoxGroup.mainHurtBox ? hurt.hurtBoxGroup.mainHurtBox : hurt;
                    tagged.Add(tag);
                    Vector3 contact = ClawCombat.FeedbackContact(tag, attacker.corePosition);
                    // A VFX failure is logged and never stops tagging.
                    try { GameObject effect = DashAssets.Get(assets.M1Hit); if (effect) RoR2.EffectManager.SimpleImpactEffect(effect, contact, attacker.corePosition - contact, true); }
                    catch (Exception exception) { log?.Invoke("DASH_TAG vfx unavailable: " + exception.Message); }
                    log?.Invoke("DASH_TAG target=" + hurt.healthComponent.body.name + " tags=" + tagged.Count);
                }
            }
        }

        /// <summary>Bursts every live tagged enemy once, then heals, rewards and starts the flurry.</summary>
        public void Pop()
        {
            // Server only, and once: popped is set first so nothing is tagged or popped again.
            if (disposed || popped) return; popped = true;
            if (!NetworkServer.active || !attacker || !attacker.healthComponent || !attacker.healthComponent.alive) return;
            // Tags whose targets died or stopped being enemies since tagging are dropped here, and
            // the coefficient is chosen from how many remain.
            List<RoR2.HurtBox> live = tagged.FindAll(h => DashStrike.Enemy(attacker, h));
            float coefficient = PopMath.Coefficient(live.Count, AcolyteRebalance.Settings.DashBurstCoefficient);
            bool echo = EchoRule.InEcho(attacker);
            // One context is shared by the single-target flurry, the kill spreads and every echo
            // pop of this Pop.
            FlurryContext ctx = new FlurryContext(attacker, assets, attackSpeed, Tuning, log, startFlurry, Nkuhana.Any(attacker), echo) { FinalBurst = FinalBurst, Pink = Nkuhana.Pink(attacker) };
            bool utilityGiven = false;
            foreach (RoR2.HurtBox hurt in live)
            {
                // Checked again, as an earlier pop's on-hit effects may have killed it. The expunge
                // decision is taken before damage, as in ClawCombat.Hit, so Expunged counts decisions.
                if (!DashStrike.Enemy(attacker, hurt)) continue;
                HealthComponent health = hurt.healthComponent; RoR2.CharacterBody body = health.body; Vector3 point;
                bool expunge = NoGrace.Expunge(body); if (expunge) Expunged++;
                // A rejected hit skips everything below for that target, including the kill record
                // and the echo. An expunge decision already counted stays counted.
                if (!DashStrike.Hit(attacker, hurt, coefficient, PopMath.PopProc, expunge ? DamageType.BypassBlock : DamageType.Generic, out point)) continue;
                // PoppedBodies feeds PendingPop's hitstop.
                Popped++; if (body) PoppedBodies.Add(body);
                // As the claw: at most one Utility stock per pop, however many are expunged.
                if (expunge && !utilityGiven) { utilityGiven = true; if (NoGrace.GiveStock(attacker.skillLocator ? attacker.skillLocator.utility : null) && log != null) log("NO_GRACE dash pop expunge: +1 Utility stock"); }
                try { if (popImpact != null) popImpact(point); } catch (Exception exception) { if (log != null) log("DASH_POP vfx: " + exception.Message); }
                try { RoR2.Util.PlaySound(DashAssets.PopHarvesterSound, attacker.gameObject); RoR2.Util.PlaySound(DashAssets.PopSacrificeSound, attacker.gameObject); } catch { }
                // Sends the pop sound effect to clients.
                AcolyteNet.Broadcast(AcolyteNet.FxPopSounds, attacker.gameObject, Vector3.zero, Quaternion.identity, 0f);
                // Healing is blocked on every pop in 2.0.2 Mode, otherwise on the expunged ones.
                if ((Plugin.Classic202 || expunge) && body && health && health.alive) body.AddTimedBuff(RoR2.RoR2Content.Buffs.HealingDisabled, PopMath.HealingDisabledSeconds);
                if (!health || !health.alive) popKills.Add(point);
                if (echo)
                {
                    // The delegate captures copies, so the echo still lands after Dispose.
                    RoR2.CharacterBody echoAttacker = attacker; RoR2.HurtBox echoTarget = hurt; float echoCoefficient = coefficient * EchoRule.DamageFraction; Action<Vector3> echoImpact = EchoImpact; Action<string> echoLog = log;
                    // The echo hits the same target after EchoRule.Delay(attackSpeed), using
                    // EchoRule.DamageFraction of this pop's coefficient.
                    DelayedStrikes.Schedule(EchoRule.Delay(attackSpeed), () => EchoPop(echoAttacker, echoTarget, echoCoefficient, ctx, echoImpact, echoLog));
                }
            }
            SingleTarget = live.Count == 1;
            // Only a pop with exactly one live target starts a flurry directly, and ctx.Start
            // rejects a target that has died since.
            if (SingleTarget) ctx.Start(live[0]);
            // With N'kuhana a pop kill passes a flurry on to the nearest other enemy.
            foreach (Vector3 kill in popKills) ctx.Spread(kill, null);
            // The fraction is of the recoverable pool, so its cap of 1 spends all of it. As in
            // FavorLifestealOrb the heal never exceeds the pool or the missing health.
            HealthComponent self = attacker.healthComponent; float heal = 0f;
            if (Popped > 0 && self && self.alive)
            {
                // Example: regainable 50, a fraction of .4 and missing 30 give min(20, 50, 30) =
                // 20, which is spent from the pool and then healed.
                heal = Mathf.Min(new[] { self.regainableHealth * PopMath.HealFraction(Popped, Expunged > 0), self.regainableHealth, self.missingHealth });
                if (heal > 0f) { self.SpendRegainableHealthServer(heal); ProcChainMask mask = new ProcChainMask(); mask.AddProc(ProcType.HealPack); self.Heal(heal, mask, true); }
            }
            // Passes DealtDamage, so a pop that damaged nothing gives no reward.
            if (reward.TryAward(attacker, DealtDamage) && log != null) log("CONVICTION dash pop dealt damage");
            if (log != null) log("DASH_POP tags=" + tagged.Count + " live=" + live.Count + " coefficient=" + coefficient + " popped=" + Popped + " expunged=" + Expunged
                + " kills=" + popKills.Count + " single=" + SingleTarget + " echo=" + echo + " heal=" + heal);
        }

        private static void EchoPop(RoR2.CharacterBody attacker, RoR2.HurtBox hurt, float coefficient, FlurryContext ctx, Action<Vector3> impact, Action<string> log)
        {
            // Rechecks everything when the echo fires, since the attacker or target may have died
            // or been destroyed during the delay.
            if (!NetworkServer.active || !attacker || !hurt || !hurt.healthComponent || !hurt.healthComponent.alive) return;
            HealthComponent health = hurt.healthComponent; Vector3 point;
            // Uses the Hit overload without a damage type, and the echo neither expunges nor
            // blocks healing.
            if (!DashStrike.Hit(attacker, hurt, coefficient, PopMath.PopProc, out point)) return;
            try { if (impact != null) impact(point); } catch (Exception exception) { if (log != null) log("DASH_ECHO_POP vfx: " + exception.Message); }
            try
            {
                RoR2.Util.PlaySound("Play_gravekeeper_attack2_shoot", attacker.gameObject);
                RoR2.Util.PlaySound("Play_acolyte_Sacrifice_Crush", attacker.gameObject);
            }
            catch { }
            AcolyteNet.Broadcast(AcolyteNet.FxPopSounds, attacker.gameObject, Vector3.zero, Quaternion.identity, 0f);
            if (log != null) log("DASH_ECHO_POP coefficient=" + coefficient);
            // A kill passes the flurry on to the next enemy.
            if (!health || !health.alive) ctx.Spread(point, health);
        }

        /// <summary>
        /// Marks the combat disposed so Adopt, Sample and Pop return early, and drops both tag
        /// collections.
        /// </summary>
        public void Dispose() { disposed = true; tagged.Clear(); seen.Clear(); }
    }

    /// <summary>The runtime tuning of the dash pop, flurry, and final blow.
    /// PopDelay/FlurryDelay/FinalPause are seconds.</summary>
    public struct DashTuning
    {
        public float PopDelay, FlurryDelay, FlurryDuration, FlurryExponent, FinalPause, FinalCoefficient, SlashCoefficient, HitboxVertical, HitboxSide, FinalScale, HitStop, SecondHang, FinalBurstScale;
        /// <summary>
        /// Each read returns a fresh copy of the defaults, with FinalBurstScale at 1.
        /// </summary>
        public static DashTuning Default
        { get { return new DashTuning { PopDelay = PopMath.DefaultPopDelay, FlurryDelay = PopMath.DefaultFlurryDelay, FlurryDuration = PopMath.DefaultFlurryDuration, FlurryExponent = PopMath.DefaultFlurryExponent,
            FinalPause = PopMath.DefaultFinalPause, FinalCoefficient = PopMath.FinalCoefficient, SlashCoefficient = PopMath.FlurryCoefficient, HitboxVertical = PopMath.DefaultDashHitbox, HitboxSide = PopMath.DefaultDashHitbox, FinalScale = PopMath.DefaultFinalScale,
            HitStop = PopMath.DefaultHitStop, SecondHang = PopMath.DefaultSecondHang, FinalBurstScale = 1f };}}
    }

    /// <summary>Delays the dash pop, then holds a brief hitstop on the bodies it hit.</summary>
    public sealed class PendingPop
    {
        private readonly DashCombat combat; private readonly IDisposable impact; private readonly Action<string> log;
        /// <summary>
        /// linger is how long, in seconds of ticks, the pop is kept after it fires before it
        /// disposes itself.
        /// </summary>
        private float wait, linger = 1.5f, frozen; private readonly float hitStop; private bool popped; public bool Finished { get; private set; }
        // Animators paused for this impact's hitstop, with their previous speeds.
        private readonly List<KeyValuePair<Animator, float>> paused = new List<KeyValuePair<Animator, float>>();

        public PendingPop(DashCombat combat, IDisposable impact, float delay, Action<string> log, float hitStop = 0f)
        { this.combat = combat; this.impact = impact; this.log = log; wait = PopMath.BoundSeconds(delay, PopMath.DefaultPopDelay, 1f); this.hitStop = PopMath.BoundSeconds(hitStop, 0f, .25f); if (log != null) log("DASH_POP scheduled in " + wait + "s tags=" + combat.Tagged + " hitStop=" + this.hitStop); }

        private void Freeze()
        {
            // A zero hitstop pauses nothing.
            if (hitStop <= 0f) return;
            foreach (RoR2.CharacterBody body in combat.PoppedBodies)
            {
                Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
                Animator animator = model ? model.GetComponent<Animator>() : null;
                // Only animators that are still moving are paused, and their speed is saved for
                // Unfreeze.
                if (animator && animator.speed > 0f) { paused.Add(new KeyValuePair<Animator, float>(animator, animator.speed)); animator.speed = 0f; }
                // Clients are told to freeze the body for the same length of time.
                if (body) AcolyteNet.Broadcast(AcolyteNet.FxFreeze, body.gameObject, Vector3.zero, Quaternion.identity, hitStop);
            }
            frozen = hitStop;
        }
        private void Unfreeze()
        {
            foreach (KeyValuePair<Animator, float> pair in paused)
                if (pair.Key && pair.Key.speed == 0f) pair.Key.speed = pair.Value;
            paused.Clear();
        }

        public void Tick(float dt)
        {
            if (Finished) return;
            if (!popped)
            {
                // Counts the delay down with the frame time passed in, and the pop fires on the
                // first tick that reaches zero.
                wait -= dt; if (wait > 0f) return;
                popped = true;
                // combat.Dispose runs even if Pop or Freeze throws, so the combat never pops or
                // tags again.
                try { combat.Pop(); Freeze(); } finally { combat.Dispose(); }
                return;
            }
            // Hitstop and linger count from the next tick. With hitStop .1 and ticks of .05,
            // animators resume on the second tick after the pop.
            if (frozen > 0f) { frozen -= dt; if (frozen <= 0f) Unfreeze(); }
            linger -= dt; if (linger <= 0f) Dispose();
        }

        public void Dispose()
        {
            // A second call does nothing.
            if (Finished) return; Finished = true;
            // Unfreeze here restores animators when disposal comes before the hitstop ends. The
            // impact handle is disposed even if the rest throws.
            try { Unfreeze(); combat.Dispose(); } finally { if (impact != null) impact.Dispose(); }
        }
    }

    /// <summary>Shared state of the flurries started by one dash.</summary>
    public sealed class FlurryContext
    {
        /// <summary>
        /// Tinted while Nkuhana is held or while Spreading has been switched on.
        /// </summary>
        public bool Tinted { get { return Nkuhana || Spreading; } }

        /// <summary>Bookkeeping: +1 per started flurry, -1 per released one.</summary>
        public void Release(HealthComponent h)
        {
            int n;
            // Removes the entry when the last flurry on it is released, so Spread treats the
            // target as free again. A null or unknown key is ignored.
            if (h != null && Active.TryGetValue(h, out n))
            {
                if (n <= 1) Active.Remove(h); else Active[h] = n - 1;
            }
        }
        public readonly RoR2.CharacterBody Attacker; public readonly DashAssets Assets; public readonly float AttackSpeed; public readonly DashTuning Tuning; public readonly Action<string> Log;
        public readonly bool Nkuhana;
        public readonly bool Echo;
        public bool Spreading, Pink; public int Spreads { get; private set; }
        public Action<Vector3, float> FinalBurst;
        /// <summary>Live flurry count per HealthComponent.</summary>
        public readonly Dictionary<RoR2.HealthComponent, int> Active = new Dictionary<RoR2.HealthComponent, int>();

        public FlurryContext(RoR2.CharacterBody attacker, DashAssets assets, float attackSpeed, DashTuning tuning, Action<string> log, Action<DashFlurry> start, bool nkuhana, bool echo)
        { Attacker = attacker; Assets = assets; AttackSpeed = attackSpeed; Tuning = tuning; Log = log; startFlurry = start; Nkuhana = nkuhana; Spreading = nkuhana; Echo = echo; }
        private readonly Action<DashFlurry> startFlurry;

        /// <summary>Roots the target and starts a flurry on it.</summary>
        public bool Start(RoR2.HurtBox target)
        {
            if (!NetworkServer.active || !Attacker || !target || !target.healthComponent || !target.healthComponent.alive) return false;
            RoR2.CharacterBody body = target.healthComponent.body;
            DashFlurry flurry = new DashFlurry(this, target);
            // The root lasts for the flurry's RootSeconds.
            if (body) body.AddTimedBuff(RoR2.RoR2Content.Buffs.Entangle, flurry.RootSeconds);
            int n;
            Active.TryGetValue(target.healthComponent, out n);
            // The flurry is counted before it is handed to the starter, so Spread already sees the
            // target as busy.
            Active[target.healthComponent] = n + 1;
            if (startFlurry != null) startFlurry(flurry);
            return true;
        }

        /// <summary>Nkuhana killing-spread transfer: starts a flurry on the nearest other enemy
        /// within 30 m of the kill, preferring one that has no flurry running.</summary>
        public void Spread(Vector3 from, RoR2.HealthComponent dead)
        {
            // Spreading starts out equal to Nkuhana, and it is a public field.
            if (!Spreading || !NetworkServer.active || !Attacker || !Attacker.healthComponent || !Attacker.healthComponent.alive || !Attacker.teamComponent) return;
            RoR2.HurtBox next = null, fallback = null;
            RoR2.SphereSearch search = new RoR2.SphereSearch { origin = from, radius = AcolyteAnimationTest.Nkuhana.SpreadRadius };
            search.mask = RoR2.LayerIndex.entityPrecise.mask; search.queryTriggerInteraction = QueryTriggerInteraction.Collide;
            List<RoR2.HurtBox> hurtboxes = new List<RoR2.HurtBox>();
            // Candidates come sorted by distance with one hurtbox per entity, so the loop visits
            // the nearest first.
            search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(RoR2.TeamMask.GetEnemyTeams(Attacker.teamComponent.teamIndex)).OrderCandidatesByDistance().FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes(hurtboxes);
            foreach (RoR2.HurtBox candidate in hurtboxes)
            {
                if (!candidate || !candidate.healthComponent || !candidate.healthComponent.alive || candidate.healthComponent == dead || !DashStrike.Enemy(Attacker, candidate)) continue;
                RoR2.HurtBox strike = candidate.hurtBoxGroup && candidate.hurtBoxGroup.mainHurtBox ? candidate.hurtBoxGroup.mainHurtBox : candidate;
                // The nearest valid enemy is kept as the fallback. The first enemy with no running
                // flurry wins and ends the search.
                if (!fallback) fallback = strike;
                if (!Active.ContainsKey(candidate.healthComponent)) { next = strike; break; }
            }
            // If every candidate already has a flurry, the nearest one gets another.
            RoR2.HurtBox target = next ? next : fallback;
            if (!target) { if (Log != null) Log("NKUHANA spread: no enemy within 30 m"); return; }
            int n = Spreads++;
            if (Log != null) Log("NKUHANA spread #" + (n + 1) + " to " + (target.healthComponent.body?.name) + " distance=" + Vector3.Distance(from, target.transform.position));
            Start(target);
        }
    }
}
