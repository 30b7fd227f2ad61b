// Stand-in for the game's RoR2.GenericSkill (the game is not available here).
using System.Runtime.CompilerServices;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// A skill slot on a body: the assigned skill, its stock and its cooldown. Stock comes back
    /// one at a time each recharge interval; using the skill starts its state on the slot's
    /// state machine.
    /// </summary>
    public class GenericSkill : MonoBehaviour
    {
        public float cooldownScale = 1f;
        public float flatCooldownReduction;
        public float temporaryCooldownPenalty;

        private float finalRechargeInterval;

        public SkillDef baseSkill { get; set; }

        public SkillDef skillDef { get; private set; }

        public EntityStateMachine stateMachine { get; set; }

        private CharacterBody characterBodyValue;

        public CharacterBody characterBody
        {
            get
            {
                if (!characterBodyValue && gameObject) characterBodyValue = GetComponent<CharacterBody>();
                return characterBodyValue;
            }
        }

        public int stock { get; set; }

        public int maxStock { get; private set; } = 1;

        /// <summary>The stock of the slot's own skill, kept aside while another skill overrides it.</summary>
        public int baseStock
        {
            get { return skillDef == baseSkill ? stock : hiddenBaseStock; }
            set { if (skillDef == baseSkill) stock = value; else hiddenBaseStock = value; }
        }

        private int hiddenBaseStock;
        private float hiddenRechargeStopwatch;
        private EntityStateMachine baseStateMachine;

        public float rechargeStopwatch { get; set; }

        public float cooldownOverride { get; set; }

        public bool isCooldownBlocked { get; private set; }

        /// <summary>Stocks regained per second.</summary>
        public float rechargeRate
        {
            get { return finalRechargeInterval > 0f ? 1f / finalRechargeInterval : 0f; }
        }

        private void Start()
        {
            if (!skillDef && baseSkill) AssignSkill(baseSkill);
        }

        private void FixedUpdate()
        {
            RunRecharge(Time.fixedDeltaTime, true);
        }

        /// <summary>Puts the skill in the slot with a full stock and a fresh cooldown.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AssignSkill(SkillDef newSkillDef)
        {
            skillDef = newSkillDef;
            if (!baseSkill) baseSkill = newSkillDef;
            isCooldownBlocked = false;
            RecalculateValues();
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        internal void RecalculateValues()
        {
            maxStock = skillDef ? Mathf.Max(1, skillDef.baseMaxStock) : 1;
            RecalculateFinalRechargeInterval();
        }

        /// <summary>
        /// The cooldown override when set; otherwise the skill's interval scaled and reduced, at
        /// least half a second and never above the raw interval, plus any penalty. Skills whose
        /// restock follows attack speed divide it by the body's attack speed.
        /// </summary>
        private void RecalculateFinalRechargeInterval()
        {
            if (cooldownOverride > 0f)
            {
                finalRechargeInterval = cooldownOverride;
                return;
            }
            float interval = skillDef ? skillDef.baseRechargeInterval : 0f;
            float result = Mathf.Min(interval, Mathf.Max(0.5f, interval * cooldownScale - flatCooldownReduction)) + temporaryCooldownPenalty;
            if (skillDef && skillDef.attackSpeedBuffsRestockSpeed && characterBody && characterBody.attackSpeed > 0f)
                result /= characterBody.attackSpeed;
            finalRechargeInterval = result;
        }

        public float GetFinalRechargeInterval()
        {
            return finalRechargeInterval;
        }

        public int GetBaseMaxStock()
        {
            return baseSkill ? Mathf.Max(1, baseSkill.baseMaxStock) : maxStock;
        }

        public bool IsReady()
        {
            return skillDef && !isCooldownBlocked && stock >= skillDef.requiredStock;
        }

        public void DeductStock(int count)
        {
            stock = Mathf.Max(0, stock - count);
        }

        public void AddOneStock()
        {
            stock += 1;
        }

        /// <summary>
        /// Starts the skill's state when ready: the state machine takes it as an interruption,
        /// the stock is paid and the body is told.
        /// </summary>
        public bool ExecuteIfReady()
        {
            if (!IsReady() || !stateMachine) return false;
            EntityState state = EntityStateCatalog.InstantiateState(skillDef.activationState.stateType);
            if (state == null || !stateMachine.SetInterruptState(state, InterruptPriority.Skill)) return false;
            DeductStock(skillDef.stockToConsume);
            if (skillDef.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
            if (skillDef.isCooldownBlockedUntilManuallyReset) isCooldownBlocked = true;
            if (!skillDef.suppressSkillActivation && characterBody) characterBody.OnSkillActivated(this);
            return true;
        }

        /// <summary>
        /// Puts another skill in the slot, with a full stock, optionally run on another state
        /// machine; the own skill's stock and cooldown wait unchanged until the override ends.
        /// </summary>
        internal void SetSkillOverride(SkillDef overrideSkill, EntityStateMachine machine)
        {
            if (!overrideSkill) return;
            if (skillDef == baseSkill)
            {
                hiddenBaseStock = stock;
                hiddenRechargeStopwatch = rechargeStopwatch;
                baseStateMachine = stateMachine;
            }
            skillDef = overrideSkill;
            if (machine) stateMachine = machine;
            isCooldownBlocked = false;
            RecalculateValues();
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        /// <summary>Gives the slot back its own skill with the stock it kept.</summary>
        internal void UnsetSkillOverride()
        {
            if (skillDef == baseSkill) return;
            skillDef = baseSkill;
            if (baseStateMachine) stateMachine = baseStateMachine;
            isCooldownBlocked = false;
            RecalculateValues();
            stock = Mathf.Min(hiddenBaseStock, maxStock);
            rechargeStopwatch = hiddenRechargeStopwatch;
        }

        /// <summary>Refills the stock and clears the cooldown.</summary>
        internal void Refill()
        {
            isCooldownBlocked = false;
            rechargeStopwatch = 0f;
            stock = maxStock;
        }

        /// <summary>
        /// Advances the cooldown while stock is missing; each full interval gives one stock back.
        /// A skill that begins its cooldown on skill end waits while its state runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunRecharge(float dt, bool canRecharge)
        {
            if (!canRecharge || !skillDef || isCooldownBlocked) return;
            if (stock >= maxStock)
            {
                rechargeStopwatch = 0f;
                return;
            }
            if (skillDef.beginSkillCooldownOnSkillEnd && stateMachine && stateMachine.state != null
                && stateMachine.state.GetType() == skillDef.activationState.stateType) return;
            rechargeStopwatch += dt;
            if (finalRechargeInterval <= 0f || rechargeStopwatch >= finalRechargeInterval)
            {
                rechargeStopwatch = finalRechargeInterval > 0f ? rechargeStopwatch - finalRechargeInterval : 0f;
                stock += 1;
            }
        }
    }
}
