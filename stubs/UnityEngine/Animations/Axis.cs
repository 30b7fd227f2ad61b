// Stand-in for UnityEngine.Animations.Axis (Unity is not available here).
using System;

namespace UnityEngine.Animations
{
    [Flags]
    public enum Axis
    {
        X = 1,
        Y = 2,
        Z = 4
    }
}
