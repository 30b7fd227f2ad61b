// Stand-in for UnityEngine.HideFlags (Unity is not available here).
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideAndDontSave = 61
    }
}
