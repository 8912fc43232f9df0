using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace Computer.AutoLootbag
{
    // Second home for what the WORN bag could not take: one nearby chest of our own, or a
    // storage Heart run by another mod.
    internal static class OverflowStorage
    {
        private const float Range = 10f;

        // A Heart takes the whole load in ONE call: all or nothing, nothing lost in between.
        private static readonly int Heart = "Computer_Storage_Heart".GetStableHashCode();
        // The lite mod has its own Heart prefab and its own interface.
        private static readonly int LiteHeart = "Computer_StorageLite_Heart".GetStableHashCode();
        private const string StorageGuid = "com.computer.storage";
        private const string LiteGuid = "com.computer.storagelite";
        private static readonly HashSet<int> Chests = new HashSet<int>
        {
            "piece_chest_wood".GetStableHashCode(),
            "piece_chest".GetStableHashCode(),
            "piece_chest_blackmetal".GetStableHashCode(),
            "piece_chest_private".GetStableHashCode(),
        };

        // Private in Valheim, bound once as typed delegates.
        private static readonly Func<Container, long, bool> CheckAccess =
            Bind<Func<Container, long, bool>>(typeof(Container), "CheckAccess");
        private static readonly Func<Container, bool> Load =
            Bind<Func<Container, bool>>(typeof(Container), "Load");
        private static readonly Action<Inventory, bool, bool> Changed =
            Bind<Action<Inventory, bool, bool>>(typeof(Inventory), "Changed");

        private static bool chestSaveFailed;
        private static float nextLog;
        internal const string PendingKey = "ComputerAutoLootbag.heartstores.v1";
        private static readonly List<Pending> pending = new List<Pending>();
        private static float nextTick;
        private static Pending sending; // a store answered inside the call is reported once, not twice
        private static string lastAnswer = "";
        private const float ResendAfter = 10f; // seconds, unscaled: the same token may be asked again
        private static string HeartMod(int prefab) =>
            prefab == Heart ? StorageGuid : (prefab == LiteHeart ? LiteGuid : null);

        private static T Bind<T>(Type owner, string name) where T : Delegate
        {
            try
            {
                var invoke = typeof(T).GetMethod("Invoke");
                // The first delegate parameter is the instance, so only the rest are matched
                // against the method.
                var pars = invoke.GetParameters().Skip(1).Select(p => p.ParameterType).ToArray();
                var info = AccessTools.Method(owner, name, pars);
                // AccessTools.Method matches only parameters, so the return type is compared
                // separately. A mismatch leaves the delegate null, and the paths that need it stay
                // off.
                return info != null && info.ReturnType == invoke.ReturnType
                    ? AccessTools.MethodDelegate<T>(info)
                    : null;
            }
            catch (Exception ex) { Faults.Report("OverflowStorage.Bind." + name, ex); return null; }
        }

        // The Heart's OWN interface: another mod owns that prefab, so none of its components or
        // fields are touched. The method moves the items and calls back with the answer.
        // Absence - the mod is off, too old or renamed - is cached by nothing and re-checked
        // later, because both mods may load after this one.
        private static Func<Container, long, string, string[], int[], Action<string>, string>
            HeartStore(string guid)
        {
            if (!Chainloader.PluginInfos.TryGetValue(guid, out var info)
                || !info.Instance || !info.Instance.isActiveAndEnabled) return null;
            bool lite = guid == LiteGuid;
            var api = info.Instance.GetType().Assembly.GetType(lite
                ? "Computer.StorageLite.StationHandoverApi"
                : "Computer.Storage.StationHandoverApi", false);
            int version = api?.GetField("Version",
                BindingFlags.Public | BindingFlags.Static)
                           ?.GetRawConstantValue() is int i
                ? i
                : 0;
            // Requires interface version 2 for the full mod and 1 for the lite mod. Older versions
            // count as absent.
            if (version < (lite ? 1 : 2)) return null;
            var method = api.GetMethod("Store",
                BindingFlags.Public | BindingFlags.Static,
                null,
                new[] { typeof(Container), typeof(long), typeof(string), typeof(string[]), typeof(int[]), typeof(Action<string>) },
                null);
            // The Store method must return string: an empty string means queued, and any other
            // text is a refusal.
            return method != null && method.ReturnType == typeof(string)
                ? (Func<Container, long, string, string[], int[], Action<string>, string>)
                    method.CreateDelegate(typeof(Func<Container, long, string, string[], int[], Action<string>, string>))
                : null;
        }

        // ALL of what still applies before anything leaves the bag: in reach, not dead or
        // teleporting, a known chest, owned by this game and not in use unless it is a Heart,
        // and access granted. remote: a live remote instance that survived the other
        // filters - that is not 'unreachable', and its save could not be confirmed.
        private static ZDO Accessible(Player player, Container chest) =>
            Accessible(player, chest, out _);
        private static ZDO Accessible(Player player, Container chest, out bool remote)
        {
            remote = false;
            // Compares squared distances: 10 m gives 100.
            if (!player || player.IsDead() || player.IsTeleporting() || !chest ||
                !chest.isActiveAndEnabled || CheckAccess == null ||
                (chest.transform.position - player.transform.position).sqrMagnitude > Range * Range) return null;
            var view = chest.GetComponent<ZNetView>();
            if (!view || !view.IsValid()) return null;
            var zdo = view.GetZDO();
            // A Heart skips the owner and in-use checks below. Only plain chests need local
            // ownership and an idle chest or wagon.
            bool heart = HeartMod(zdo.GetPrefab()) != null;
            if (!Chests.Contains(zdo.GetPrefab()) && !heart) return null;
            // A plain chest owned by another game is counted as remote, so Preview can say why
            // nothing was offered.
            if (!heart && !view.IsOwner()) { remote = true; return null; }
            if (!heart && (chest.IsInUse() || chest.m_wagon != null && chest.m_wagon.InUse())) return null;
            if (!CheckAccess(chest, player.GetPlayerID()) ||
                !PrivateArea.CheckAccess(chest.transform.position, 0f, false, false)) return null;
            return zdo;
        }

        // FIRST: decide what the bag gives back and where it goes. Nothing has been taken and no
        // bag state may change here.
        internal static Offer Preview(BagModel bag, string name, string itemLabel, int amount)
        {
            var player = Player.m_localPlayer;
            var template = Template(name);
            // The bag must hold the whole amount before any storage is looked at.
            if (!player || template == null || amount <= 0 || bag.Count(name) < amount) return null;
            var pieces = new List<Piece>();
            Piece.GetAllPiecesInRadius(player.transform.position, Range, pieces);
            // Nearest first. The first storage with room gets the whole offer, and no other
            // storage is used.
            var ordered = pieces
                .Where(p => p && p.IsPlacedByPlayer())
                .OrderBy(p => (p.transform.position - player.transform.position).sqrMagnitude);
            int remoteChests = 0;
            foreach (var piece in ordered)
            {
                if (!piece.TryGetComponent<Container>(out var target)) continue;
                var zdo = Accessible(player, target, out bool remote);
                if (zdo == null) { remoteChests += remote ? 1 : 0; continue; }
                string mod = HeartMod(zdo.GetPrefab());
                int space = mod != null
                    // A Heart offers only when its OWN interface is reachable and the item stacks.
                    ? (template.m_shared.m_maxStackSize > 1 && HeartStore(mod) != null ? amount : 0)
                    : (Load != null && Changed != null && !chestSaveFailed ? Plan(target.GetInventory(), template, amount) : 0);
                if (space > 0)
                {
                    var label = Localization.instance != null
                        ? Localization.instance.Localize(piece.m_name) : piece.m_name;
                    return new Offer(bag, name, itemLabel, space, target, zdo.m_uid, label, mod);
                }
            }
            Report(name, amount, 0, "none", remoteChests > 0
                ? "no available nearby storage; " + remoteChests + " chest(s) held by another game (a write there cannot be confirmed)"
                : "no available nearby storage");
            return null;
        }

        // SECOND: called again after the press has been confirmed. Returns what the player
        // reads; a Heart's later answer arrives through Feed.
        internal static string Send(Offer offer)
        {
            var player = Player.m_localPlayer;
            int sent = 0; string reason;
            // The offer holds the bag revision from Preview. Any change to the bag since then
            // voids the offer.
            if (!ReferenceEquals(offer.Bag, BagStore.Bag) || offer.Bag.Revision != offer.Revision ||
                offer.Bag.Count(offer.Item) < offer.Amount)
                reason = "Your loot bag changed. Take from the row again to make a new offer.";
            else if (!player || !(Accessible(player, offer.Target) is ZDO zdo) || zdo.m_uid != offer.Id)
                reason = "That storage is out of reach, busy or unavailable.";
            else if (!(Template(offer.Item) is ItemDrop.ItemData template))
                reason = "This item is no longer available.";
            else if (offer.IsHeart) return SendHeart(offer, player, template);
            else sent = SendChest(offer, player, zdo, template, out reason);
            if (sent > 0) offer.Bag.Take(offer.Item, sent); // only after the other side admitted it
            Report(offer.Item, offer.Amount, sent, offer.Id.ToString(), reason);
            return sent <= 0 ? reason
                : "Sent " + LootRules.Number(sent) + " to " + offer.Label + "."
                  + (sent < offer.Amount ? " The rest stayed in your loot bag." : "");
        }

        // One call, all or nothing. A refusal puts everything back in the bag; until an answer
        // comes the store waits in the pending list and is resent.
        private static string SendHeart(Offer offer, Player player, ItemDrop.ItemData item)
        {
            string Refused(string why)
            {
                Report(offer.Item, offer.Amount, 0, offer.Id.ToString(), why);
                return why;
            }

            var store = HeartStore(offer.HeartGuid);
            // Checked before anything leaves the bag, by the ObjectDB reference, never by the
            // chosen destination's display name.
            if (store == null || item.m_shared.m_maxStackSize <= 1
                || !ObjectDB.instance || ObjectDB.instance.GetItemPrefab(offer.Item) != item.m_dropPrefab)
                return Refused("This Heart cannot accept that item.");
            // Take may remove fewer than asked, so the record stores n, what actually left the
            // bag.
            int n = offer.Bag.Take(offer.Item, offer.Amount);
            if (n <= 0) return Refused("Your loot bag changed. Take from the row again to make a new offer.");
            // Written BEFORE the send: if the game dies with the items already gone from the
            // bag, the record is still there to be resent from.
            var pend = new Pending
            {
                Token = "lootbag-" + Guid.NewGuid().ToString("N"), Guid = offer.HeartGuid,
                Item = offer.Item, Label = offer.Label, World = ZNet.instance.GetWorldUID(),
                Heart = offer.Id, Amount = n
            };
            // The record goes on the list before the store call, so a callback during the call can
            // find and remove it.
            pending.Add(pend);
            Plugin.Diag("heart store", ("token", pend.Token.Substring(8, 8)), ("heart", pend.Heart),
                ("mod", pend.Guid), ("item", pend.Item), ("pieces", n), ("result", "sending"));
            sending = pend;
            // The finally clears sending even if Try throws.
            try { Try(pend, offer.Target, store); } finally { sending = null; }
            // If the record is already gone, the Heart answered during the call, and lastAnswer
            // holds that answer.
            return pending.Contains(pend)
                ? "Sending " + LootRules.Number(n) + " " + offer.ItemLabel + " to " + offer.Label + "..."
                : lastAnswer; // answered synchronously; Control reports this the one time
        }

        private static void Try(Pending p, Container heart, Func<Container, long, string, string[], int[], Action<string>, string> store)
        {
            p.Tries++;
            // The retry time is set before the call, so a record that stays waiting is not resent
            // before it.
            p.NextTry = Time.unscaledTime + ResendAfter;
            string refusal;
            try { refusal = store(heart, Player.m_localPlayer.GetPlayerID(), p.Token,
                new[] { p.Item }, new[] { p.Amount }, why => Answer(p, why)); }
            catch (Exception ex) { Faults.Report("OverflowStorage.Heart", ex); refusal = "the Heart call failed"; }
            // An empty answer means the Heart queued the store and will answer through the
            // callback. A record already gone from the list was answered inside the call, and
            // Answer has reported it.
            if (refusal.Length == 0 || !pending.Contains(p)) return; // queued for the ACK, or answered inside
            // Only the first try's refusal is final and returns the items to the bag. Later
            // refusals keep the record for another try. Tries is not saved, so the first try after
            // a load also counts as a first try.
            if (p.Tries == 1) Answer(p, refusal); else Plugin.Diag("heart store",
                ("token", p.Token.Substring(8, 8)), ("tries", p.Tries), ("result", "not sent, will retry"), ("why", refusal));
        }

        private static void Answer(Pending p, string why)
        {
            // Remove returns false for a record already answered, so a repeated or late callback
            // changes nothing.
            if (!pending.Remove(p)) return; // older than our records: a late copy of an answer already told
            if (why.Length == 0)
            {
                lastAnswer = "Sent " + LootRules.Number(p.Amount) + " to " + p.Label + ".";
                // While this record is being sent, SendHeart returns this text instead, so the
                // feed shows it only once.
                if (sending != p) Feed.Post(lastAnswer);
                Plugin.Diag("heart store", ("token", p.Token.Substring(8, 8)),
                    ("item", p.Item), ("pieces", p.Amount), ("tries", p.Tries), ("result", "stored"));
            }
            else
            {
                var player = Player.m_localPlayer;
                // Refused items go back through the bag's normal receive path, at the player's
                // position, or at the world origin if there is no player.
                BagStore.Receive(new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>(p.Item, p.Amount) },
                    player ? player.transform.position : Vector3.zero, LootSource.Api);
                lastAnswer = p.Label + " refused: " + why + " The items are back in your loot bag.";
                if (sending != p) Feed.Post(lastAnswer);
                Plugin.Diag("heart store", ("token", p.Token.Substring(8, 8)), ("item", p.Item), ("pieces", p.Amount),
                    ("tries", p.Tries), ("result", "refused, back in bag"), ("why", why));
            }
        }

        // While something waits, look again for the HEART and retry the store. Own chests get
        // nothing here - a chest that does not take its items now is not in reach any more.
        internal static void Tick()
        {
            // Runs at most once a second, and only with a loaded bag, player and world.
            if (pending.Count == 0 || Time.unscaledTime < nextTick || !BagStore.Ready ||
                !Player.m_localPlayer || !ZNet.instance || !ZNetScene.instance) return;
            nextTick = Time.unscaledTime + 1f;
            long world = ZNet.instance.GetWorldUID();
            // A copy, because Try and Answer remove records from the list while it is walked.
            foreach (var p in pending.ToArray())
            {
                // A record from another world waits until that world is loaded again.
                if (p.World != world || Time.unscaledTime < p.NextTry) continue; // never the last game's, never a busy one
                var obj = ZNetScene.instance.FindInstance(p.Heart);
                var heart = obj ? obj.GetComponent<Container>() : null;
                var store = HeartStore(p.Guid);
                if (heart == null || store == null)
                {
                    // Waits 5 seconds instead of the 1-second tick while the Heart or its mod is
                    // missing.
                    p.NextTry = Time.unscaledTime + 5f; // an unloaded zone is not a retry every second
                    // Told is not saved, so after a load the player is told again.
                    if (!p.Told)
                    {
                        p.Told = true;
                        Feed.Post(LootRules.Number(p.Amount) + " pieces wait to be stored in " + p.Label + ". Go near it again.");
                        Plugin.Diag("heart store", ("token", p.Token.Substring(8, 8)), ("result", "waiting, Heart not loaded or its mod off"));
                    }
                    continue;
                }
                Try(p, heart, store);
            }
        }

        // One store per line, tab-separated; the label loses its tabs and line breaks on save.
        internal static void LoadPending(Player player)
        {
            // Cleared first, so a character with no saved key starts with nothing waiting.
            pending.Clear();
            if (!player.m_customData.TryGetValue(PendingKey, out string value) || string.IsNullOrEmpty(value)) return;
            var inv = CultureInfo.InvariantCulture;
            foreach (string line in value.Split('\n'))
            {
                var fields = line.Split('\t');
                // Eight tab-separated fields. The token is "lootbag-" plus a 32-digit hex Guid: 8
                // + 32 = 40 characters. The mod id must be one of the two known Heart mods, and
                // the amount must be positive.
                if (fields.Length == 8 && fields[0].StartsWith("lootbag-", StringComparison.Ordinal) && fields[0].Length == 40
                    && (fields[1] == StorageGuid || fields[1] == LiteGuid) && fields[2].Length > 0
                    && long.TryParse(fields[3], NumberStyles.Integer, inv, out long world)
                    && long.TryParse(fields[4], NumberStyles.Integer, inv, out long user)
                    && uint.TryParse(fields[5], NumberStyles.Integer, inv, out uint id)
                    && int.TryParse(fields[6], NumberStyles.Integer, inv, out int amount) && amount > 0)
                    pending.Add(new Pending { Token = fields[0], Guid = fields[1], Item = fields[2],
                        World = world, Heart = new ZDOID(user, id), Amount = amount,
                        Label = fields[7].Length > 0 ? fields[7] : "Heart" });
                else if (line.Length > 0)
                {
                    // A line that fails is left out of the list and would be lost on the next
                    // save. The first unreadable text is kept whole and never overwritten.
                    if (!player.m_customData.ContainsKey(PendingKey + ".unreadable")) player.m_customData[PendingKey + ".unreadable"] = value;
                    Plugin.Log.LogError("Computer Auto Lootbag: a waiting Heart store of this character could not be read. The text was kept under '" + PendingKey + ".unreadable'.");
                }
            }
            if (pending.Count > 0)
            {
                int n = 0;
                foreach (var p in pending) n += p.Amount;
                Plugin.Diag("heart stores loaded", ("stores", pending.Count), ("pieces", n));
            }
        }

        internal static void SavePending(Player player)
        {
            // With nothing waiting, the key is removed rather than saved empty.
            if (pending.Count == 0) player.m_customData.Remove(PendingKey);
            else { var inv = CultureInfo.InvariantCulture;
                   player.m_customData[PendingKey] = string.Join("\n", pending.Select(p =>
                       string.Join("\t", p.Token, p.Guid, p.Item, p.World.ToString(inv), p.Heart.UserID.ToString(inv), p.Heart.ID.ToString(inv),
                           p.Amount.ToString(inv), p.Label.Replace("\t", " ").Replace("\n", " "))).ToArray()); }
        }

        // The packed inventory is the chest's own save format: the items go in, the chest
        // saves, and the save is read back. A save that does not match is undone and remembered.
        private static int SendChest(Offer offer, Player player, ZDO zdo, ItemDrop.ItemData item,
            out string reason)
        {
            reason = "That chest is full or unavailable.";
            if (Load == null || Changed == null || chestSaveFailed) return 0;
            // Refreshes the inventory from the chest's saved state before planning on it.
            Load(offer.Target);
            if (Accessible(player, offer.Target) != zdo) return 0; // closed or replaced mid-call
            var inventory = offer.Target.GetInventory();
            var plan = new List<(ItemDrop.ItemData, int, int)>();
            int placed = Plan(inventory, item, offer.Amount, plan); // re-checked on the live inventory
            if (placed == 0) return 0;
            var all = inventory.GetAllItems();
            // Stacks are raised in place. New slots are added to the inventory's own item list, so
            // Save below packs them.
            foreach (var (slot, before, add) in plan)
            {
                slot.m_stack = before + add;
                if (before == 0) all.Add(slot);
            }
            try
            {
                // Packed before Changed. The bytes the chest holds afterwards must equal these
                // exactly, or the write counts as failed.
                var saved = new ZPackage();
                inventory.Save(saved);
                try { Changed(inventory, true, false); } catch (Exception ex) { Faults.Report("OverflowStorage.Save", ex); }
                var stored = zdo.GetByteArray(ZDOVars.s_items, Array.Empty<byte>());
                if (stored != null && stored.SequenceEqual(saved.GetArray())) { reason = ""; return placed; }
            }
            catch (Exception ex) { Faults.Report("OverflowStorage.ReadBack", ex); }

            // Undoes the plan: added slots leave the list, and raised stacks go back to their old
            // size.
            foreach (var (slot, before, _) in plan)
                if (before == 0) all.Remove(slot);
                else slot.m_stack = before;
            // This stays set for the rest of the session, so Preview and SendChest offer no chest
            // afterwards.
            chestSaveFailed = true; // never reshape a chest that did not confirm its save
            // The restored inventory is written only while the chest still passes every access
            // check.
            try { if (Accessible(player, offer.Target) == zdo) Changed(inventory, true, false); }
            catch (Exception ex) { Faults.Report("OverflowStorage.Restore", ex); }
            reason = "The chest did not confirm its save. Check the chest before trying again.";
            return 0;
        }

        private static int Plan(Inventory inventory, ItemDrop.ItemData item, int amount,
            List<(ItemDrop.ItemData, int, int)> plan = null)
        {
            // The stack size is kept between 1 and 65535. A max stack of 0 counts as 1, so each
            // item takes its own cell.
            int stackSize = Math.Min(65535, Math.Max(1, item.m_shared.m_maxStackSize));
            int left = amount;
            if (stackSize > 1)
                foreach (var slot in inventory.GetAllItems())
                    if (slot.m_stack > 0 && slot.m_stack < stackSize && Same(slot, item))
                    {
                        // Tops up partial stacks first. For example, with stackSize 50, a slot at 30
                        // and 45 left: add 20, leaving 25.
                        int add = Math.Min(left, stackSize - slot.m_stack);
                        plan?.Add((slot, slot.m_stack, add));
                        if ((left -= add) == 0) return amount;
                    }
            // Then fills empty cells row by row, each with up to one full stack. For example, 120
            // with stackSize 50 fills three cells with 50, 50 and 20.
            for (int y = 0; y < inventory.GetHeight() && left > 0; y++)
                for (int x = 0; x < inventory.GetWidth() && left > 0; x++)
                    if (inventory.GetItemAt(x, y) == null)
                    {
                        int add = Math.Min(left, stackSize);
                        if (plan != null)
                        {
                            var fresh = item.Clone();
                            fresh.m_gridPos = new Vector2i(x, y);
                            plan.Add((fresh, 0, add));
                        }
                        left -= add;
                    }
            // With no list this only counts the space. A result below amount means only part fits.
            return amount - left;
        }

        private static bool Same(ItemDrop.ItemData a, ItemDrop.ItemData b)
        {
            // An equipped slot never takes more. Custom data must match key for key, with the same
            // count on both sides.
            return a.m_dropPrefab == b.m_dropPrefab && !a.m_equipped && a.m_quality == b.m_quality &&
                a.m_variant == b.m_variant && a.m_worldLevel == b.m_worldLevel && a.m_durability == b.m_durability &&
                a.m_crafterID == b.m_crafterID && a.m_crafterName == b.m_crafterName && a.m_cheated == b.m_cheated &&
                a.m_customData.Count == b.m_customData.Count &&
                a.m_customData.All(p => b.m_customData.TryGetValue(p.Key, out string w) && w == p.Value);
        }

        private static ItemDrop.ItemData Template(string name)
        {
            // Only a CLONE of this plugin's own catalog prefab itself, never a quest item.
            var prefab = RareItems.Find(name);
            // The catalog prefab's own name must equal the requested name. Quest items are never
            // sent.
            if (!prefab || prefab.gameObject.name != name || prefab.m_itemData?.m_shared == null
                || prefab.m_itemData.m_shared.m_questItem)
                return null;
            var template = prefab.m_itemData.Clone();
            template.m_dropPrefab = prefab.gameObject;
            // The world level is set to this game's level, so Same can match stacks already in the
            // chest.
            template.m_worldLevel = (byte)Game.m_worldLevel;
            template.m_equipped = false;
            return template;
        }

        private static void Report(string item, int asked, int sent, string key, string reason)
        {
            // At most one report per half second. Reports in between are dropped.
            if (Time.unscaledTime < nextLog) return; nextLog = Time.unscaledTime + 0.5f;
            Plugin.Diag("overflow storage", ("key", key), ("item", item), ("asked", asked), ("sent", sent),
                ("result", sent == asked ? "sent" : sent > 0 ? "partial" : "refused"), ("reason", reason));
        }

        /// <summary>
        /// Holds the bag revision at creation, so Send can tell whether the bag changed since.
        /// </summary>
        internal sealed class Offer
        {
            internal readonly BagModel Bag;
            internal readonly int Revision;
            internal readonly int Amount;
            internal readonly string Item, ItemLabel, Label;
            internal readonly Container Target;
            internal readonly ZDOID Id;
            internal readonly string HeartGuid; // null: an ordinary chest
            internal bool IsHeart => HeartGuid != null;
            internal Offer(BagModel bag, string item, string itemLabel, int amount, Container target, ZDOID id, string label, string heartGuid)
            { Bag = bag; Revision = bag.Revision; Item = item; ItemLabel = itemLabel; Amount = amount; Target = target; Id = id; Label = label; HeartGuid = heartGuid; }
        }

        /// <summary>
        /// Only Token, Guid, Item, World, Heart, Amount and Label are saved. Tries, NextTry and
        /// Told start over after a load.
        /// </summary>
        private sealed class Pending
        {
            internal string Token = "", Guid = "", Item = "", Label = "Heart";
            internal long World;
            internal ZDOID Heart;
            internal int Amount, Tries;
            internal float NextTry;
            internal bool Told;
        }
    }

    // Taking everything from your own tombstone lets the bag recover what the corpse held.
    [HarmonyPatch(typeof(TombStone), "OnTakeAllSuccess")]
    internal static class OwnTombstoneTakenPatch
    {
        // Runs after the Postfixes of other mods.
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(TombStone __instance, bool __runOriginal)
        {
            // If a prefix skipped the original, nothing is recovered.
            try { if (__runOriginal) BagStore.RecoverOwnCorpse(__instance.GetComponent<Container>()); }
            catch (Exception ex) { Faults.Report("OwnTombstoneTakenPatch", ex); }
        }
    }

    // Opening your own tombstone recovers the same way as taking everything from it.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    internal static class OwnTombstoneOpenedPatch
    {
        private static void Postfix(InventoryGui __instance, Container container, bool __runOriginal)
        {
            // Recovers only when the inventory screen actually shows this container.
            try { if (__runOriginal && container && ReferenceEquals(CarryNet.CurrentContainer(__instance), container))
                BagStore.RecoverOwnCorpse(container); }
            catch (Exception ex) { Faults.Report("OwnTombstoneOpenedPatch", ex); }
        }
    }
}
