// Stand-in for the game's EntityStates.Acolyte.Backpack.BackpackActivate (the game is not available here).
namespace EntityStates.Acolyte.Backpack
{
    /// <summary>
    /// The backpack's activation when the Litany is invoked: she is still the Acolyte while it
    /// opens, then the machine moves on to ReaperActivate (the Harvester form).
    /// </summary>
    public class BackpackActivate : BaseBackpackState
    {
        public BackpackActivate()
        {
            duration = 2f;
        }

        public override void OnEnter()
        {
            base.OnEnter();
        }

        protected override void OnDurationEnd()
        {
            outer.SetNextState(new ReaperActivate());
        }
    }
}
