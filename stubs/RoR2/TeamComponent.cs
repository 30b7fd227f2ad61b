// Stand-in for the game's RoR2.TeamComponent (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>The team a body fights for.</summary>
    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }
}
