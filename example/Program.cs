// The example: game A (the server, with its own player) and, after `join`, game B, driven by typed commands.
// Each line may start with A or B to say which game acts; after each line both games run a few frames and what
// each player now sees is printed.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Example;

public sealed class Session(string folder)
{
    readonly Launcher games = new(folder);

    // Commands joined by ';' happen in the same moment: the games run no frames between them.
    public string Run(string line)
    {
        int hash = line.IndexOf('#');
        var output = new StringBuilder();
        foreach (string part in (hash < 0 ? line : line[..hash]).Split(';'))
        {
            string said = Command(part.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            if (said.Length > 0) output.AppendLine(said);
        }
        games.Frames(1.6f, 0.1f);
        foreach (string each in new[] { "A", "B" }.Where(games.Has))
        {
            string news = games.Do(each, "news");
            if (news.Length > 0) output.AppendLine(news);
        }
        return output.ToString().TrimEnd();
    }

    string Command(string[] words)
    {
        if (words.Length == 0) return "";
        string game = "A";
        if (words[0] is "A" or "B") { game = words[0]; words = words[1..]; }
        if (words.Length == 0) return "";
        if (!games.Has(game) && words[0] != "join") return "B is not running; type join.";
        return words[0] switch
        {
            "join" => games.Join(),
            "leave" => games.Leave(),
            "save" => games.Save(game),
            "restart" => games.Restart(game),
            "wait" => Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)),
            "admin" => games.Do("A", string.Join(" ", words)),
            _ => games.Do(game, string.Join(" ", words)),
        };
    }

    string Wait(float seconds)
    {
        games.Frames(seconds, 1f / 3f);
        return "";
    }
}

public static class Program
{
    public static void Main()
    {
        string folder = Path.Combine(Path.GetTempPath(), "lootbag-example-" + Environment.ProcessId);
        var session = new Session(folder);
        System.Console.WriteLine("Loot bag example. Game A runs; type commands (join, spawn Boar, hit Boar, bag, screen, ...).");
        System.Console.WriteLine(session.Run("news"));
        for (string line; (line = System.Console.ReadLine()) != null;)
        {
            if (line.Trim() == "quit") break;
            System.Console.WriteLine("> " + line);
            string output = session.Run(line);
            if (output.Length > 0) System.Console.WriteLine(output);
        }
    }
}
