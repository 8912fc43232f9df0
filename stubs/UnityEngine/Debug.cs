// Stand-in for Unity's Debug: log lines go to the console (and to Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            // Only exceptions carry a stack trace here, whereas Unity also gives errors and
            // warnings their caller's trace unless stack trace logging is turned off.
            string trace = message is Exception e ? e.StackTrace ?? "" : "";
            string prefix = type switch
            {
                LogType.Warning => "[Warning] ",
                LogType.Error => "[Error] ",
                LogType.Exception => "[Exception] ",
                _ => ""
            };
            Console.WriteLine(prefix + text);
            Application.Raise(text, trace, type);
        }
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Exception = 4
    }
}
