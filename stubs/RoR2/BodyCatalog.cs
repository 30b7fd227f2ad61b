// Stand-in for the game's RoR2.BodyCatalog and RoR2.BodyIndex (the game is not available here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1,
    }

    /// <summary>Every kind of body, by name; a body's kind is its object's name.</summary>
    public static class BodyCatalog
    {
        private const string CloneSuffix = "(Clone)";
        private static readonly List<string> bodyNames = new List<string>();

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int index = bodyNames.IndexOf(bodyName);
            return index >= 0 ? (BodyIndex)index : BodyIndex.None;
        }

        /// <summary>The index of the object's kind of body, entered in the catalog on first use.</summary>
        internal static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            if (!bodyObject) return BodyIndex.None;
            string bodyName = bodyObject.name;
            if (bodyName.EndsWith(CloneSuffix)) bodyName = bodyName.Substring(0, bodyName.Length - CloneSuffix.Length);
            int index = bodyNames.IndexOf(bodyName);
            if (index < 0)
            {
                index = bodyNames.Count;
                bodyNames.Add(bodyName);
            }
            return (BodyIndex)index;
        }
    }
}
