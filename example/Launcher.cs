// The host's launcher: runs each game in its own load context, with its own copies of the stand-ins and of the mod,
// as two game processes would. Only 0Harmony is shared (MonoMod fails inside a custom context). The contexts
// exchange framework types only: command text, printed text and the network's byte arrays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Example;

public sealed class Launcher
{
    // The assemblies each game loads for itself.
    static readonly HashSet<string> own = new(StringComparer.Ordinal)
        { "example", "UnityEngine", "assembly_valheim", "BepInEx", "Jotunn", "Computer-AutoLootbag", "Computer-Storage", "Computer-Alchemy" };

    sealed class GameContext(string name, string folder) : AssemblyLoadContext(name)
    {
        protected override Assembly Load(AssemblyName assembly)
        {
            string path = Path.Combine(folder, assembly.Name + ".dll");
            return own.Contains(assembly.Name) && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    // One game as the launcher sees it: its entry points as delegates over framework types.
    sealed class Handle
    {
        internal Func<string, string> Do;
        internal Action<float> Frame;
        internal Func<byte[]> Save;
        internal Action<byte[]> Receive;
        internal Action<bool> Connect;
    }

    readonly string folder;
    readonly Dictionary<string, Handle> games = new(StringComparer.Ordinal);
    readonly Dictionary<string, byte[]> saved = new(StringComparer.Ordinal);
    bool joined;

    public Launcher(string folder)
    {
        this.folder = folder;
        Directory.CreateDirectory(folder);
        Start("A");
    }

    public bool Has(string game) => games.ContainsKey(game);

    // Starts a game afresh from its saved character, in a new load context.
    public void Start(string game)
    {
        if (games.TryGetValue(game, out var old)) old.Do("quit");
        var context = new GameContext("game " + game, AppContext.BaseDirectory);
        Type type = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "example.dll")).GetType("Example.Game");
        saved.TryGetValue(game, out byte[] character);
        object instance = Activator.CreateInstance(type, game, Path.Combine(folder, game), character, (Action<byte[]>)(bytes => Deliver(game, bytes)));
        games[game] = new Handle
        {
            Do = Bind<Func<string, string>>(type, instance, "Do"),
            Frame = Bind<Action<float>>(type, instance, "Frame"),
            Save = Bind<Func<byte[]>>(type, instance, "Save"),
            Receive = Bind<Action<byte[]>>(type, instance, "Receive"),
            Connect = Bind<Action<bool>>(type, instance, "Connect"),
        };
        if (game == "B") joined = false;
    }

    static T Bind<T>(Type type, object instance, string method) where T : Delegate =>
        (T)type.GetMethod(method).CreateDelegate(typeof(T), instance);

    // Bytes from one game's network go to the other game while B is in A's world.
    void Deliver(string from, byte[] bytes)
    {
        if (!joined) return;
        string to = from == "A" ? "B" : "A";
        if (games.TryGetValue(to, out var target)) target.Receive(bytes);
    }

    public string Join()
    {
        if (!games.ContainsKey("B")) Start("B");
        if (joined) return "B is already in A's world.";
        joined = true;
        games["A"].Connect(true);
        games["B"].Connect(true);
        return "";
    }

    public string Leave()
    {
        if (!joined) return "B is not in A's world.";
        games["B"].Connect(false);
        games["A"].Connect(false);
        joined = false;
        games["B"].Do("quit");
        games.Remove("B");
        return "";
    }

    public string Save(string game)
    {
        saved[game] = games[game].Save();
        return "";
    }

    public string Restart(string game)
    {
        bool rejoin = joined && game == "B";
        if (joined && game == "A") Leave();
        if (rejoin) Leave();
        Start(game);
        return rejoin ? Join() : "";
    }

    public string Do(string game, string command) => games[game].Do(command);

    // Runs frames on every game, each at most the given step.
    public void Frames(float seconds, float step)
    {
        do
        {
            float dt = Math.Min(step, Math.Max(seconds, 0.02f));
            foreach (var game in new List<Handle>(games.Values)) game.Frame(dt);
            seconds -= dt;
        } while (seconds > 0);
    }
}
