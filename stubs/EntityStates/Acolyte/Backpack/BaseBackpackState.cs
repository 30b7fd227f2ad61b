// Stand-in for the game's EntityStates.Acolyte.Backpack.BaseBackpackState (the game is not available here).
namespace EntityStates.Acolyte.Backpack
{
    /// <summary>
    /// A timed state of the backpack machine: it lasts duration seconds (set before or during
    /// OnEnter), then the authority returns the machine to main.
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
            if (isAuthority && remaining <= 0f) outer.SetNextStateToMain();
        }
    }
}
