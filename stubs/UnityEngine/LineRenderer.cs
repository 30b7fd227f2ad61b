// Stand-in for UnityEngine.LineRenderer (Unity is not available here).
using System;

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        /// <summary>
        /// A new line has no points in this stub, unlike Unity, where a new LineRenderer starts
        /// with two positions.
        /// </summary>
        private Vector3[] points = Array.Empty<Vector3>();

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => points.Length;
            set
            {
                var resized = new Vector3[Math.Max(0, value)];
                Array.Copy(points, resized, Math.Min(points.Length, resized.Length));
                points = resized;
            }
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        }

        public float widthMultiplier { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        internal override void AfterClone()
        {
            base.AfterClone();
            points = (Vector3[])points.Clone();
        }
    }
}
