// Stand-in for BepInEx.Logging.ManualLogSource (the BepInEx loader is not available here).
using System;

namespace BepInEx.Logging
{
    /// <summary>
    /// A log source written to by code; each call raises LogEvent.
    /// </summary>
    public class ManualLogSource : ILogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public event EventHandler<LogEventArgs> LogEvent;

        public void Log(LogLevel level, object data)
        {
            LogEvent?.Invoke(this, new LogEventArgs(data, level, this));
        }

        public void LogError(object data) { Log(LogLevel.Error, data); }

        public void LogWarning(object data) { Log(LogLevel.Warning, data); }

        public void LogInfo(object data) { Log(LogLevel.Info, data); }
    }
}
