// Stand-in for the game's RoR2.UserProfile (the game is not available here).
namespace RoR2
{
    /// <summary>A player's saved preferences.</summary>
    public class UserProfile
    {
        public bool toggleAcolyteInvert;
    }
}
