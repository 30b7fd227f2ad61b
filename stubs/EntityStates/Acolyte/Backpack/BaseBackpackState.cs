// Stand-in for the game's EntityStates.Acolyte.Backpack.BaseBackpackState (the game is not available here).
namespace EntityStates.Acolyte.Backpack
{
    /// <summary>
    /// A timed state of the backpack machine: it lasts duration seconds (set before or during
    /// OnEnter), then the authority moves the machine on (to main unless the state says
    /// otherwise).
    /// </summary>
    public class BaseBackpackState : BaseState
    {
        public float duration = 1f;

        /// <summary>Seconds left before the state ends.</summary>
        protected float remaining;

        public override void OnEnter()
        {
            base.OnEnter();
            remaining = duration;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            remaining -= GetDeltaTime();
            if (isAuthority && remaining <= 0f) OnDurationEnd();
        }

        /// <summary>What follows the state once its time is up.</summary>
        protected virtual void OnDurationEnd()
        {
            outer.SetNextStateToMain();
        }
    }
}
