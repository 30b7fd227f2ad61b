// Stand-in for UnityEngine.Animations.ParentConstraint (Unity is not available here).
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    /// <summary>
    /// Nothing here moves the transform; Unity's ParentConstraint, while active, poses the object
    /// from its weighted sources and offsets.
    /// </summary>
    public sealed class ParentConstraint : Behaviour
    {
        private List<ConstraintSource> sources = new List<ConstraintSource>();
        private List<Vector3> translationOffsets = new List<Vector3>();
        private List<Vector3> rotationOffsets = new List<Vector3>();

        public bool constraintActive { get; set; }

        public float weight { get; set; } = 1f;

        public Axis translationAxis { get; set; } = Axis.X | Axis.Y | Axis.Z;

        public Axis rotationAxis { get; set; } = Axis.X | Axis.Y | Axis.Z;

        public int sourceCount => sources.Count;

        public ConstraintSource GetSource(int index) => sources[index];

        public Vector3 GetTranslationOffset(int index) => translationOffsets[index];

        public Vector3 GetRotationOffset(int index) => rotationOffsets[index];

        internal override void AfterClone()
        {
            sources = new List<ConstraintSource>(sources);
            translationOffsets = new List<Vector3>(translationOffsets);
            rotationOffsets = new List<Vector3>(rotationOffsets);
        }
    }
}
