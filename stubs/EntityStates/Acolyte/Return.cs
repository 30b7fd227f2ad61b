// Stand-in for the game's EntityStates.Acolyte.Return (the game is not available here).
using RoR2;

namespace EntityStates.Acolyte
{
    /// <summary>
    /// Leaving the Harvester form, at the end of the Litany or early from the Harvester's
    /// special: on entry the body swaps back and the transformation is over; a short state that
    /// then returns to main.
    /// </summary>
    public class Return : BaseState
    {
        public float duration = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            AcolyteBodySwapController swap = outer.GetComponent<AcolyteBodySwapController>();
            if (swap && swap.isReaperForm) swap.SwapBodyInternal(false);
            AcolyteFormController form = outer.GetComponent<AcolyteFormController>();
            if (form) form.inTransformation = false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }
    }
}
