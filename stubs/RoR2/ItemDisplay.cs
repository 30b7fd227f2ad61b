// Stand-in for the game's RoR2.ItemDisplay and RoR2.LimbMatcher (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>The shown model of an item a character holds.</summary>
    public class ItemDisplay : MonoBehaviour
    {
    }

    /// <summary>Makes an item display's limbs follow the character's limbs.</summary>
    public class LimbMatcher : MonoBehaviour
    {
    }
}
