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

        /// <summary>
        /// This stub only stores the flag, while Unity uses it to keep skinning and bounds updated
        /// off screen.
        /// </summary>
        public bool updateWhenOffscreen { get; set; }

        // The shared mesh skinned on the bones as they are posed now, in this renderer's space: each
        // vertex is moved by its weighted bones (bone matrix times bind pose). A mesh without bone
        // weights stays in its bind pose.
        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null) return;
            var source = sharedMesh;
            var vertices = source ? source.vertices : Array.Empty<Vector3>();
            var weights = source ? source.boneWeights : Array.Empty<BoneWeight>();
            var poses = source ? source.bindposes : Array.Empty<Matrix4x4>();
            if (weights.Length == vertices.Length && poses.Length > 0)
            {
                var toLocal = transform.worldToLocalMatrix;
                var skin = new Matrix4x4?[boneList.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    var w = weights[i];
                    Vector3 sum = Vector3.zero;
                    float total = 0f;
                    foreach (var (bone, weight) in new[] { (w.boneIndex0, w.weight0), (w.boneIndex1, w.weight1), (w.boneIndex2, w.weight2), (w.boneIndex3, w.weight3) })
                    {
                        if (weight <= 0f || bone < 0 || bone >= boneList.Length || bone >= poses.Length || !boneList[bone]) continue;
                        skin[bone] ??= boneList[bone].localToWorldMatrix * poses[bone];
                        sum += skin[bone].Value.MultiplyPoint3x4(vertices[i]) * weight;
                        total += weight;
                    }
                    if (total > 0f) vertices[i] = toLocal.MultiplyPoint3x4(sum / total);
                }
            }
            mesh.vertices = vertices;
            // This stub copies only vertices and triangles to the target, while Unity's BakeMesh
            // also fills normals and other channels.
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
