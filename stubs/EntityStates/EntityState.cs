// Stand-in for the game's EntityStates.EntityState (the game is not available here).
using RoR2;
using UnityEngine;

namespace EntityStates
{
    /// <summary>
    /// One state of an EntityStateMachine. The machine sets outer, then calls OnEnter, FixedUpdate
    /// and Update while the state runs, and OnExit when it is replaced.
    /// </summary>
    public class EntityState
    {
        /// <summary>The machine running this state; set by the machine before OnEnter.</summary>
        public EntityStateMachine outer;

        /// <summary>Seconds of fixed steps since OnEnter.</summary>
        protected float fixedAge;

        /// <summary>The body of the machine's object, or null without a machine or body.</summary>
        protected CharacterBody characterBody
        {
            get { return outer ? outer.commonComponents.characterBody : null; }
        }

        /// <summary>True where this peer has authority over the machine's object.</summary>
        protected bool isAuthority
        {
            get { return outer && Util.HasEffectiveAuthority(outer.gameObject); }
        }

        protected InputBankTest inputBank
        {
            get { return outer ? outer.commonComponents.inputBank : null; }
        }

        protected CharacterMotor characterMotor
        {
            get { return outer ? outer.commonComponents.characterMotor : null; }
        }

        protected TeamComponent teamComponent
        {
            get { return outer ? outer.commonComponents.teamComponent : null; }
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += GetDeltaTime();
        }

        public virtual void Update()
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        /// <summary>The length of one fixed step.</summary>
        protected float GetDeltaTime()
        {
            return Time.fixedDeltaTime;
        }

        /// <summary>Finds a child of the model by its ChildLocator name; null when absent.</summary>
        protected Transform FindModelChild(string childName)
        {
            CharacterBody body = characterBody;
            if (!body || !body.modelLocator || !body.modelLocator.modelTransform) return null;
            ChildLocator locator = body.modelLocator.modelTransform.GetComponent<ChildLocator>();
            if (!locator) return null;
            int index = locator.FindChildIndex(childName);
            return index < 0 ? null : locator.FindChild(index);
        }

        /// <summary>Gives the motor an upward speed of at least the given value.</summary>
        protected void SmallHop(CharacterMotor motor, float upwardVelocity)
        {
            if (!motor) return;
            Vector3 velocity = motor.velocity;
            velocity.y = Mathf.Max(velocity.y, upwardVelocity);
            motor.velocity = velocity;
        }

        /// <summary>
        /// Turns the body to face the horizontal aim, as aiming does for the given time.
        /// </summary>
        protected void StartAimMode(float duration, bool snap)
        {
            CharacterBody body = characterBody;
            if (duration <= 0f || !body || !body.inputBank || !body.characterDirection) return;
            Vector3 facing = Vector3.ProjectOnPlane(body.inputBank.aimDirection, Vector3.up);
            if (facing.sqrMagnitude > 0f) body.characterDirection.forward = facing.normalized;
        }
    }
}
