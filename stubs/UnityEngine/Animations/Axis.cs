// Stand-in for UnityEngine.Animations.Axis (Unity is not available here).
using System;

namespace UnityEngine.Animations
{
    [Flags]
    public enum Axis
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }
}
