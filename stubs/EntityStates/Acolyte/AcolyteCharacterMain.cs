// Stand-in for the game's EntityStates.Acolyte.AcolyteCharacterMain (the game is not available here).
namespace EntityStates.Acolyte
{
    /// <summary>
    /// The Acolyte body's main state.
    /// </summary>
    public class AcolyteCharacterMain : GenericCharacterMain
    {
        protected override void GatherInputs()
        {
            base.GatherInputs();
        }
    }
}
