// Stand-in for BepInEx's Logger: creates log sources and hands every written line to the host.
// The host listens with LogWritten (level, source name, text); lines nobody listens to are dropped.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    public static class Logger
    {
        private static readonly List<ManualLogSource> sources = new List<ManualLogSource>();

        /// <summary>Raised for every line written by any log source: level, source name, text.</summary>
        public static event Action<LogLevel, string, string> LogWritten;

        public static IReadOnlyList<ManualLogSource> Sources => sources;

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            sources.Add(source);
            return source;
        }

        internal static void Forget(ManualLogSource source) => sources.Remove(source);

        internal static void Write(LogLevel level, string sourceName, object data)
        {
            LogWritten?.Invoke(level, sourceName, data?.ToString() ?? "null");
        }
    }
}
