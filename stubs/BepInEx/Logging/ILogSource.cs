// Stand-in for BepInEx.Logging.ILogSource (the BepInEx loader is not available here).
namespace BepInEx.Logging
{
    /// <summary>
    /// Something that raises log messages under a name.
    /// </summary>
    public interface ILogSource
    {
        string SourceName { get; }
    }
}
