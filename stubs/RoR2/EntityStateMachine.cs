// Stand-in for the game's RoR2.EntityStateMachine (the game is not available here).
using System.Runtime.CompilerServices;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Runs one EntityState at a time. A requested next state replaces the current one at the
    /// next fixed step; the current state gets FixedUpdate and Update while it runs.
    /// </summary>
    public class EntityStateMachine : MonoBehaviour
    {
        /// <summary>The components of the machine's object that states use.</summary>
        public struct CommonComponentCache
        {
            public readonly CharacterBody characterBody;
            public readonly CharacterMotor characterMotor;
            public readonly InputBankTest inputBank;
            public readonly SkillLocator skillLocator;
            public readonly TeamComponent teamComponent;

            public CommonComponentCache(GameObject gameObject)
            {
                characterBody = gameObject.GetComponent<CharacterBody>();
                characterMotor = gameObject.GetComponent<CharacterMotor>();
                inputBank = gameObject.GetComponent<InputBankTest>();
                skillLocator = gameObject.GetComponent<SkillLocator>();
                teamComponent = gameObject.GetComponent<TeamComponent>();
            }
        }

        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state;
        public CommonComponentCache commonComponents;

        private EntityState nextState;

        public bool destroying { get; private set; }

        /// <summary>The machine on the object with the given name, or null.</summary>
        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
            {
                if (machine.customName == customName) return machine;
            }
            return null;
        }

        private void Awake()
        {
            commonComponents = new CommonComponentCache(gameObject);
        }

        private void Start()
        {
            commonComponents = new CommonComponentCache(gameObject);
            if (state != null || nextState != null) return;
            EntityState initial = EntityStateCatalog.InstantiateState(initialStateType.stateType)
                ?? EntityStateCatalog.InstantiateState(mainStateType.stateType);
            if (initial != null) SetState(initial);
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            if (state != null) state.FixedUpdate();
        }

        private void Update()
        {
            if (state != null) state.Update();
        }

        private void OnDestroy()
        {
            destroying = true;
            if (state != null)
            {
                state.OnExit();
                state = null;
            }
        }

        /// <summary>Ends the current state and enters the new one at once.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            nextState = null;
            if (!commonComponents.characterBody) commonComponents = new CommonComponentCache(gameObject);
            newState.outer = this;
            if (state != null) state.OnExit();
            state = newState;
            state.OnEnter();
        }

        /// <summary>Requests the state to enter at the next fixed step.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            SetNextState(EntityStateCatalog.InstantiateState(mainStateType.stateType));
        }

        /// <summary>
        /// Requests the state when its priority is at least the current state's minimum
        /// interrupt priority; returns whether it was requested.
        /// </summary>
        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (newNextState == null) return false;
            if (state != null && interruptPriority < state.GetMinimumInterruptPriority()) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState()
        {
            return nextState != null;
        }

        public bool IsPendingMainState()
        {
            return nextState != null && nextState.GetType() == mainStateType.stateType;
        }
    }
}
