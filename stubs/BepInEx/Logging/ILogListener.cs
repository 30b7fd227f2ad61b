// Stand-in for BepInEx.Logging.ILogListener (the BepInEx loader is not available here).
namespace BepInEx.Logging
{
    /// <summary>
    /// Receives every message of every source Logger creates once it is in Logger.Listeners.
    /// </summary>
    public interface ILogListener
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }
}
