// Stand-in for the game's RoR2.LocalUser (the game is not available here).
namespace RoR2
{
    /// <summary>A player on this machine: the profile, the body in play and the UI focus.</summary>
    public class LocalUser
    {
        public UserProfile userProfile { get; set; }

        public CharacterBody cachedBody { get; set; }

        public bool isUIFocused { get; set; }
    }
}
