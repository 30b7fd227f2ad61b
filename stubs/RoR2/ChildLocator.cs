// Stand-in for the game's ChildLocator (the game is not available here).
using System;
using UnityEngine;

namespace RoR2
{
    /// <summary>Named child transforms of a model.</summary>
    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public int FindChildIndex(string childName)
        {
            for (int i = 0; i < transformPairs.Length; i++)
            {
                if (transformPairs[i].name == childName) return i;
            }
            return -1;
        }

        public Transform FindChild(int childIndex)
        {
            return childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
        }
    }
}
