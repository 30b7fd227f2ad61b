// Stand-in for BepInEx.Logging.LogLevel (the BepInEx loader is not available here).
using System;

namespace BepInEx.Logging
{
    /// <summary>
    /// Severity of a log message; flags, so a listener can accept several.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug
    }
}
