// Stand-in for the game's RoR2.LocalUserManager (the game is not available here).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RoR2
{
    /// <summary>The players on this machine.</summary>
    public static class LocalUserManager
    {
        private static readonly List<LocalUser> localUsersList = new List<LocalUser>();

        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList =
            new ReadOnlyCollection<LocalUser>(localUsersList);

        /// <summary>Signs a player in on this machine.</summary>
        public static LocalUser AddUser(UserProfile userProfile)
        {
            LocalUser user = new LocalUser { userProfile = userProfile };
            localUsersList.Add(user);
            return user;
        }
    }
}
