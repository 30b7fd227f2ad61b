// Stand-in for the game's RoR2.BuffDef and RoR2.BuffIndex (the game is not available here).
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1,
    }

    /// <summary>
    /// Description of a buff. Each definition is entered in the BuffCatalog when it is created,
    /// which gives it its index.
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

        public BuffDef()
        {
            BuffCatalog.Register(this);
        }
    }
}
