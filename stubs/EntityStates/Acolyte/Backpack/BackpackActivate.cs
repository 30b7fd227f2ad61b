// Stand-in for the game's EntityStates.Acolyte.Backpack.BackpackActivate (the game is not available here).
namespace EntityStates.Acolyte.Backpack
{
    /// <summary>
    /// The backpack's activation (the Echo form's transformation).
    /// </summary>
    public class BackpackActivate : BaseBackpackState
    {
        public BackpackActivate()
        {
            duration = 8f;
        }

        public override void OnEnter()
        {
            base.OnEnter();
        }
    }
}
