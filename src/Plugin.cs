using System;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using CyriTra.ConfigSync;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace Computer.AutoLootbag
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(Jotunn.Main.ModGuid, "2.30.1")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.computer.autolootbag";
        public const string Name = "Computer-AutoLootbag";
        public const string Version = "0.0.27";

        internal const string Synced = "Loot bag";
        internal const string Personal = "Personal settings";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> Monsters, Trees, Rocks, Breakables, Pickables, Expires, StayAtBody;
        internal static ConfigEntry<float> ShareRange;
        internal static ConfigEntry<int> MaxPerItem, Minutes, WarnMinutes;
        internal static ConfigEntry<string> NeverExpire, NeverBag;
        internal static ConfigEntry<bool> UseBag, DoNotShare, ShowGains, WarnExpiry;
        internal static ConfigEntry<KeyCode> BagKey, DeleteKey;
        private ServerConfigSync serverConfig;
        private Harmony harmony;

        private void Awake()
        {
            Log = Logger;
            try
            {
                Enabled = Admin("Enabled", true, "Loot from kills and harvesting goes into the loot bags of the players nearby instead of onto the ground. Off: the game's normal drops; what is already in a bag stays there.");
                Monsters = Admin("Monster loot", true, "Loot of killed creatures goes into the loot bags.");
                Trees = Admin("Tree loot", true, "Wood and other drops of felled trees, logs and stumps go into the loot bags.");
                Rocks = Admin("Rock and ore loot", true, "Stone and ore from mined rocks and deposits go into the loot bags.");
                Breakables = Admin("Other breakable loot", true, "Drops of other world objects that break (small rocks, bushes, crates) go into the loot bags. Things players built are never touched.");
                Pickables = Admin("Pickable loot", true, "Picked berries, mushrooms, flint, crops and the like go into the loot bags.");
                ShareRange = Config.Bind(Synced, "Share range", 100f, new ConfigDescription("Players within this many meters of the drop share the loot evenly. When nobody is that close, the nearest player with the loot bag on gets it. Server controlled; applies live.", new AcceptableValueRange<float>(10f, 300f), new ConfigurationManagerAttributes { IsAdminOnly = true }));
                MaxPerItem = Config.Bind(Synced, "Max per item", LootRules.DefaultMaxPerItem, new ConfigDescription("The most of one item a loot bag holds. What does not fit falls on the ground. Server controlled; applies live.", new AcceptableValueRange<int>(1, LootRules.HardCap), new ConfigurationManagerAttributes { IsAdminOnly = true }));
                var capDefault = Config.Bind("Internal", "Max per item 1,000 default applied", false, new ConfigDescription("Set automatically once. Do not edit.", null, new ConfigurationManagerAttributes { Browsable = false }));
                MaxPerItem.Value = LootRules.MigratedCap(MaxPerItem.Value, capDefault.Value);
                capDefault.Value = true;
                StayAtBody = Admin("Loot bag stays at the body on death", true, "When a player dies their loot bag stays where they died, and they get it back by looting their own tombstone there (or by walking onto the spot when there is none). Off: the bag survives death. Bags already left behind can always be fetched.");
                Expires = Admin("Loot expires", true, "Loot leaves the bag when its time is up. Off: nothing ever expires.");
                Minutes = Config.Bind(Synced, "Minutes until loot expires", 60, new ConfigDescription("Each delivery stays this many minutes of play time, counted only while you are in the world. Trophies, boss items and other rare items never expire. Server controlled; applies to new loot.", new AcceptableValueRange<int>(1, 1440), new ConfigurationManagerAttributes { IsAdminOnly = true }));
                WarnMinutes = Config.Bind(Synced, "Expiry warning minutes", 5, new ConfigDescription("Urgency threshold for item rows and the bag badge. 0: disable expiry warnings. When enabled, the persistent HUD countdown covers the final five minutes. Server controlled; applies live.", new AcceptableValueRange<int>(0, 60), new ConfigurationManagerAttributes { IsAdminOnly = true }));
                NeverExpire = Config.Bind(Synced, "Never-expire extra items", "", new ConfigDescription("Item names (the game's prefab names, comma separated) that never expire, on top of trophies, boss drops, quest items and items that do not stack. Server controlled; applies live.", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
                NeverBag = Config.Bind(Synced, "Items that never go into the bag", "", new ConfigDescription("Item names (the game's prefab names, comma separated) that always drop on the ground. Server controlled; applies live.", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
                UseBag = Config.Bind(Personal, "Use the loot bag", true, "Personal: off = your share of the loot falls on the ground as in the normal game.");
                DoNotShare = Config.Bind(Personal, "Do not share", false, "Personal: keep attributed loot from your kills/harvesting for yourself instead of splitting it with nearby bags. You still receive other players' shares. Boss one-per-player rewards are unchanged. Picked plants count as the picker's (since 0.0.16). API drops without an earner keep existing sharing.");
                DoNotShare.SettingChanged += (_, _) => LootNet.FlagNow();
                BagKey = Config.Bind(Personal, "Loot bag key", KeyCode.J, "Personal: opens and closes your loot bag. Ignored while typing or in menus.");
                DeleteKey = Config.Bind(Personal, "Loot bag delete key", KeyCode.Delete, "Personal: in the loot bag window, starts deleting the item under the mouse. Nothing is deleted before you confirm. Ignored while typing.");
                ShowGains = Config.Bind(Personal, "Show loot gained", true, "Personal: a short line for loot that entered your bag.");
                WarnExpiry = Config.Bind(Personal, "Warn before loot expires", true, "Personal: a persistent red countdown in the loot-notification area during the final five minutes of the next expiring batch. Hidden with full-screen menus; no chat messages.");
                harmony = new Harmony(Guid);
                harmony.PatchAll(typeof(Plugin).Assembly);
                serverConfig = ServerConfigSync.Attach(this);
                serverConfig.Applied += RareItems.Reset;
                Logger.LogInfo("Computer Auto Lootbag " + Version + " loaded.");
            }
            catch (Exception e)
            {
                // Awake may have partially patched or attached. Keep the component
                // disabled and tear down every completed subsystem before exposing
                // the startup failure to Unity and BepInEx.
                enabled = false;
                Cleanup();
                Logger.LogError("Computer-AutoLootbag startup failed: " + e);
                throw;
            }
        }

        private ConfigEntry<bool> Admin(string key, bool value, string description) =>
            Config.Bind(Synced, key, value, new ConfigDescription(description + " Server controlled; applies live.", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));

        private void Update()
        {
            try
            {
                CarryNet.Tick();
                BagStore.Tick(Time.unscaledDeltaTime);
                CorpseButton.Tick();
                BagWindow.Tick();
                ExpiryWarning.Tick();
                OverflowStorage.Tick();
            }
            catch (Exception e) { Faults.Report("Plugin.Update", e); }
        }

        private void OnDestroy()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            // UI is closed first; a window failure must not keep patches or
            // config watchers attached during a partial reload.
            try
            {
                CorpseButton.Hide();
                BagWindow.Close();
                ExpiryWarning.Dispose();
            }
            catch (Exception e) { Logger.LogError("Window cleanup failed: " + e); }
            var config = serverConfig;
            serverConfig = null;
            var patches = harmony;
            harmony = null;
            try { config?.Dispose(); }
            catch (Exception e) { Logger.LogError("Config cleanup failed: " + e); }
            finally
            {
                try { patches?.UnpatchSelf(); }
                catch (Exception e) { Logger.LogError("Patch cleanup failed: " + e); }
            }
        }

        internal static void Diag(string evt, params (string, object)[] fields)
        {
            var sb = new StringBuilder("[Diag] Lootbag: ").Append(evt);
            foreach (var f in fields) sb.Append(" | ").Append(f.Item1).Append('=').Append(f.Item2);
            Log.LogDebug(sb.ToString());
        }
    }

    // The first failure of a site is logged in full and the tenth once as a
    // warning; the rest stay silent, so a fault in a per-frame path does not
    // flood the log.
    internal static class Faults
    {
        private static readonly Dictionary<string, int> seen = new Dictionary<string, int>(StringComparer.Ordinal);

        internal static void Report(string site, Exception error)
        {
            seen.TryGetValue(site, out var earlier);
            seen[site] = earlier + 1;
            if (earlier == 0) Plugin.Log.LogError("[Diag] Failure: " + site + " | " + error);
            else if (earlier == 9) Plugin.Log.LogWarning("[Diag] Failure: " + site + " | repeated 10 times, further ones are not logged");
        }
    }

    // Sorts item names for expiry and bagging. The boss scan runs once per scene;
    // answers per name are cached until the scene or the extra list changes.
    internal static class RareItems
    {
        private static readonly HashSet<string> bossDrops = new HashSet<string>(StringComparer.Ordinal);
        private static readonly HashSet<string> keyItems = new HashSet<string>(StringComparer.Ordinal), bossTrophies = new HashSet<string>(StringComparer.Ordinal);
        private static readonly Dictionary<string, bool> known = new Dictionary<string, bool>(StringComparer.Ordinal);
        private static ZNetScene scannedIn;
        private static string extraFrom, neverFrom;
        private static HashSet<string> extra = new HashSet<string>(StringComparer.Ordinal), never = new HashSet<string>(StringComparer.Ordinal);

        internal static void Reset()
        {
            known.Clear();
            extraFrom = neverFrom = null;
        }

        // Rebuilt only when a new scene is seen.
        private static void Scan()
        {
            var scene = ZNetScene.instance;
            if (!scene || scene == scannedIn) return;
            scannedIn = scene;
            bossDrops.Clear();
            keyItems.Clear();
            bossTrophies.Clear();
            known.Clear();
            foreach (var prefab in scene.m_prefabs)
            {
                if (!prefab || !prefab.TryGetComponent(out Character character) || !character.m_boss) continue;
                if (!prefab.TryGetComponent(out CharacterDrop characterDrop) || characterDrop.m_drops == null) continue;
                foreach (var drop in characterDrop.m_drops)
                    if (drop != null && drop.m_prefab)
                    {
                        bossDrops.Add(drop.m_prefab.name);
                        // One-per-player drops are key items; other boss trophies
                        // are kept apart.
                        if (drop.m_onePerPlayer) keyItems.Add(drop.m_prefab.name);
                        else if (drop.m_prefab.TryGetComponent(out ItemDrop item) && item.m_itemData?.m_shared?.m_itemType == ItemDrop.ItemData.ItemType.Trophy) bossTrophies.Add(drop.m_prefab.name);
                    }
            }
            int trophies = 0, questItems = 0, notStacking = 0;
            var objects = ObjectDB.instance;
            if (objects)
                foreach (var prefab in objects.m_items)
                {
                    if (!prefab || !prefab.TryGetComponent(out ItemDrop item) || item.m_itemData?.m_shared is not { } shared) continue;
                    if (shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy) trophies++;
                    if (shared.m_questItem) questItems++;
                    if (shared.m_maxStackSize <= 1) notStacking++;
                }
            Plugin.Diag("rare", ("bossDrops", Joined(bossDrops)), ("keyItems", Joined(keyItems)), ("bossTrophies", Joined(bossTrophies)), ("trophies", trophies), ("questItems", questItems), ("notStacking", notStacking), ("extra", Plugin.NeverExpire.Value));
        }

        private static string Joined(HashSet<string> names)
        {
            var list = new List<string>(names); list.Sort(StringComparer.Ordinal);
            return list.Count == 0 ? "none" : string.Join(";", list);
        }

        // Looks in the scene's prefabs first, then in ObjectDB.
        internal static ItemDrop Find(string name)
        {
            var scene = ZNetScene.instance;
            var prefab = scene ? scene.GetPrefab(name) : null;
            if (!prefab && ObjectDB.instance) prefab = ObjectDB.instance.GetItemPrefab(name);
            return prefab && prefab.TryGetComponent(out ItemDrop item) ? item : null;
        }

        // Only one-per-player boss drops and boss trophies can be key items.
        internal static bool IsKeyItem(string name)
        {
            Scan();
            bool boss = keyItems.Contains(name), trophy = bossTrophies.Contains(name);
            if (!boss && !trophy) return false;
            return LootRules.KeyDrop(boss, trophy, trophy && LootSplit.TrophiesPerPlayer()) && !LootSplit.KeyLeftAlone(name);
        }

        // Names from the never-bag setting always drop on the ground.
        internal static bool NeverBagged(string name)
        {
            string list = Plugin.NeverBag.Value;
            if (list != neverFrom) { neverFrom = list; never = LootRules.Names(list); }
            return never.Contains(name);
        }

        // Trophies, boss drops, quest items, items that do not stack and the extra
        // names never expire; an item that cannot be found never expires either.
        internal static bool NeverExpires(string name)
        {
            Scan();
            string extraList = Plugin.NeverExpire.Value;
            if (extraList != extraFrom)
            {
                extraFrom = extraList;
                extra = LootRules.Names(extraList);
                known.Clear();
            }
            if (known.TryGetValue(name, out bool cached)) return cached;
            var item = Find(name);
            var shared = item ? item.m_itemData?.m_shared : null;
            cached = shared == null || LootRules.Rare(
                shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy,
                bossDrops.Contains(name), shared.m_questItem, shared.m_maxStackSize, extra.Contains(name));
            if (scannedIn) known[name] = cached;
            return cached;
        }
    }
}
