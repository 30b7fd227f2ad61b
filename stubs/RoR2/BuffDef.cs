// Stand-in for the game's RoR2.BuffDef and RoR2.BuffIndex (the game is not available here).
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1,
    }

    /// <summary>
    /// Description of a buff. Its index is None until the BuffCatalog enters it: the game's own
    /// buffs, and those of the loaded content packs.
    /// </summary>
    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public Sprite iconSprite;
        public bool canStack;
        public bool isDebuff;
        public bool isCooldown;
        public bool isHidden;
    }
}
