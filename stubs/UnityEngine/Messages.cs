// Stand-in for Unity's message dispatch (Awake, Update, ...), found by reflection (Unity is not available here).
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> cache =
            new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message)
        {
            return cache.GetOrAdd((type, message), key =>
            {
                for (var t = key.Item1; t != null && t != typeof(object); t = t.BaseType)
                {
                    var m = t.GetMethod(key.Item2,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            });
        }

        internal static bool Has(Object target, string message) => Find(target.GetType(), message) != null;

        // Calls the message if the target declares it; an exception is logged and the engine carries on.
        internal static void Send(Object target, string message)
        {
            var method = Find(target.GetType(), message);
            if (method == null) return;
            try
            {
                // The return value is thrown away, so a message that returns IEnumerator, such as
                // a coroutine Start, runs none of its body here, where Unity would start it as a
                // coroutine.
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Report(target, message, e.InnerException ?? e);
            }
        }

        internal static void Report(Object target, string message, Exception e)
        {
            Console.WriteLine("[Error  : Unity Log] " + e.GetType().FullName + ": " + e.Message + " (in "
                              + target.GetType().Name + "." + message + ")\n" + e.StackTrace);
        }
    }
}
