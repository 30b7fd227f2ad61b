// Stand-in for the game's RoR2.TeamIndex and RoR2.TeamMask (the game is not available here).
namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2,
        Count = 3,
    }

    /// <summary>A set of teams.</summary>
    public struct TeamMask
    {
        private byte mask;

        public bool HasTeam(TeamIndex teamIndex)
        {
            return teamIndex >= TeamIndex.Neutral && teamIndex < TeamIndex.Count && (mask & (1 << (int)teamIndex)) != 0;
        }

        /// <summary>Every team other than the given one and the neutral team.</summary>
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask result = default(TeamMask);
            for (TeamIndex other = TeamIndex.Player; other < TeamIndex.Count; other++)
            {
                if (other != teamIndex) result.mask |= (byte)(1 << (int)other);
            }
            return result;
        }
    }
}
