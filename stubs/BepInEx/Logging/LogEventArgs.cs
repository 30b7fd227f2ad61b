// Stand-in for BepInEx.Logging.LogEventArgs (the BepInEx loader is not available here).
using System;

namespace BepInEx.Logging
{
    /// <summary>
    /// One logged message: its data, level and the source that logged it.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ILogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }

        public LogLevel Level { get; }

        public ILogSource Source { get; }

        /// <summary>"[Level:Source] data", as a console shows it.</summary>
        public override string ToString()
        {
            return "[" + Level + ":" + Source?.SourceName + "] " + Data;
        }
    }
}
