// Stand-in for Jotunn's Logger: static log calls written through Jotunn's own BepInEx log source.
using BepInEx.Logging;

namespace Jotunn
{
    public static class Logger
    {
        private static readonly ManualLogSource Source = BepInEx.Logging.Logger.CreateLogSource("Jotunn");

        public static void LogError(object data) => Source.LogError(data);
        public static void LogWarning(object data) => Source.LogWarning(data);
        public static void LogInfo(object data) => Source.LogInfo(data);
        public static void LogDebug(object data) => Source.LogDebug(data);
    }
}
