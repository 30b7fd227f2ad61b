/*
 * Builds a hidden, never-saved debug display of three claw volumes. Each ClawBox from the geometry
 * becomes a translucent cube plus a white outline, all under one root. Draw places the root at the
 * given pose, shows or hides it, and recolours the two shared materials, so all three volumes
 * always share one colour. Dispose destroys the root, materials and mesh.
 */
using System;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace AcolyteAnimationTest
{
    /// <summary>Render-only local diagnostic of the three claw volumes.</summary>
    public sealed class ClawVisualizer : IDisposable
    {
        private const HideFlags DebugFlags = HideFlags.HideAndDontSave;
        private readonly GameObject root;
        private readonly Material edge;
        private readonly Material fill;
        private readonly Mesh cube;

        public GameObject Root { get { return root; } }

        public ClawVisualizer(ClawGeometry geometry, Shader shader)
        {
            if (!shader || !shader.isSupported) throw new InvalidOperationException("Hitbox debug shader missing or unsupported. Install the v0.4.2 companion debug bundle.");
            root = new GameObject("ACS LOCAL three claw volumes") { hideFlags = DebugFlags, layer = 0 };
            // The root stays hidden until the first Draw.
            root.SetActive(false);
            try
            {
                // The outline's queue is one past the fill's, so edges draw after the faces.
                edge = new Material(shader) { hideFlags = DebugFlags, renderQueue = 4001 };
                fill = new Material(shader) { hideFlags = DebugFlags, renderQueue = 4000 };
                // A unit cube centred on the origin, so scaling it by box.Size gives the box its
                // dimensions directly.
                Vector3[] corners = { new Vector3(-.5f,-.5f,-.5f), new Vector3(.5f,-.5f,-.5f), new Vector3(.5f,-.5f,.5f), new Vector3(-.5f,-.5f,.5f), new Vector3(-.5f,.5f,-.5f), new Vector3(.5f,.5f,-.5f), new Vector3(.5f,.5f,.5f), new Vector3(-.5f,.5f,.5f) };
                cube = new Mesh { name = "ACS shared volume cube", hideFlags = DebugFlags };
                cube.vertices = corners; cube.triangles = new[] {0,1,2,0,2,3,4,6,5,4,7,6,0,4,5,0,5,1,1,5,6,1,6,2,2,6,7,2,7,3,3,7,4,3,4,0}; cube.RecalculateBounds();
                // One polyline through the corner indices covers all twelve edges. It retraces
                // edges 1-5, 2-6 and 3-7 to move from one side to the next.
                int[] outline = {0,1,2,3,0,4,5,1,5,6,2,6,7,3,7,4};
                for (int i = 0; i < 3; i++)
                {
                    ClawBox box = geometry.Box(i);
                    string name = i == 0 ? "Left" : i == 1 ? "Centre lower" : "Right";
                    GameObject child = new GameObject(name) { hideFlags = DebugFlags, layer = 0 };
                    // Centre and size go on the transform, so one shared mesh serves every volume.
                    child.transform.SetParent(root.transform, false); child.transform.localPosition = box.Center; child.transform.localScale = box.Size;
                    child.AddComponent<MeshFilter>().sharedMesh = cube;
                    MeshRenderer faces = child.AddComponent<MeshRenderer>(); faces.sharedMaterial = fill; Configure(faces);
                    GameObject lineObject = new GameObject("Outline") { hideFlags = DebugFlags, layer = 0 };
                    // The outline hangs off the root rather than the cube, so its points are
                    // computed in root space below instead of being scaled by the box transform.
                    lineObject.transform.SetParent(root.transform, false);
                    LineRenderer lines = lineObject.AddComponent<LineRenderer>(); lines.sharedMaterial = edge; lines.useWorldSpace = false; lines.positionCount = outline.Length;
                    // Each point is the corner scaled by the box size and offset by its centre.
                    // For example, corner (.5, .5, .5) of a 2 x 1 x 1 box at (0, 1, 0) lands at
                    // (1, 1.5, .5).
                    Vector3[] points = new Vector3[outline.Length]; for (int k = 0; k < outline.Length; k++) points[k] = box.Center + Vector3.Scale(corners[outline[k]], box.Size);
                    lines.SetPositions(points); lines.widthMultiplier = .06f; lines.startColor = lines.endColor = Color.white; Configure(lines);
                }
            }
            catch { Dispose(); throw; }
        }

        private static void Configure(Renderer renderer)
        {
            // Debug geometry neither casts nor receives shadows and is never hidden by occlusion
            // culling.
            renderer.shadowCastingMode = ShadowCastingMode.Off; renderer.receiveShadows = false; renderer.allowOcclusionWhenDynamic = false;
        }

        public void Draw(Vector3 origin, Quaternion orientation, bool visible, bool active)
        {
            // Does nothing once the root has been destroyed, for example after Dispose.
            if (!root) return;
            root.transform.SetPositionAndRotation(origin, orientation); root.SetActive(visible);
            Color color = active ? new Color(.10f, 1f, .25f, 1f) : new Color(.45f, .65f, .85f, 1f);
            // The fill reuses the edge colour at alpha .09.
            edge.color = color; color.a = .09f; fill.color = color;
        }

        public void Dispose()
        {
            if (root) { root.SetActive(false); UnityEngine.Object.Destroy(root); }
            if (edge) UnityEngine.Object.Destroy(edge);
            if (fill) UnityEngine.Object.Destroy(fill);
            if (cube) UnityEngine.Object.Destroy(cube);
        }
    }
}
