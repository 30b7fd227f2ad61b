// Stand-in for UnityEngine.Debug (Unity is not available here).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("[Warning: Unity Log] " + message);
    }
}
