// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity is not available here).
using System;

namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        private Transform[] boneList = Array.Empty<Transform>();

        public Mesh sharedMesh { get; set; }

        public Transform[] bones
        {
            get => (Transform[])boneList.Clone();
            set => boneList = value == null ? Array.Empty<Transform>() : (Transform[])value.Clone();
        }

        public Transform rootBone { get; set; }

        public bool updateWhenOffscreen { get; set; }

        // No skinning here: the baked mesh is the shared mesh in its bind pose.
        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null) return;
            var source = sharedMesh;
            mesh.vertices = source ? source.vertices : Array.Empty<Vector3>();
            mesh.triangles = source ? source.triangles : Array.Empty<int>();
            mesh.RecalculateBounds();
        }

        internal override void AfterClone()
        {
            base.AfterClone();
            boneList = (Transform[])boneList.Clone();
        }
    }
}
