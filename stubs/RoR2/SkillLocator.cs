// Stand-in for the game's RoR2.SkillLocator (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>The body's four skill slots.</summary>
    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;

        /// <summary>Refills every slot and clears its cooldown.</summary>
        public void ResetSkills()
        {
            if (primary) primary.Refill();
            if (secondary) secondary.Refill();
            if (utility) utility.Refill();
            if (special) special.Refill();
        }

        internal void RecalculateSkills()
        {
            if (primary) primary.RecalculateValues();
            if (secondary) secondary.RecalculateValues();
            if (utility) utility.RecalculateValues();
            if (special) special.RecalculateValues();
        }
    }
}
