// Stand-in for UnityEngine.Random (Unity is not available here).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, which starts its generator from a different seed at each start, this sequence
    /// is the same on every run.
    /// </summary>
    public static class Random
    {
        // Fixed seed so runs are repeatable.
        private static readonly System.Random generator = new System.Random(12345);

        private static float Next() => (float)generator.NextDouble();

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Next() * 2f - 1f, Next() * 2f - 1f, Next() * 2f - 1f);
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        // Uniformly distributed rotation (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                double u1 = generator.NextDouble(), u2 = generator.NextDouble(), u3 = generator.NextDouble();
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(2 * Math.PI * u2)), (float)(a * Math.Cos(2 * Math.PI * u2)),
                    (float)(b * Math.Sin(2 * Math.PI * u3)), (float)(b * Math.Cos(2 * Math.PI * u3)));
            }
        }
    }
}
