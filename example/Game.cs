// The host's part for one game, inside its own load context: starts BepInEx's chainloader on the plug-ins, builds
// the stand-in world (its prefabs, the local player, the game's screens), runs Unity's frames, and turns typed
// commands into what the player does. It hands the launcher framework types only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using Computer.AutoLootbag;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example;

/// <summary>
/// After the constructor has set up logging, networking, the plug-ins, the prefabs and the local
/// player, in that order, the host only calls Frame, Receive, Connect, Save and Do; Do's news and
/// screen commands report what those calls caused.
/// </summary>
public sealed class Game
{
    /// <summary>
    /// The plug-in that Set addresses when a setting is given without a "guid:" prefix.
    /// </summary>
    const string ModGuid = "com.computer.autolootbag";
    readonly string name;
    /// <summary>
    /// Lines gathered from the log, the message HUD and the map until News hands them out and
    /// empties the list.
    /// </summary>
    readonly List<string> news = new();
    /// <summary>
    /// Numbers printed by spawn, mapped to their objects; entries stay after an object is
    /// destroyed, so Find tests that the object still lives.
    /// </summary>
    readonly Dictionary<int, GameObject> ids = new();
    /// <summary>
    /// Pins that News has already reported; HashSet.Add gives false for one seen before, which is
    /// how News filters them.
    /// </summary>
    readonly HashSet<Minimap.PinData> pinsSeen = new();
    /// <summary>
    /// nextId is the next number IdOf hands out, starting at 1; messagesSeen counts the MessageHud
    /// entries already copied into news.
    /// </summary>
    int nextId = 1, messagesSeen;
    /// <summary>
    /// Set by the "log" command; while true, log lines beginning with [Diag] reach news whatever
    /// their level.
    /// </summary>
    bool debug;
    /// <summary>
    /// The inactive holder that every template made by Make is parented to.
    /// </summary>
    Transform prefabs;

    public Game(string name, string folder, byte[] character, Action<byte[]> send)
    {
        this.name = name;
        // A fixed seed for each game, 1 for A and 2 for any other name, so Unity's random draws
        // repeat from run to run yet differ between the two games.
        UnityEngine.Random.InitState(name == "A" ? 1 : 2);
        Frames.SetScreen(1920, 1080);
        // Set before LoadPlugins below creates the plug-ins, since BepInEx plug-ins place their
        // settings files under Paths.ConfigPath; each game thus keeps its own config folder.
        Paths.ConfigPath = Path.Combine(folder, "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        // Subscribed before the plug-ins load, so the chainloader's own "Loading [...]" lines are
        // caught too. The test reads as level <= Info, or debug together with a [Diag] text,
        // because && binds tighter than ||.
        BepInEx.Logging.Logger.LogWritten += (level, source, text) =>
        {
            if (level <= LogLevel.Info || debug && text.StartsWith("[Diag]")) news.Add(source + ": " + text);
        };
        // Game A hosts; every other game is a client.
        ZNet.StartAsServer = name == "A";
        ZNet.WorldName = "Meadows";
        // Bytes the network layer sends out go to the host's callback; the other side's bytes come
        // back in through Receive.
        ZNet.Outgoing = send;

        // BepInEx loads the plug-ins at the game's start, before any world.
        Chainloader.LoadPlugins(new[] { typeof(Jotunn.Main).Assembly, typeof(Plugin).Assembly,
            Assembly.Load("Computer-Storage"), Assembly.Load("Computer-Alchemy") });

        var main = new GameObject("_GameMain");
        // global:: picks the game's own Game type; inside this class a bare Game would mean
        // Example.Game.
        foreach (Type type in new[] { typeof(ZNetScene), typeof(ObjectDB), typeof(global::Game), typeof(ZNet) })
            main.AddComponent(type);
        // Each screen gets an object of its own, named after its type.
        foreach (Type type in new[] { typeof(InventoryGui), typeof(Hud), typeof(MessageHud), typeof(Minimap), typeof(Menu), typeof(Chat) })
            new GameObject(type.Name).AddComponent(type);
        // It works through ZNetScene.instance and ObjectDB.instance, so it runs only after their
        // components are added.
        BuildPrefabs();

        // The "Player" template comes from BuildPrefabs; Instantiate gives a live copy at the
        // origin.
        GameObject body = Object.Instantiate(Prefab("Player"), Vector3.zero, Quaternion.identity);
        Player player = body.GetComponent<Player>();
        player.SetLocalPlayer();
        // The game gives each character a random 64-bit id, as often negative as not.
        player.SetPlayerID(name == "A" ? -1001L : 1002L, name);
        // The game loads every character from its profile; a new one from what a fresh character saves.
        player.Load(new ZPackage(character ?? Save()));
        // One 0.02 s frame runs before the constructor returns, so the first command finds the
        // world already stepped once.
        Frame(0.02f);
    }

    static Player Me => Player.m_localPlayer;

    public void Frame(float seconds) => Frames.Run(seconds);

    public void Receive(byte[] bytes) => ZNet.Incoming(bytes);

    public void Connect(bool on)
    {
        if (on) ZNet.instance.Connect();
        else ZNet.instance.Disconnect();
    }

    /// <summary>
    /// Serialises the local player's state into a fresh package and returns its bytes; the
    /// constructor also calls it, on the just-spawned player, when no character is passed in.
    /// </summary>
    public byte[] Save()
    {
        var pkg = new ZPackage();
        Me.Save(pkg);
        return pkg.GetArray();
    }

    // ---- the world's prefabs ----

    GameObject Prefab(string prefab) => ZNetScene.instance.GetPrefab(prefab);

    /// <summary>
    /// Every template is registered under its prefab name in ZNetScene's list, so Prefab(name)
    /// finds it; a template must be made before another refers to it through Prefab, which is why
    /// BuildPrefabs makes items first and the ragdoll before the creatures.
    /// </summary>
    GameObject Make(string prefab, params Type[] components)
    {
        var go = new GameObject(prefab);
        go.transform.SetParent(prefabs, false);
        foreach (Type type in components) go.AddComponent(type);
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    /// <summary>
    /// Items also go into ObjectDB's list, which GetItemPrefab, the inventory fill and Bag read;
    /// the type defaults to Material.
    /// </summary>
    void Item(string prefab, string label, int stack, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
    {
        var shared = Make(prefab, typeof(ZNetView), typeof(ItemDrop)).GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = label;
        shared.m_maxStackSize = stack;
        shared.m_itemType = type;
        ObjectDB.instance.m_items.Add(Prefab(prefab));
    }

    /// <summary>
    /// The pick count equals the number of entries and m_oneOfEach is set, so the table asks for
    /// every entry once, each in its own min..max amount: Table(("CopperOre", 2, 2), ("Stone", 2,
    /// 2)) asks for two picks, the ore and the stone.
    /// </summary>
    DropTable Table(params (string item, int min, int max)[] drops)
    {
        var table = new DropTable { m_dropMin = drops.Length, m_dropMax = drops.Length, m_oneOfEach = true };
        foreach (var (item, min, max) in drops) table.m_drops.Add(new DropTable.DropData(Prefab(item), min, max));
        return table;
    }

    void BuildPrefabs()
    {
        // The holder is inactive, so the templates' scripts do not run (Unity calls no Awake on an
        // inactive object), while the copies from Instantiate sit at the scene root and are
        // active.
        var holder = new GameObject("_Prefabs");
        holder.SetActive(false);
        prefabs = holder.transform;
        Item("Wood", "Wood", 50); Item("Stone", "Stone", 50); Item("CopperOre", "Copper ore", 30);
        Item("Resin", "Resin", 50); Item("RawMeat", "Boar meat", 20); Item("LeatherScraps", "Leather scraps", 50);
        Item("Raspberry", "Raspberries", 50, ItemDrop.ItemData.ItemType.Consumable); Item("Coins", "Coins", 999);
        Item("Torch", "Torch", 1, ItemDrop.ItemData.ItemType.Tool); Item("HardAntler", "Hard antler", 50);
        Item("TrophyBoar", "Boar trophy", 20, ItemDrop.ItemData.ItemType.Trophy);
        Item("TrophyEikthyr", "Eikthyr trophy", 20, ItemDrop.ItemData.ItemType.Trophy);
        // Only the server's world knows it, as an item of a mod installed on one side.
        if (name == "A") Item("Amber", "Amber", 20);

        // The grave template comes before the player template, which keeps a reference to it as
        // m_tombstone; it holds 8 by 4 slots and skips the guard-stone check.
        var tomb = Make("Player_tombstone", typeof(ZNetView), typeof(TombStone), typeof(Container));
        var grave = tomb.GetComponent<Container>();
        (grave.m_name, grave.m_width, grave.m_height, grave.m_checkGuardStone) = ("Grave", 8, 4, false);
        Make("Player", typeof(ZNetView), typeof(Player)).GetComponent<Player>().m_tombstone = tomb;

        // The ragdoll is made before Boar_body and Eikthyr, which both name it; the plain Boar has
        // none.
        Make("Boar_ragdoll", typeof(ZNetView), typeof(Ragdoll));
        Creature("Boar", 20f, false, null, ("RawMeat", 1, 2, false), ("LeatherScraps", 1, 2, false), ("TrophyBoar", 1, 1, false));
        Creature("Boar_body", 20f, false, Prefab("Boar_ragdoll"), ("RawMeat", 2, 2, false));
        // Only Eikthyr's antler has m_onePerPlayer set.
        Creature("Eikthyr", 100f, true, Prefab("Boar_ragdoll"), ("HardAntler", 1, 1, true), ("TrophyEikthyr", 1, 1, false));

        // The log template precedes the tree that names it as m_logPrefab; the stump is a separate
        // destructible with its own drop of four wood.
        var log = Make("Beech_log", typeof(ZNetView), typeof(TreeLog)).GetComponent<TreeLog>();
        log.m_dropWhenDestroyed = Table(("Wood", 10, 10));
        var tree = Make("Beech", typeof(ZNetView), typeof(TreeBase)).GetComponent<TreeBase>();
        (tree.m_logPrefab, tree.m_dropWhenDestroyed) = (Prefab("Beech_log"), Table(("Resin", 2, 2)));
        var stump = Make("Beech_Stub", typeof(ZNetView), typeof(Destructible), typeof(DropOnDestroyed));
        stump.GetComponent<Destructible>().m_destructibleType = DestructibleType.Tree;
        stump.GetComponent<DropOnDestroyed>().m_dropWhenDestroyed = Table(("Wood", 4, 4));

        // Rock and rock4_copper use the two mine-rock kinds; Hit aims at the first area of a
        // MineRock5 that still has health.
        Make("Rock", typeof(ZNetView), typeof(MineRock)).GetComponent<MineRock>().m_dropItems = Table(("Stone", 6, 6));
        Make("rock4_copper", typeof(ZNetView), typeof(MineRock5)).GetComponent<MineRock5>().m_dropItems =
            Table(("CopperOre", 2, 2), ("Stone", 2, 2));
        Make("Bush01", typeof(ZNetView), typeof(Destructible), typeof(DropOnDestroyed))
            .GetComponent<DropOnDestroyed>().m_dropWhenDestroyed = Table(("Wood", 2, 2));
        // RockSmall names a single Stone item to spawn instead of a drop table.
        Make("RockSmall", typeof(ZNetView), typeof(Destructible)).GetComponent<Destructible>().m_spawnWhenDestroyed = Prefab("Stone");
        // Raspberry bushes give 3 berries and get a 5-minute respawn time.
        var berries = Make("Pickable_Raspberry", typeof(ZNetView), typeof(Pickable)).GetComponent<Pickable>();
        (berries.m_itemPrefab, berries.m_amount, berries.m_respawnTimeMinutes) = (Prefab("Raspberry"), 3, 5f);

        var wall = Make("wood_wall", typeof(ZNetView), typeof(Piece), typeof(Destructible), typeof(DropOnDestroyed));
        wall.GetComponent<DropOnDestroyed>().m_dropWhenDestroyed = Table(("Wood", 2, 2));
        wall.GetComponent<Piece>().m_name = "Wood wall";
        // Both chests get the same label for piece and container and 5 columns; their height is
        // left at Container's default.
        foreach (var (chest, label) in new[] { ("piece_chest_wood", "Chest"), ("Computer_Storage_Heart", "Storage Heart") })
        {
            var box = Make(chest, typeof(ZNetView), typeof(Piece), typeof(Container));
            box.GetComponent<Piece>().m_name = label;
            (box.GetComponent<Container>().m_name, box.GetComponent<Container>().m_width) = (label, 5);
        }
    }

    /// <summary>
    /// The prefab name doubles as the creature's display name; each drop tuple keeps its own amount
    /// range and per-player flag.
    /// </summary>
    void Creature(string prefab, float health, bool boss, GameObject ragdoll, params (string item, int min, int max, bool perPlayer)[] drops)
    {
        var go = Make(prefab, typeof(ZNetView), typeof(Character), typeof(CharacterDrop));
        var character = go.GetComponent<Character>();
        (character.m_name, character.m_health, character.m_boss, character.m_ragdoll) = (prefab, health, boss, ragdoll);
        foreach (var (item, min, max, perPlayer) in drops)
            go.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop
                { m_prefab = Prefab(item), m_amountMin = min, m_amountMax = max, m_onePerPlayer = perPlayer });
    }

    // ---- the commands ----

    public string Do(string line)
    {
        // Splits on spaces and drops empty words, so repeated spaces do not matter; rest rejoins
        // the words after the command with one space each, so "click  Take   all" gives rest "Take
        // all".
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string rest = string.Join(" ", words.Skip(1));
        // Only format, index and argument errors become a reply: a missing word trips words[n], a
        // bad number trips Parse, and Find, Spawn and Key's Enum.Parse throw ArgumentException, as
        // does a too-short "set" through ArgumentOutOfRangeException. An OverflowException from
        // int.Parse, or any other exception, leaves Do.
        try
        {
            switch (words[0])
            {
                case "news": return News();
                // Unloads every plug-in, the last loaded first.
                case "quit": Chainloader.UnloadAll(); return "";
                case "spawn": return Spawn(words);
                // Without a count, hit strikes up to 100 times, stopping early once the target is
                // gone.
                case "hit": return Hit(Find(words[1]), words.Length > 2 ? int.Parse(words[2]) : 100);
                case "pick": return Use(Find(words[1]), false);
                case "use": return Use(Find(words[1]), words.Length > 2 && words[2] == "shift");
                // Moves the player to the given x and z, at height 0.
                case "walk": Me.TeleportTo(new Vector3(Number(words[1]), 0f, Number(words[2])), 0f); return "";
                // Input takes effect in a frame of its own, so what a later command in the same moment sees follows it.
                case "key": return Key(words) + Step();
                // Hover moves the pointer to the centre of the text without preferring buttons,
                // then steps one frame.
                case "hover": Frames.MouseTo(Center(Spot(rest, false))); return Step();
                case "click": return Click(rest) + Step();
                case "screen": return Screen();
                case "inventory": return Inventory(words[1]);
                case "die": Me.Damage(new HitData(100000f)); return "";
                case "respawn": Me.Respawn(Vector3.zero); return "";
                // The last word is the value and the words between are the setting: "set
                // General/Enabled false" sets "General/Enabled" to "false".
                case "set": return Set(string.Join(" ", words[1..^1]), words[^1]);
                // Any word other than "on" takes admin rights away.
                case "admin": return Admin(words[1] == "on");
                case "api": return Api(words);
                case "bag": return Bag();
                case "ground": return Ground();
                // Any word other than "on" turns the [Diag] lines off.
                case "log": debug = words[1] == "on"; return "";
                default: return "Unknown command: " + words[0];
            }
        }
        catch (Exception error) when (error is FormatException or IndexOutOfRangeException or ArgumentException)
        {
            return "Cannot do that: " + error.Message;
        }
    }

    /// <summary>
    /// Runs one 0.02 s frame; the empty result lets it be appended to a command's reply.
    /// </summary>
    static string Step()
    {
        Frames.Run(0.02f);
        return "";
    }

    /// <summary>
    /// Invariant culture, so "1.5" parses the same under any locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// The object is looked up by value first, so it keeps one number for good, and only a new
    /// object takes nextId: two spawns give #1 and #2, and a later call for the first object gives
    /// 1 again.
    /// </summary>
    int IdOf(GameObject go)
    {
        foreach (var pair in ids) if (pair.Value == go) return pair.Key;
        ids[nextId] = go;
        return nextId++;
    }

    // An object by the id `spawn` printed, or the nearest one of that prefab.
    GameObject Find(string what)
    {
        // A number wins only if it names a live object, as a destroyed one tests false; otherwise
        // the text is taken as a prefab name, so a stale number is looked up as a prefab and
        // normally fails.
        if (int.TryParse(what, out int id) && ids.TryGetValue(id, out GameObject known) && known) return known;
        GameObject best = null;
        // Among every networked object with that prefab name, the player's own body excluded, the
        // one at the smallest squared distance from the player wins.
        foreach (ZNetView view in Object.FindObjectsByType<ZNetView>(FindObjectsSortMode.None))
            if (view.GetPrefabName() == what && view.gameObject != Me.gameObject &&
                (!best || (view.transform.position - Me.transform.position).sqrMagnitude < (best.transform.position - Me.transform.position).sqrMagnitude))
                best = view.gameObject;
        return best ? best : throw new ArgumentException("nothing called " + what + " is here");
    }

    string Spawn(string[] words)
    {
        GameObject prefab = Prefab(words[1]) ?? throw new ArgumentException("no prefab " + words[1]);
        // Two offset words give x and z relative to the player; with fewer, the object lands 2
        // units along x and 2 along z from the player.
        Vector3 at = Me.transform.position + (words.Length > 3 ? new Vector3(Number(words[2]), 0f, Number(words[3])) : new Vector3(2f, 0f, 2f));
        GameObject go = Object.Instantiate(prefab, at, Quaternion.identity);
        // A placed piece is credited to the local player as its creator.
        if (go.TryGetComponent(out Piece piece)) piece.SetCreator(Me.GetPlayerID());
        return words[1] + " #" + IdOf(go);
    }

    string Hit(GameObject target, int times)
    {
        int hits = 0;
        // Each pass needs the target alive and still carrying an IDestructible; hits counts only
        // the blows struck, so a rock gone after 7 blows reports "7 hits, it is gone".
        for (; hits < times && target && target.GetComponent<IDestructible>() is IDestructible struck; hits++)
        {
            Vector3 point = target.transform.position;
            // A MineRock5 keeps health per area, so it is struck at the first area whose health is
            // above zero.
            if (target.TryGetComponent(out MineRock5 deposit))
                for (int area = 0; area < deposit.m_areaCount; area++)
                    if (deposit.GetAreaHealth(area) > 0f) { point = deposit.GetAreaPosition(area); break; }
            // Every blow carries 10 damage and tool tier 4, and a 0.05 s frame runs before the
            // next.
            var hit = new HitData(10f) { m_toolTier = 4, m_point = point };
            hit.SetAttacker(Me);
            struck.Damage(hit);
            Frames.Run(0.05f);
        }
        return hits + " hits" + (target ? "" : ", it is gone");
    }

    string Use(GameObject target, bool shift)
    {
        var use = target.GetComponent<Interactable>() ?? throw new ArgumentException("that cannot be used");
        // Shift is held for a frame before Interact so the key state already reads as held, and it
        // is released right after.
        if (shift) { Frames.HoldKey(KeyCode.LeftShift); Frames.Run(0.02f); }
        bool done = use.Interact(Me, false, shift);
        if (shift) Frames.ReleaseKey(KeyCode.LeftShift);
        if (!done) return "Nothing happens.";
        // An opened container shows what it holds.
        if (!target.TryGetComponent(out Container box) || !InventoryGui.IsVisible()) return "";
        // Stacks are grouped by drop prefab and summed: Wood stacks of 50 and 20 read "Wood x70".
        var items = box.GetInventory().GetAllItems().GroupBy(i => i.m_dropPrefab.name).Select(g => g.Key + " x" + g.Sum(i => i.m_stack)).ToList();
        return box.m_name + ": " + (items.Count == 0 ? "empty" : string.Join(", ", items));
    }

    static string Key(string[] words)
    {
        // The key name is matched case-insensitively against KeyCode, and an unknown name throws
        // ArgumentException; a third word "hold" or "release" keeps or lets go of the key,
        // anything else presses it once.
        var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
        if (words.Length > 2 && words[2] == "hold") Frames.HoldKey(key);
        else if (words.Length > 2 && words[2] == "release") Frames.ReleaseKey(key);
        else Frames.PressKey(key);
        return "";
    }

    // What is drawn now: IMGUI's last Repaint and uGUI's texts, as (kind, text, rect).
    static IEnumerable<(string kind, string text, Rect rect)> Drawn() =>
        Frames.Drawn.Select(d => (d.Kind, d.Text ?? "", d.Rect))
            .Concat(Frames.Ui().Select(u => u.Kind == "text" ? ("ui", u.Text ?? "", u.Rect)
                // A uGUI button without a caption goes by its object's name.
                : u.Kind == "image" && u.GameObject.GetComponent<UnityEngine.UI.Button>() ? ("button", u.GameObject.name, u.Rect)
                : ("texture", "", u.Rect)))
            .Where(d => d.Item1 != "texture" && (d.Item2.Length > 0 || d.Item1 == "button"));

    /// <summary>
    /// The midpoint of a rect, where clicks and hovers land.
    /// </summary>
    static Vector2 Center(Rect rect) => new(rect.x + rect.width / 2f, rect.y + rect.height / 2f);

    // Where a text is drawn (in the line that shows the row text, if given); for a click, the caption that sits on
    // a button wins over the same text elsewhere, and an exact caption over one that only contains it.
    static Rect Spot(string text, bool button, string row = null)
    {
        // The drawing is read once, so the row, the candidates and the button test all see the
        // same frame.
        var all = Drawn().ToList();
        // With a row, the first drawn text containing it fixes a band; a candidate counts only if
        // its rect overlaps that band vertically.
        Rect? line = row == null ? null : all.Where(d => d.text.Contains(row)).Select(d => (Rect?)d.rect).FirstOrDefault()
            ?? throw new ArgumentException("no row shows " + row);
        // Exact matches sort first and, for a click, a text whose centre lies inside a button
        // sorts first among equals: for "Take", a caption "Take" beats "Take all", and a "Take" on
        // a button beats a plain "Take".
        var shown = all.Where(d => d.text.Contains(text) && (line == null || d.rect.y < line.Value.yMax && d.rect.yMax > line.Value.y))
            .OrderBy(d => d.text == text ? 0 : 1)
            .ThenBy(d => button && all.Any(b => b.kind == "button" && b.rect.Contains(Center(d.rect))) ? 0 : 1).ToList();
        return shown.Count > 0 ? shown[0].rect : throw new ArgumentException("nothing on screen shows " + text);
    }

    static string Click(string rest)
    {
        // Splits at the first " row ": the text before it is the caption, and the text after those
        // five characters is the row, so "Drop row Resin x2" clicks "Drop" in the line showing
        // "Resin x2".
        int at = rest.IndexOf(" row ", StringComparison.Ordinal);
        Rect rect = at < 0 ? Spot(rest, true) : Spot(rest[..at], true, rest[(at + 5)..]);
        Frames.Click(Center(rect));
        return "";
    }

    static string Screen()
    {
        var text = new StringBuilder();
        var line = new List<(string kind, string text, Rect rect)>();
        void Flush()
        {
            // Within a line, items go left to right, buttons in brackets, joined by " | ".
            if (line.Count > 0) text.AppendLine("  " + string.Join(" | ", line.OrderBy(d => d.rect.x).Select(d => d.kind == "button" ? "[" + d.text + "]" : d.text)));
            line.Clear();
        }
        // A line holds what is centred at about the same height; a shadow drawn under its text shows once.
        foreach (var item in Drawn().Where(d => d.text.Length > 0).OrderBy(d => d.rect.center.y))
        {
            // Items come top to bottom, and one more than 12 units below a line's first item
            // starts a new line: centres at 100, 108 and 115 give the lines {100, 108} and {115}.
            if (line.Count > 0 && item.rect.center.y - line[0].rect.center.y > 12f) Flush();
            // An item with the same text within 4 units across is taken as a shadow and skipped.
            if (!line.Any(d => d.text == item.text && Mathf.Abs(d.rect.x - item.rect.x) < 4f)) line.Add(item);
        }
        Flush();
        if (Menu.IsVisible()) text.AppendLine("  (the game menu is open)");
        // Unlike News, every pin on the map is listed on each call.
        foreach (Minimap.PinData pin in Minimap.instance.m_pins)
            text.AppendLine("  map pin: " + pin.m_name + " at " + pin.m_pos.x.ToString("F0") + " " + pin.m_pos.z.ToString("F0"));
        return text.Length == 0 ? "  (nothing)" : text.ToString().TrimEnd();
    }

    static string Inventory(string what)
    {
        switch (what)
        {
            case "open": InventoryGui.instance.Show(null); break;
            case "close": InventoryGui.instance.Hide(); break;
            case "fill":
                while (Me.GetInventory().HaveEmptySlot()) Me.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Torch"), 1);
                break;
            default: throw new ArgumentException("inventory open, close or fill");
        }
        return "";
    }

    static string Set(string setting, string value)
    {
        // A "guid:" prefix picks the plug-in, else ModGuid; the rest splits at "/" into section
        // and key, so "com.a.b:General/Enabled" gives section General and key Enabled. Fewer than
        // two parts throw IndexOutOfRangeException for Do to report, and parts past the second are
        // ignored.
        int colon = setting.IndexOf(':');
        string guid = colon < 0 ? ModGuid : setting[..colon];
        string[] path = setting[(colon + 1)..].Split('/');
        if (!Chainloader.PluginInfos.TryGetValue(guid, out PluginInfo info) || !info.Instance) return "No plug-in " + guid;
        var key = new ConfigDefinition(path[0], path[1]);
        if (!info.Instance.Config.ContainsKey(key)) return "No setting " + setting;
        ConfigEntryBase entry = info.Instance.Config[key];
        // The text is converted to the setting's own type, and the reply shows the stored value
        // turned back into text.
        entry.BoxedValue = TomlTypeConverter.ConvertToValue(value, entry.SettingType);
        return setting + " = " + TomlTypeConverter.ConvertToString(entry.BoxedValue, entry.SettingType);
    }

    string Admin(bool on)
    {
        // Admin rights are set only on the server, for every connected peer at once.
        if (!ZNet.instance.IsServer()) return "Only the server makes admins.";
        foreach (ZNetPeer peer in ZNet.instance.GetPeers()) ZNet.instance.SetAdmin(peer.m_uid, on);
        return "";
    }

    string Api(string[] words)
    {
        // The forms are "api count Item", "api <word> Item n", which gives n at the player's
        // position, and "api <word> Item n <word> Name", which gives n earned by the named player;
        // words[4] is never read.
        if (words[1] == "count") return words[2] + " in the bag: " + LootBagApi.CountInLocalBag(words[2]);
        GameObject item = ObjectDB.instance.GetItemPrefab(words[2]) ?? throw new ArgumentException("no item " + words[2]);
        int amount = int.Parse(words[3]);
        if (words.Length < 6) return "Give: " + LootBagApi.Give(item, amount, Me.transform.position);
        // The earner is the first player whose name matches exactly.
        Player earner = Player.GetAllPlayers().FirstOrDefault(p => p.GetPlayerName() == words[5]) ?? throw new ArgumentException("no player " + words[5]);
        return "GiveForPlayer: " + LootBagApi.GiveForPlayer(item, amount, Me.transform.position, earner.GetPlayerID());
    }

    static string Bag()
    {
        // Every item known to ObjectDB is counted in the local bag by prefab name, and only counts
        // above zero are listed.
        var lines = ObjectDB.instance.m_items.Select(i => (i.name, count: LootBagApi.CountInLocalBag(i.name)))
            .Where(i => i.count > 0).Select(i => "  " + i.name + " x" + i.count).ToList();
        return lines.Count == 0 ? "  The bag is empty." : string.Join("\n", lines);
    }

    static string Ground()
    {
        // Only active drops within 30 units of the player count, summed per drop prefab.
        var lines = ItemDrop.GetAllInstances().Where(i => i && i.gameObject.activeInHierarchy &&
                Vector3.Distance(i.transform.position, Me.transform.position) < 30f)
            .GroupBy(i => i.m_itemData.m_dropPrefab.name).Select(g => "  " + g.Key + " x" + g.Sum(i => i.m_itemData.m_stack)).ToList();
        return lines.Count == 0 ? "  Nothing lies on the ground." : string.Join("\n", lines);
    }

    // What the player saw since the last call: messages, new map pins and the log.
    string News()
    {
        var shown = MessageHud.instance.m_shown;
        // messagesSeen only advances, so each message is copied once, as long as m_shown only
        // grows.
        for (; messagesSeen < shown.Count; messagesSeen++)
            news.Add((shown[messagesSeen].m_type == MessageHud.MessageType.Center ? "centre: " : "feed: ") + shown[messagesSeen].m_text);
        // pinsSeen.Add lets through only the pins not reported before.
        foreach (Minimap.PinData pin in Minimap.instance.m_pins.Where(pinsSeen.Add).ToList())
            news.Add("map pin: " + pin.m_name);
        // Each line is prefixed with the game's name, as in "A | feed: ...", and news is emptied,
        // so the next call returns only newer lines; with nothing new the result is empty.
        string text = string.Join("\n", news.Select(n => name + " | " + n));
        news.Clear();
        return text;
    }
}
