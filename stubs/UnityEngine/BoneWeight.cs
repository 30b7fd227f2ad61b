// Stand-in for UnityEngine.BoneWeight (Unity is not available here).
using System;

namespace UnityEngine
{
    public struct BoneWeight : IEquatable<BoneWeight>
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }

        public bool Equals(BoneWeight other) =>
            boneIndex0 == other.boneIndex0 && boneIndex1 == other.boneIndex1 && boneIndex2 == other.boneIndex2
            && boneIndex3 == other.boneIndex3 && weight0.Equals(other.weight0) && weight1.Equals(other.weight1)
            && weight2.Equals(other.weight2) && weight3.Equals(other.weight3);

        public override bool Equals(object other) => other is BoneWeight b && Equals(b);

        public override int GetHashCode() => HashCode.Combine(boneIndex0, boneIndex1, weight0, weight1);
    }
}
