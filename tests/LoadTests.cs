/*
 * Starts one game whose config still holds the old per-item cap, then checks through reflection
 * that the plug-in is registered with BepInEx, writes every bound setting with its section and
 * description, migrates the cap once, and applies Harmony patches that quitting removes. The
 * plug-in and its Config are reached dynamically from the loaded assembly, not through a
 * compile-time reference.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using HarmonyLib;
using Xunit;

namespace Tests;

// Job 1: the plug-in loads as BepInEx loads it.
public class LoadTests
{
    const string Guid = "com.computer.autolootbag";

    /// <summary>
    /// Reads the chainloader's static PluginInfos dictionary in game A and indexes it by the GUID,
    /// so later dynamic calls depend on the plug-in having registered under exactly that key.
    /// </summary>
    static object Plugin() =>
        ((IDictionary)Support.GameType("A", "BepInEx", "BepInEx.Bootstrap.Chainloader").GetProperty("PluginInfos").GetValue(null))[Guid];

    [Fact]
    public void LoadsBindsMigratesPatchesAndUnloads()
    {
        var session = Support.Start(out string folder, "[Loot bag]\nMax per item = 10000\n");
        Assert.Contains("Computer Auto Lootbag 0.0.27 loaded.", session.Run("news"));

        // Every bound setting is in the file, under its section, with its description.
        string file = File.ReadAllText(Support.Config(folder, "A"));
        dynamic config = ((dynamic)Plugin()).Instance.Config;
        int bound = 0;
        foreach (dynamic pair in (IEnumerable)config)
        {
            bound++;
            var definition = pair.Key;
            string section = "[" + definition.Section + "]";
            Assert.Contains(section, file);
            // The description and key are searched only from the section header onward, though the
            // search is not stopped at the next section.
            string after = file[file.IndexOf(section)..];
            // Only the description's first line is matched, escaped so that regex characters in it
            // are taken literally, behind the "## " that marks it in the file.
            Assert.Matches("## " + Regex.Escape(((string)pair.Value.Description.Description).Split('\n')[0]), after);
            Assert.Contains(definition.Key + " = ", after);
        }
        // The floor catches an enumeration that yields nothing, which would otherwise pass the
        // loop vacuously.
        Assert.True(bound > 20);

        // The old 10,000 default moves once to 1,000; a 10,000 set afterwards stays.
        Assert.Matches(@"Max per item = 1000\r?\n", file);
        // Setting 10000 after the migration and restarting shows the migration does not fire again
        // on a value the player chose.
        session.Run("set Loot bag/Max per item 10000", "set Loot bag/Share range 50", "restart");
        file = File.ReadAllText(Support.Config(folder, "A"));
        Assert.Matches(@"Max per item = 10000\r?\n", file);
        Assert.Matches(@"Share range = 50\r?\n", file);

        // Every patch class of the mod and the config sync's four hooks are applied, and quitting removes them.
        var mod = Support.GameType("A", "Computer-AutoLootbag", "Computer.AutoLootbag.Plugin").Assembly;
        var patchClasses = mod.GetTypes()
            .Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0).Select(t => t.FullName).ToHashSet();
        var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
            .Where(p => p.owner.StartsWith(Guid) && p.PatchMethod.DeclaringType.Assembly == mod)
            .ToList();
        Assert.Empty(patchClasses.Except(applied.Select(p => p.PatchMethod.DeclaringType.FullName)));
        var context = AssemblyLoadContext.GetLoadContext(mod);
        // Only methods whose declaring assembly shares the mod's load context are counted, so
        // patched methods from other contexts do not change the count of four.
        Assert.Equal(4, Harmony.GetAllPatchedMethods().Count(m => AssemblyLoadContext.GetLoadContext(m.DeclaringType.Assembly) == context &&
            Harmony.GetPatchInfo(m).Owners.Contains(Guid + ".computer-config-sync")));
        session.Run("quit");
        Assert.DoesNotContain(Harmony.GetAllPatchedMethods().Where(m => AssemblyLoadContext.GetLoadContext(m.DeclaringType.Assembly) == context)
            .Select(Harmony.GetPatchInfo).SelectMany(i => i.Owners), o => o.StartsWith(Guid));
    }
}
