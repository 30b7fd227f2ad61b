/*
 * Reserves the character's special skill for a caller-supplied state and charges stock only when
 * that state actually runs. TryQueue checks authority, life and an exact skill-definition
 * contract, queues the state on the weapon machine, and records the slot and machines without
 * spending anything. Commit, called with the running state, checks everything again and deducts
 * stock once. Clear drops the reservation without a refund, and BlockRecharge reports when a paid
 * state is still pending or playing.
 */
using System;
using System.Reflection;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AcolyteAnimationTest {
public sealed class SharedSpecial {
    /// <summary>
    /// Reads the machine's queued state by reflection. If the field is absent, TryQueue always
    /// rejects.
    /// </summary>
    readonly FieldInfo nextState = typeof(EntityStateMachine).GetField("nextState", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    GenericSkill slot;
    SkillDef definition;
    EntityStateMachine machine;
    EntityStateMachine slotMachine;
    EntityState paid;
    bool committed;
    public Action<string> Diagnostic;
    /// <summary>
    /// The reservation is live while its state is the machine's current state or its queued next
    /// state.
    /// </summary>
    bool PendingOrPlaying => paid != null && machine && (machine.state == paid || nextState.GetValue(machine) == paid);
    public bool TryQueue(CharacterBody body, EntityStateMachine weapon, EntityState next) {
        if (!body || !body.hasEffectiveAuthority || !body.skillLocator || !body.healthComponent || !body.healthComponent.alive ||
            !weapon || next == null || nextState == null || PendingOrPlaying) return Reject("authority/body/pending reservation");
        // Any earlier reservation is dropped here. It cannot be live, because PendingOrPlaying was
        // just checked.
        Clear();
        var candidate = body.skillLocator.special;
        var source = candidate ? candidate.skillDef : null;
        // Also allows the skill to run on a separate machine named Sacrifice that sits on the
        // weapon's object.
        bool explicitSacrifice = candidate && candidate.stateMachine != null && candidate.stateMachine != weapon &&
            candidate.stateMachine.customName == "Sacrifice" && candidate.stateMachine.gameObject == weapon.gameObject;
        if (explicitSacrifice && (NativeSacrifice(candidate.stateMachine.state) || NativeSacrifice(nextState.GetValue(candidate.stateMachine) as EntityState)))
            return Reject("native Sacrifice already in progress on its own machine");
        // The definition must be exactly SkillDef with this token and activation state and one
        // stock per use, and the slot must be ready with a finite positive recharge. The weapon
        // may have only a pending main state.
        if (!candidate || !source || source.GetType() != typeof(SkillDef) || (candidate.stateMachine != weapon && !explicitSacrifice) || source.skillNameToken != "ACOLYTE_SPECIAL_NAME" ||
            source.activationState.stateType != typeof(global::EntityStates.Acolyte.Weapon.AimSacrifice) || source.requiredStock != 1 || source.stockToConsume != 1 ||
            source.isCooldownBlockedUntilManuallyReset || candidate.stock < 1 || !candidate.IsReady() || candidate.isCooldownBlocked ||
            !Finite(candidate.GetFinalRechargeInterval()) || (weapon.HasPendingState() && !weapon.IsPendingMainState()))
            return Reject("native Special contract/readiness/stock/pending state");
        if (!weapon.SetInterruptState(next, InterruptPriority.Skill)) return Reject("interrupt priority");
        // SetInterruptState can succeed while a different object ends up queued. This reference
        // check ensures the reserved state is the one that will run.
        if (nextState.GetValue(weapon) != next) return Reject("nextStateModifier replaced request");
        slot = candidate; definition = source; machine = weapon; slotMachine = candidate.stateMachine; paid = next;
        Diagnostic?.Invoke("STOCK_RESERVED machine=" + weapon.customName + " sacrificeMachine=" + (candidate.stateMachine ? candidate.stateMachine.customName : "none") + " stock=" + candidate.stock + " recharge=" + candidate.rechargeStopwatch + " spent=0");
        return true;
    }
    /// <summary>
    /// A reservation stays valid only while the slot keeps the same definition and machine.
    /// </summary>
    public bool IsReserved(EntityState state) => paid != null && state != null && ReferenceEquals(paid, state) && slot && slot.skillDef == definition && slot.stateMachine == slotMachine;
    public bool IsPaid(EntityState state) => committed && IsReserved(state);
    public bool Commit(CharacterBody body, EntityState state) {
        if (committed || !IsReserved(state) || !machine || machine.state != state || !body || !body.hasEffectiveAuthority || !body.healthComponent || !body.healthComponent.alive ||
            !body.skillLocator || body.skillLocator.special != slot || slot.stock < definition.requiredStock || slot.isCooldownBlocked) return Reject("entry reservation/authority/stock changed");
        // The flag is set before stock is deducted, so a second Commit rejects even if the
        // callback below throws.
        committed = true;
        slot.DeductStock(definition.stockToConsume);
        if (definition.resetCooldownTimerOnUse) slot.rechargeStopwatch = 0f;
        Diagnostic?.Invoke("STOCK_COMMITTED machine=" + machine.customName + " stock=" + slot.stock + " recharge=" + slot.rechargeStopwatch + " spent=1");
        // An exception from the activation callback is logged and swallowed, and the stock stays
        // spent.
        if (!definition.suppressSkillActivation) try { body.OnSkillActivated(slot); } catch (Exception e) { Diagnostic?.Invoke("STOCK activation callback threw after commit: " + e.Message); }
        return true;
    }
    public bool BlockRecharge(GenericSkill skill) => skill != null && ReferenceEquals(skill, slot) && IsPaid(paid) && definition.beginSkillCooldownOnSkillEnd && PendingOrPlaying;
    public void Clear() {
        // Nothing is refunded: committed stock stays spent after release.
        if (paid != null) Diagnostic?.Invoke("STOCK_RELEASE committed=" + committed + " stock=" + (slot ? slot.stock : -1) + " refunded=0");
        paid = null; slot = null; definition = null; machine = null; slotMachine = null; committed = false;
    }
    bool Reject(string reason) { Diagnostic?.Invoke("STOCK_REQUEST_REJECT reason=" + reason + " mutation=none"); return false; }
    static bool NativeSacrifice(EntityState s) => s is global::EntityStates.Acolyte.Weapon.AimSacrifice || s is global::EntityStates.Acolyte.Weapon.Sacrifice;
    static bool Finite(float f) => !float.IsNaN(f) && !float.IsInfinity(f) && f > 0f;
}
}
