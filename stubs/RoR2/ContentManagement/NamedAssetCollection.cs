// Stand-in for the game's RoR2.ContentManagement.NamedAssetCollection (the game is not available here).
using System.Collections;
using System.Collections.Generic;

namespace RoR2.ContentManagement
{
    /// <summary>
    /// An ordered collection of one kind of content in a <see cref="ContentPack"/>. Null
    /// entries and entries already present are skipped.
    /// </summary>
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> assets = new List<T>();

        public void Add(T[] newAssets)
        {
            if (newAssets == null) return;
            foreach (T asset in newAssets)
            {
                if (asset == null || assets.Contains(asset)) continue;
                assets.Add(asset);
            }
        }

        public void CopyFrom(NamedAssetCollection<T> other)
        {
            assets.Clear();
            assets.AddRange(other.assets);
        }

        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
