// Stand-in for the game's RoR2.Items.ConvertHealingToAttackSpeedBehavior (the game is not available here).
using UnityEngine;

namespace RoR2.Items
{
    /// <summary>
    /// Item behaviour of N'kuhana's Favor: healing is converted into attack-speed buff stacks.
    /// The static values are its tuning: attack-speed percent gained per percent of health
    /// healed, and the shortest and longest duration of a stack.
    /// </summary>
    public class ConvertHealingToAttackSpeedBehavior : MonoBehaviour
    {
        public static float healPercentToAttackSpeedConversion = 1f;
        public static float minBuffDuration = 1f;
        public static float maxBuffDuration = 5f;
    }
}
