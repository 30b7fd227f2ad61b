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
        Error = 2,
        Warning = 4,
        Info = 16
    }
}
