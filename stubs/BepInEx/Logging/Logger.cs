// Stand-in for BepInEx's Logger: creates log sources and hands every written line to the host.
// The host listens with LogWritten (level, source name, text); lines nobody listens to are dropped.
using System;

namespace BepInEx.Logging
{
    public static class Logger
    {
        /// <summary>Raised for every line written by any log source: level, source name, text.</summary>
        public static event Action<LogLevel, string, string> LogWritten;

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }

        internal static void Write(LogLevel level, string sourceName, object data)
        {
            LogWritten?.Invoke(level, sourceName, data?.ToString() ?? "null");
        }
    }
}
