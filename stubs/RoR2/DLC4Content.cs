// Stand-in for the game's RoR2.DLC4Content (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>Items and buffs of the fourth expansion that the Acolyte uses.</summary>
    public static class DLC4Content
    {
        public static class Items
        {
            /// <summary>N'kuhana's Favor: healing turns into attack speed; +20 armour.</summary>
            public static ItemDef ConvertHealingToAttackSpeed = Item("ConvertHealingToAttackSpeed");

            /// <summary>N'kuhana's Grace: regainable health from healing.</summary>
            public static ItemDef StealBackHealth = Item("StealBackHealth");
        }

        public static class Buffs
        {
            public static BuffDef AcoStealBackHealthBuff = Buff("bdAcoStealBackHealthBuff", new Color(0.85f, 0.2f, 0.3f), true, false);
            public static BuffDef AcolyteSoul = Buff("bdAcolyteSoul", new Color(0.6f, 0.8f, 1f), true, false);
            public static BuffDef SoulBranded = Buff("bdSoulBranded", new Color(0.9f, 0.3f, 0.5f), false, false);
            public static BuffDef WakeTarget = Buff("bdWakeTarget", new Color(0.3f, 0.7f, 0.35f), false, true);
        }

        private static ItemDef Item(string name)
        {
            ItemDef def = ScriptableObject.CreateInstance<ItemDef>();
            def.name = name;
            return def;
        }

        private static BuffDef Buff(string name, Color color, bool canStack, bool isDebuff)
        {
            BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = name;
            def.buffColor = color;
            def.canStack = canStack;
            def.isDebuff = isDebuff;
            def.iconSprite = new Sprite { name = "tex" + name.Substring(2) + "Icon" };
            BuffCatalog.Register(def);
            return def;
        }
    }
}
