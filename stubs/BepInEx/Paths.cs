// Stand-in for BepInEx's Paths: the folder the plug-ins' .cfg files live in. The host sets it.
using System;
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }
}
