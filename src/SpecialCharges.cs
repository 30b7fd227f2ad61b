/*
 * Keeps Blood Lance's missing charges recharging on remembered claw durations on the server
 * instead of the native interval. MarkClaw binds one skill slot and its definition, sizes the
 * ledger to the missing stock and records a bounded claw duration. Apply then lets the ledger
 * rewrite the recharge stopwatch and forces the skill to recalculate its interval through
 * reflection, and Calculate returns that interval. Sync re-applies as stock changes, and Release
 * unbinds once the ledger is empty so the native interval returns.
 */
using System;
using System.Reflection;
using EntityStates.Acolyte.Weapon;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
	/// <summary>
	/// The server-side custody of Blood Lance's native charges.
	///
	/// Remembered claw durations replace the native recharge interval while they
	/// are pending. The tracked slot and its skill definition must stay the same
	/// authoritative instance; any mismatch lets native GenericSkill code run.
	/// </summary>
	public sealed class SpecialCharges
	{
		/// <summary>
		/// Looked up once; when the lookup fails, MarkClaw refuses, Valid fails and Release skips
		/// the invoke, so nothing calls it.
		/// </summary>
		private static readonly MethodInfo recalculate =
			typeof(GenericSkill).GetMethod("RecalculateFinalRechargeInterval",
				BindingFlags.Instance | BindingFlags.NonPublic);
		private readonly ChargeLedger ledger = new ChargeLedger();
		private GenericSkill slot;
		private SkillDef definition;
		public Action<string> Diagnostic;

		public int Remembered
		{
			get
			{
				return ledger.Count;
			}
		}

		private static bool Contract(GenericSkill s)
		{
			// Accepts only the sacrifice-aiming special with no manual-reset block and no cooldown
			// override, on a body with effective authority.
			return s && s.skillDef && s.skillDef.skillNameToken == "ACOLYTE_SPECIAL_NAME" &&
				s.skillDef.activationState.stateType == typeof(AimSacrifice) &&
				!s.skillDef.isCooldownBlockedUntilManuallyReset &&
				s.cooldownOverride <= 0f && s.characterBody &&
				s.characterBody.hasEffectiveAuthority;
		}

		private bool Valid(GenericSkill s)
		{
			return recalculate != null && NetworkServer.active && s && s == slot &&
				s.skillDef == definition && Contract(s);
		}

		public bool MarkClaw(GenericSkill skill, float seconds)
		{
			if (recalculate == null || !NetworkServer.active || !Contract(skill)) return false;
			// A different slot or definition drops every remembered duration, because they belong
			// to the previous binding.
			if (skill != slot || skill.skillDef != definition)
			{
				ledger.Clear();
				slot = skill;
				definition = skill.skillDef;
			}
			// The ledger is brought to missing - 1 entries before this claw's own entry is added;
			// for example, maxStock 3 and stock 1 give missing 2, so one earlier entry is kept or
			// seeded.
			int missing = skill.maxStock - skill.stock;
			if (ledger.Count > missing - 1)
			{
				float elapsed;
				if (ledger.Reconcile(missing - 1, skill.rechargeStopwatch, out elapsed))
					skill.rechargeStopwatch = elapsed;
			}
			else
			{
				ledger.Seed(missing - 1);
			}
			ledger.MarkContextual(ClawVfx.Bound(seconds, 5.5f, 0.5f, 10f));
			Apply(skill, missing, "claw");
			return true;
		}

		public void Sync(GenericSkill skill)
		{
			if (!slot)
			{
				if (definition != null) Clear();
				return;
			}
			if (skill != slot) return;
			if (!Valid(skill)) return;
			Apply(skill, skill.maxStock - skill.stock, "sync");
			// Once the ledger is empty, the binding is dropped so native recharge resumes.
			if (ledger.Count == 0) Release();
		}

		public void SyncActive()
		{
			if (slot) Sync(slot);
			else if (definition != null) Clear();
		}

		private void Apply(GenericSkill skill, int missing, string reason)
		{
			float elapsed;
			// When Reconcile reports no change, the stopwatch, the interval and the diagnostic are
			// all left untouched.
			if (!ledger.Reconcile(missing, skill.rechargeStopwatch, out elapsed)) return;
			skill.rechargeStopwatch = elapsed;
			recalculate.Invoke(skill, null);
			Diagnostic?.Invoke("CHARGES " + reason + " remembered=" + ledger.Count +
				" stock=" + skill.stock + "/" + skill.maxStock + " active=" +
				(ledger.Count == 0 ? "none" : ledger.ActiveIsNative ? "sacrifice(native)" :
					"claw(" + ledger.ActiveSeconds + "s)") + " stopwatch=" + elapsed +
				" interval=" + skill.GetFinalRechargeInterval());
		}

		public float Calculate(GenericSkill skill, float native)
		{
			if (!Valid(skill) || ledger.Count == 0 || ledger.ActiveIsNative) return native;
			float duration = ledger.ActiveSeconds;
			// For example, a 6 s claw with cooldownScale 0.5 and flat reduction 1 gives min(6,
			// max(0.5, 2)) = 2 s, plus any temporary penalty; before the penalty, the result never
			// exceeds the claw duration.
			float result = Mathf.Min(duration,
					Mathf.Max(0.5f,
						duration * skill.cooldownScale - skill.flatCooldownReduction)) +
				skill.temporaryCooldownPenalty;
			return float.IsNaN(result) || float.IsInfinity(result) || result <= 0f
				? native : result;
		}

		private void Release()
		{
			GenericSkill restore = slot;
			slot = null;
			definition = null;
			ledger.Clear();
			// Recalculating after unbinding makes Calculate fail Valid and hand back the native
			// interval.
			if (restore && recalculate != null) recalculate.Invoke(restore, null);
		}

		public void Clear()
		{
			Release();
		}
	}
}
