using System;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using Example;

// The games share one Harmony, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// Starts the example in a folder of its own and reaches into a game's load context as the game's own code sees it.
static class Support
{
    internal static Session Start(out string folder, string configA = null)
    {
        folder = Path.Combine(Path.GetTempPath(), "lootbag-tests", Guid.NewGuid().ToString("N"));
        if (configA != null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "A", "config"));
            File.WriteAllText(Config(folder, "A"), configA);
        }
        return new Session(folder);
    }

    internal static string Config(string folder, string game) => Path.Combine(folder, game, "config", "com.computer.autolootbag.cfg");

    // A type of the newest running copy of a game.
    internal static Type GameType(string game, string assembly, string type) =>
        AssemblyLoadContext.All.Last(c => c.Name == "game " + game).Assemblies.First(a => a.GetName().Name == assembly).GetType(type, true);

    // A field of the local player, or a static method of the game, in the newest copy of a game.
    internal static object Field(string game, string type, string field)
    {
        Type player = GameType(game, "assembly_valheim", type);
        object local = player.GetField("m_localPlayer").GetValue(null);
        return player.GetField(field).GetValue(local);
    }

    internal static void Call(string game, string type, string method) =>
        GameType(game, "assembly_valheim", type).GetMethod(method).Invoke(null, null);

    // The example in a process of its own, for a job that looks the other mods up across the whole process.
    internal static string Alone(params string[] lines)
    {
        var start = new System.Diagnostics.ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll"))
            { RedirectStandardInput = true, RedirectStandardOutput = true };
        using var example = System.Diagnostics.Process.Start(start);
        example.StandardInput.Write(string.Join("\n", lines) + "\n");
        example.StandardInput.Close();
        string output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();
        return output;
    }

    internal static string Run(this Session session, params string[] lines) =>
        string.Join("\n", lines.Select(session.Run).Where(output => output.Length > 0));
}
