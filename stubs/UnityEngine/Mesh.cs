// Stand-in for UnityEngine.Mesh (Unity is not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] vertexData = Array.Empty<Vector3>();
        private List<int[]> subMeshIndices = new List<int[]> { Array.Empty<int>() };
        private BoneWeight[] boneWeightData = Array.Empty<BoneWeight>();
        private Matrix4x4[] bindposeData = Array.Empty<Matrix4x4>();
        private bool readable = true;

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get => (Vector3[])vertexData.Clone();
            set => vertexData = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone();
        }

        public int[] triangles
        {
            get => subMeshIndices.SelectMany(s => s).ToArray();
            // The indices are stored without checks, whereas Unity rejects and logs an error for a
            // triangle array whose indices point beyond the vertex count.
            set => subMeshIndices = new List<int[]> { value == null ? Array.Empty<int>() : (int[])value.Clone() };
        }

        public BoneWeight[] boneWeights => (BoneWeight[])boneWeightData.Clone();

        public Matrix4x4[] bindposes => (Matrix4x4[])bindposeData.Clone();

        public int vertexCount => vertexData.Length;

        public int subMeshCount => subMeshIndices.Count;

        /// <summary>
        /// The getters here return data whatever this flag says, whereas Unity logs an error and
        /// hands back empty arrays when vertices or triangles are read from a mesh that is not
        /// readable.
        /// </summary>
        public bool isReadable => readable;

        public uint GetIndexCount(int submesh) => (uint)subMeshIndices[submesh].Length;

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(vertexData);
        }

        // Nothing here reads a mesh's bounds, so none are kept.
        public void RecalculateBounds()
        {
        }

        internal override void AfterClone()
        {
            vertexData = (Vector3[])vertexData.Clone();
            subMeshIndices = subMeshIndices.Select(s => (int[])s.Clone()).ToList();
            boneWeightData = (BoneWeight[])boneWeightData.Clone();
            bindposeData = (Matrix4x4[])bindposeData.Clone();
        }

        internal override bool ReadBundleProperties(BundleEntry entry)
        {
            readable = entry.GetBool("readable", true);
            if (entry.TryGet("file", out var file))
            {
                if (!entry.TryReadSideFile(file, out var text) || !ReadMeshData(text)) return false;
                // A file without triangles takes indexCount zero indices, as without a file.
                if (subMeshIndices.Count == 1 && subMeshIndices[0].Length == 0)
                    subMeshIndices[0] = new int[Math.Max(0, entry.GetInt("indexCount", 0))];
            }
            else
            {
                vertexData = new Vector3[Math.Max(0, entry.GetInt("vertexCount", 0))];
                if (entry.TryGet("subMeshes", out var counts))
                {
                    subMeshIndices = new List<int[]>();
                    foreach (var part in counts.Split(','))
                    {
                        if (!int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) || n < 0) return false;
                        subMeshIndices.Add(new int[n]);
                    }
                }
                else
                {
                    subMeshIndices = new List<int[]> { new int[Math.Max(0, entry.GetInt("indexCount", 0))] };
                }
            }
            RecalculateBounds();
            return true;
        }

        private bool ReadMeshData(string text)
        {
            var verts = new List<Vector3>();
            var weights = new List<BoneWeight>();
            var poses = new List<Matrix4x4>();
            var subs = new List<List<int>> { new List<int>() };
            foreach (var raw in text.Split('\n'))
            {
                var parts = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
                var numbers = new float[parts.Length - 1];
                for (int i = 1; i < parts.Length; i++)
                    if (!BundleEntry.TryParseFloat(parts[i], out numbers[i - 1])) return false;
                switch (parts[0])
                {
                    case "v":
                        if (numbers.Length != 3) return false;
                        verts.Add(new Vector3(numbers[0], numbers[1], numbers[2]));
                        break;
                    case "w":
                        if (numbers.Length != 8) return false;
                        weights.Add(new BoneWeight
                        {
                            boneIndex0 = (int)numbers[0], weight0 = numbers[1],
                            boneIndex1 = (int)numbers[2], weight1 = numbers[3],
                            boneIndex2 = (int)numbers[4], weight2 = numbers[5],
                            boneIndex3 = (int)numbers[6], weight3 = numbers[7]
                        });
                        break;
                    case "p":
                        if (numbers.Length != 16) return false;
                        var m = new Matrix4x4();
                        for (int i = 0; i < 16; i++) m[i / 4, i % 4] = numbers[i];
                        poses.Add(m);
                        break;
                    case "submesh":
                        if (subs[subs.Count - 1].Count > 0) subs.Add(new List<int>());
                        break;
                    case "i":
                        subs[subs.Count - 1].AddRange(numbers.Select(n => (int)n));
                        break;
                    default:
                        return false;
                }
            }
            vertexData = verts.ToArray();
            boneWeightData = weights.ToArray();
            bindposeData = poses.ToArray();
            subMeshIndices = subs.Select(s => s.ToArray()).ToList();
            return true;
        }
    }
}
