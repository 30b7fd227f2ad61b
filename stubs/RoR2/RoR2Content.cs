// Stand-in for the game's RoR2.RoR2Content (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>Items and buffs of the base game that the Acolyte uses.</summary>
    public static class RoR2Content
    {
        public static class Items
        {
            /// <summary>N'kuhana's Opinion.</summary>
            public static ItemDef NovaOnHeal = Item("NovaOnHeal");
        }

        public static class Buffs
        {
            public static BuffDef HealingDisabled = Buff("bdHealingDisabled", new Color(0.6f, 0.3f, 0.3f), true);
            public static BuffDef Entangle = Buff("bdEntangle", new Color(0.4f, 0.7f, 0.3f), true);
            public static BuffDef HiddenInvincibility = Buff("bdHiddenInvincibility", Color.white, false);
        }

        private static ItemDef Item(string name)
        {
            ItemDef def = ScriptableObject.CreateInstance<ItemDef>();
            def.name = name;
            return def;
        }

        /// <summary>
        /// This stub builds each buff with a fixed colour and flags, while the game loads its buff
        /// definitions from content assets.
        /// </summary>
        private static BuffDef Buff(string name, Color color, bool isDebuff)
        {
            BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = name;
            def.buffColor = color;
            def.isDebuff = isDebuff;
            def.isHidden = !isDebuff;
            BuffCatalog.Register(def);
            return def;
        }
    }
}
