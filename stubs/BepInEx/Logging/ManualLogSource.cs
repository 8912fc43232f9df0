// Stand-in for BepInEx's ManualLogSource: a named source whose lines go to Logger.LogWritten.
namespace BepInEx.Logging
{
    /// <summary>
    /// Each line goes straight to Logger.Write, unlike BepInEx, where a source reaches listeners
    /// only once added to Logger.Sources.
    /// </summary>
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data) => Logger.Write(level, SourceName, data);

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
