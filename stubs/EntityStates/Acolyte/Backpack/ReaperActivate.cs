// Stand-in for the game's EntityStates.Acolyte.Backpack.ReaperActivate (the game is not available here).
namespace EntityStates.Acolyte.Backpack
{
    /// <summary>
    /// The Harvester form's activation (the Litany); it lasts its duration.
    /// </summary>
    public class ReaperActivate : BaseBackpackState
    {
        public ReaperActivate()
        {
            duration = 10f;
        }
    }
}
