// Stand-in for BepInEx.Logging.Logger (the BepInEx loader is not available here).
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    /// <summary>
    /// The hub of the log: every message of a source it creates goes to every listener in
    /// Listeners. A host adds its own listener (a console writer, say) to Listeners.
    /// </summary>
    public static class Logger
    {
        public static List<ILogListener> Listeners { get; } = new List<ILogListener>();

        /// <summary>Makes a source with the given name whose messages go to the listeners.</summary>
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            ManualLogSource source = new ManualLogSource(sourceName);
            source.LogEvent += Dispatch;
            return source;
        }

        private static void Dispatch(object sender, LogEventArgs eventArgs)
        {
            foreach (ILogListener listener in Listeners)
            {
                try { listener.LogEvent(sender, eventArgs); }
                catch (Exception) { }
            }
        }
    }
}
