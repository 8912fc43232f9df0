// Stand-in for BepInEx's LogLevel: the severity of a log line, as flags so a listener can filter.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        Error = 2,
        Warning = 4,
        Info = 16,
        Debug = 32,
    }
}
