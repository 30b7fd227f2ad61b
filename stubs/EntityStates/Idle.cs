// Stand-in for the game's EntityStates.Idle (the game is not available here).
namespace EntityStates
{
    /// <summary>
    /// A state that does nothing; the usual main state of a weapon machine.
    /// </summary>
    public class Idle : EntityState
    {
    }
}
