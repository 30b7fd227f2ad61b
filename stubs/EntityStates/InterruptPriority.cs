// Stand-in for the game's EntityStates.InterruptPriority (the game is not available here).
namespace EntityStates
{
    /// <summary>
    /// How hard a state is to interrupt; a new state may replace the current one only when its
    /// priority is at least the current state's minimum.
    /// </summary>
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill
    }
}
