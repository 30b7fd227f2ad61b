// Stand-in for the game's RoR2.ContentManagement.ContentPack (the game is not available here).
using System;

namespace RoR2.ContentManagement
{
    /// <summary>
    /// The content one provider contributes, as named collections.
    /// </summary>
    public class ContentPack
    {
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();

        /// <summary>Replaces the contents of <paramref name="dest"/> with those of <paramref name="src"/>.</summary>
        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.entityStateTypes.CopyFrom(src.entityStateTypes);
            dest.buffDefs.CopyFrom(src.buffDefs);
        }
    }
}
