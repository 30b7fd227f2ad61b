// Stand-in for UnityEngine.Physics (Unity is not available here).
// Queries test the live, enabled colliders through their world bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// All arguments are required here, whereas Unity gives orientation, layer mask and trigger
        /// interaction default values.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Fill(results, mask, queryTriggerInteraction, b => BoxOverlapsBounds(center, halfExtents, orientation, b));
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Fill(results, layerMask, queryTriggerInteraction, b => SegmentDistanceSquared(point0, point1, b) <= radius * radius);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var list = new List<Collider>();
            foreach (var c in Object.LiveOfType<Collider>())
            {
                if (!c.IsQueryable(layerMask, queryTriggerInteraction)) continue;
                if ((c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) list.Add(c);
            }
            return list.ToArray();
        }

        private static int Fill(Collider[] results, int mask, QueryTriggerInteraction query, Func<Bounds, bool> overlaps)
        {
            if (results == null) return 0;
            int n = 0;
            foreach (var c in Object.LiveOfType<Collider>())
            {
                if (n >= results.Length) break;
                if (!c.IsQueryable(mask, query)) continue;
                if (overlaps(c.bounds)) results[n++] = c;
            }
            return n;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float len = Vector3.Dot(ab, ab);
            if (len < 1e-12f) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
            return a + ab * t;
        }

        // The distance from a point of the segment to the box is convex along the segment,
        // so a ternary search finds its minimum.
        private static float SegmentDistanceSquared(Vector3 a, Vector3 b, Bounds box)
        {
            float Dist(float t)
            {
                var p = a + (b - a) * t;
                return (box.ClosestPoint(p) - p).sqrMagnitude;
            }

            float lo = 0f, hi = 1f;
            for (int i = 0; i < 60; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (Dist(m1) <= Dist(m2)) hi = m2;
                else lo = m1;
            }
            return Mathf.Min(Dist((lo + hi) * 0.5f), Mathf.Min(Dist(0f), Dist(1f)));
        }

        // Separating-axis test between an oriented box and an axis-aligned box.
        private static bool BoxOverlapsBounds(Vector3 center, Vector3 half, Quaternion orientation, Bounds box)
        {
            var axesA = new[] { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
            var axesB = new[] { Vector3.right, Vector3.up, Vector3.forward };
            float[] ha = { Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z) };
            var e = box.extents;
            float[] hb = { e.x, e.y, e.z };
            var d = box.center - center;

            bool Separated(Vector3 axis)
            {
                if (axis.sqrMagnitude < 1e-10f) return false;
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += ha[i] * Math.Abs(Vector3.Dot(axesA[i], axis));
                    rb += hb[i] * Math.Abs(Vector3.Dot(axesB[i], axis));
                }
                return Math.Abs(Vector3.Dot(d, axis)) > ra + rb;
            }

            for (int i = 0; i < 3; i++)
            {
                if (Separated(axesA[i]) || Separated(axesB[i])) return false;
                for (int j = 0; j < 3; j++)
                    if (Separated(Vector3.Cross(axesA[i], axesB[j]))) return false;
            }
            return true;
        }
    }
}
