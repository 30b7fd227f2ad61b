// Stand-in for the game's RoR2.ItemDef (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>Description of an item; inventories count items by definition.</summary>
    public class ItemDef : ScriptableObject
    {
    }
}
