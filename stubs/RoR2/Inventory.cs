// Stand-in for the game's RoR2.Inventory (the game is not available here).
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>The items a master holds, with their counts.</summary>
    public class Inventory : NetworkBehaviour
    {
        private readonly Dictionary<ItemDef, int> itemCounts = new Dictionary<ItemDef, int>();

        public event Action onInventoryChanged;

        /// <summary>Adds (or, with a negative count, removes) items.</summary>
        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            if (!itemDef || count == 0) return;
            int held;
            itemCounts.TryGetValue(itemDef, out held);
            int next = Math.Max(0, held + count);
            if (next == held) return;
            if (next == 0) itemCounts.Remove(itemDef);
            else itemCounts[itemDef] = next;
            onInventoryChanged?.Invoke();
        }

        /// <summary>The number of the item that counts for its effects.</summary>
        public int GetItemCountEffective(ItemDef itemDef)
        {
            if (!itemDef) return 0;
            int held;
            itemCounts.TryGetValue(itemDef, out held);
            return held;
        }
    }
}
