// Stand-in for the game's EntityStates.Acolyte.Backpack.ReaperActivate (the game is not available here).
using RoR2;

namespace EntityStates.Acolyte.Backpack
{
    /// <summary>
    /// The Harvester form (the Litany): on entry the body swaps to the reaper form; it lasts its
    /// duration, then the machine moves on to Return.
    /// </summary>
    public class ReaperActivate : BaseBackpackState
    {
        public ReaperActivate()
        {
            duration = 10f;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            AcolyteBodySwapController swap = outer.GetComponent<AcolyteBodySwapController>();
            if (swap && !swap.isReaperForm) swap.SwapBodyInternal(true);
        }

        protected override void OnDurationEnd()
        {
            outer.SetNextState(new Return());
        }
    }
}
