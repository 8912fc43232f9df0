/*
 * Keeps the local character's loot bag, the bags it left at its bodies and its sealed-bag entries
 * as static state, read from the player's m_customData in Loaded and written back in Saving.
 * Receive stores incoming loot up to a per-item cap and spawns the rest on the ground, while
 * TakeOut moves pieces into the inventory. Tick advances the bag clock while the game is unpaused,
 * posts batched gain and overflow messages, recovers left bags at their spots and sweeps expiries.
 * Died moves the whole bag into a LeftBag record, and every later recovery, seal, return or
 * receipt goes through CommitCarry, which writes three save keys together before swapping the
 * in-memory state. Azoth exchanges run Begin, Stage, Commit, End in that order, guarded by an
 * intent marker in custom data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace Computer.AutoLootbag
{
    /// <summary>
    /// The player's own holding area. Its clock only advances while the game is unpaused.
    /// </summary>
    internal static class BagStore
    {
        /// <summary>
        /// Custom-data key for the serialized active bag; when it cannot be parsed, the raw text is
        /// copied once to this key plus ".unreadable".
        /// </summary>
        internal const string SaveKey = "ComputerAutoLootbag.v1";
        internal const string LeftKey = "ComputerAutoLootbag.left.v1";
        /// <summary>
        /// Ready needs both bag and owner set, with owner equal to the current local player's ID,
        /// so after a character switch Bag reads null until Loaded runs for the new character.
        /// </summary>
        private static BagModel bag;
        private static long owner;
        /// <summary>
        /// Reused buffer that bag.Expire fills on each sweep in Tick.
        /// </summary>
        private static readonly List<Gone> gone = new List<Gone>();
        /// <summary>
        /// Per-item totals stored since the last flush; Tick posts and clears them every 1.5
        /// seconds, and Loaded and Died clear them.
        /// </summary>
        private static readonly List<KeyValuePair<string, int>> gains = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Per-item totals that fell on the ground because the bag was full, flushed on the same
        /// 1.5-second schedule as gains.
        /// </summary>
        private static readonly List<KeyValuePair<string, int>> spilled = new List<KeyValuePair<string, int>>();
        private static readonly List<KeyValuePair<string, int>> lines = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Keys compare ordinally; an item's entry is removed when it is deleted or expires, and
        /// the whole map is cleared on load and death.
        /// </summary>
        private static readonly Dictionary<string, long> announced = new Dictionary<string, long>(StringComparer.Ordinal);
        /// <summary>
        /// These deadlines use Time.unscaledTime, so they keep counting even when Time.timeScale is
        /// zero.
        /// </summary>
        private static float nextSweep;
        private static float nextGains;
        private static float nextSpot;

        /// <summary>
        /// The loot bags this character left behind at their bodies, oldest first. Recovered the next time the
        /// character stands where each one was left.
        /// </summary>
        private static List<LeftBag> left = new List<LeftBag>();
        /// <summary>Bumps whenever <see cref="left"/> changes, so the in-world pins know to redraw.</summary>
        internal static int LeftRevision;
        /// <summary>
        /// -100 means no recent tombstone; Died attaches the stored tombstone ID only when it runs
        /// within one frame of TombstoneMade.
        /// </summary>
        private static int tombFrame = -100;
        private static long tombUser;
        private static uint tombId;
        /// <summary>
        /// Holds this owner's escrow entries and the non-escrow receipts this character carries for
        /// others; CommitCarry replaces the list rather than editing it.
        /// </summary>
        private static List<SealedBag> seals = new List<SealedBag>();
        /// <summary>
        /// False when the saved carry text failed to parse; recovery and every seal operation then
        /// refuse, and SaveCarry leaves the stored text untouched.
        /// </summary>
        private static bool carryReadable = true;
        internal const string CarryKey = "ComputerAutoLootbag.carry.v1";
        internal const string AzothIntentKey = "ComputerAutoLootbag.azoth.v1";
        /// <summary>
        /// Non-null only while an Azoth operation is open; azothInitial holds the header that each
        /// later state marker is built on.
        /// </summary>
        private static Player azothOperationPlayer;
        private static string azothInitial = "";

        /// <summary>
        /// Refuses when the bag is not ready, another operation is open, or a marker from an
        /// earlier run is still stored; only EndAzothOperation with uncertain false removes that
        /// marker, so a stuck marker blocks conversion until someone clears it.
        /// </summary>
        internal static bool BeginAzothOperation(Player player, string selected, out string why)
        {
            why = "";
            if (!Ready || azothOperationPlayer != null) { why = "Your lootbag is busy or not ready."; return false; }
            if (player.m_customData.ContainsKey(AzothIntentKey))
            { why = "An earlier Azoth exchange needs inspection. Conversion is held; nothing will be retried automatically."; return false; }
            // Base64 keeps any line breaks in the serialized bag from splitting the line-based
            // marker.
            string full = bag.Serialize();
            azothInitial = "CAAZ1\nowner=" + player.GetPlayerID().ToString() + "\nworld="
                + ZNet.instance.GetWorldUID().ToString() + "\nsource=active bag only\nselection="
                + (selected ?? "all eligible") + "\noriginal=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(full)) + "\n";
            player.m_customData[AzothIntentKey] = azothInitial + "state=started\n";
            azothOperationPlayer = player;
            return true;
        }

        /// <summary>
        /// Throws instead of returning false when the player changed or the bag object was replaced
        /// since Begin. The marker is rebuilt from the header rather than appended to, so only the
        /// latest pending state is kept.
        /// </summary>
        internal static void StageAzothIntent(string item, int amount, int value, BagModel original)
        {
            var player = azothOperationPlayer;
            if (!Ready || !player || player != Player.m_localPlayer || !ReferenceEquals(bag, original))
                throw new InvalidOperationException("Original active bag owner changed.");
            player.m_customData[AzothIntentKey] = azothInitial + "state=pending\nitem=" + item
                + "\namount=" + amount.ToString() + "\nexpectedAzoth=" + value.ToString()
                + "\nbefore=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(original.Serialize())) + "\n";
        }

        /// <summary>
        /// Returns false without writing anything when the player or bag no longer match; otherwise
        /// it appends the committed state and the new bag to the marker.
        /// </summary>
        internal static bool CommitAzoth(BagModel expected, BagModel replacement)
        {
            var player = azothOperationPlayer;
            if (!Ready || !player || player != Player.m_localPlayer || !ReferenceEquals(bag, expected)) return false;
            string next = replacement.Serialize();
            var marker = player.m_customData[AzothIntentKey] + "state=source committed\nafter="
                + Convert.ToBase64String(Encoding.UTF8.GetBytes(next)) + "\n";
            // Both keys are written before the in-memory bag is swapped, so a save taken
            // afterwards matches the marker.
            player.m_customData[SaveKey] = next; player.m_customData[AzothIntentKey] = marker;
            bag = replacement; return true;
        }

        /// <summary>
        /// Calls for a player other than the one that began the operation are ignored. An uncertain
        /// result keeps the marker, with the result's line breaks replaced by spaces so it stays on
        /// one line, and that kept marker blocks the next Begin.
        /// </summary>
        internal static void EndAzothOperation(Player player, bool uncertain, string result)
        {
            if (player != azothOperationPlayer) return;
            try
            {
                if (uncertain) player.m_customData[AzothIntentKey] = player.m_customData[AzothIntentKey]
                    + "state=UNCERTAIN\nresult=" + result.Replace('\n', ' ') + "\n";
                else player.m_customData.Remove(AzothIntentKey);
            }
            finally { azothOperationPlayer = null; azothInitial = ""; }
        }

        /// <summary>
        /// Returns the current list object; CommitCarry swaps in a new list, so callers should read
        /// this again rather than keep the old reference.
        /// </summary>
        internal static IReadOnlyList<LeftBag> Left => left;

        internal static bool Ready
        {
            get
            {
                // Unity's bool conversion makes a destroyed or missing local player read as not
                // ready.
                Player p = Player.m_localPlayer;
                return bag != null && p && owner == p.GetPlayerID();
            }
        }

        internal static BagModel Bag => Ready ? bag : null;

        /// <summary>
        /// Returns early for player ID 0 and when this same character is already loaded, so
        /// repeated calls do not reset the running bag or its buffers.
        /// </summary>
        internal static void Loaded(Player player)
        {
            long id = player.GetPlayerID();
            if (id == 0) return;
            if (bag != null && owner == id) return;
            player.m_customData.TryGetValue(SaveKey, out string raw);
            if (!BagModel.TryParse(raw, out BagModel loaded))
            {
                // Never silently drop a bag somebody earned. Keep the raw text where it can be inspected.
                if (!player.m_customData.ContainsKey(SaveKey + ".unreadable"))
                    player.m_customData[SaveKey + ".unreadable"] = raw ?? "";
                Plugin.Log.LogError("Computer Auto Lootbag: the saved loot bag of this character could not be read. "
                    + "It was kept under '" + SaveKey + ".unreadable' and a new bag was started.");
            }
            bag = loaded;
            owner = id;
            // Carry, network and overflow state load together with the bag so that all of them
            // belong to the same character.
            LoadCarry(player);
            LootNet.Load(player);
            OverflowStorage.LoadPending(player);
            // Clears buffers left over from the previous character so its messages are not posted
            // for this one.
            announced.Clear();
            gains.Clear();
            spilled.Clear();
            player.m_customData.TryGetValue(LeftKey, out string leftRaw);
            if (!LeftBags.TryParse(leftRaw, out left))
            {
                if (!player.m_customData.ContainsKey(LeftKey + ".unreadable"))
                    player.m_customData[LeftKey + ".unreadable"] = leftRaw ?? "";
                Plugin.Log.LogError("Computer Auto Lootbag: the bags this character left at its bodies could not be read. "
                    + "The text was kept under '" + LeftKey + ".unreadable'.");
            }
            // Bumped even when the list is empty, so pins from a previous character are redrawn.
            LeftRevision++;
            if (left.Count > 0)
            {
                int leftPieces = 0;
                foreach (LeftBag b in left) leftPieces += b.Bag.Pieces;
                Plugin.Diag("left loaded", ("bags", left.Count), ("pieces", leftPieces));
            }
            int pieces = 0;
            foreach (BagItem item in loaded.Items.Values) pieces += item.Total;
            // Clock counts seconds of unpaused play, so a Clock of 5430 logs playedMin 90.
            Plugin.Diag("loaded", ("kinds", loaded.Items.Count), ("pieces", pieces), ("playedMin", (int)(loaded.Clock / 60.0)));
        }

        /// <summary>
        /// Writes the bag, carry, network, overflow and left-bag data into the character's custom
        /// data; the Azoth marker is left as it is.
        /// </summary>
        internal static void Saving(Player player)
        {
            // Only ever the local player's save.
            if (bag == null || player != Player.m_localPlayer || owner != player.GetPlayerID()) return;
            player.m_customData[SaveKey] = bag.Serialize();
            SaveCarry(player);
            LootNet.Save(player);
            OverflowStorage.SavePending(player);
            // An empty list removes the key, so no stale record survives into the save.
            if (left.Count > 0) player.m_customData[LeftKey] = LeftBags.Serialize(left);
            else player.m_customData.Remove(LeftKey);
        }

        /// <summary>
        /// Remembers the tombstone just made for this character's body.
        /// </summary>
        internal static void TombstoneMade(TombStone stone, long ownerId)
        {
            // Records the tombstone's ZDO ID and the frame it was made on, but only for this
            // character's own body.
            if (bag == null || ownerId != owner || !stone.TryGetComponent(out ZNetView view) || !view.IsValid()) return;
            var id = view.GetZDO().m_uid;
            tombUser = id.UserID; tombId = id.ID; tombFrame = Time.frameCount;
        }

        /// <summary>
        /// Runs only with StayAtBody on, for the local owner, and with at least one item kind in
        /// the bag. The current BagModel object itself moves into the record, and a new bag starts
        /// with the same Clock so that timers keep counting from the same play time.
        /// </summary>
        internal static void Died(Player player)
        {
            if (!Plugin.StayAtBody.Value || bag == null || player != Player.m_localPlayer
                || owner != player.GetPlayerID() || bag.Items.Count == 0) return;
            ZNet net = ZNet.instance;
            Vector3 at = player.transform.position;
            var record = new LeftBag
            {
                World = net ? net.GetWorldUID() : 0,
                WorldName = net ? net.GetWorldName() : "",
                X = at.x, Y = at.y, Z = at.z,
                Bag = bag,
            };
            // A tombstone made on frame 500 is attached when Died runs on frame 500 or 501, but
            // not on 502.
            if (Time.frameCount - tombFrame <= 1) { record.TombUser = tombUser; record.TombId = tombId; }
            // Resetting the marker keeps a later death from reusing this tombstone.
            tombFrame = -100;
            left.Add(record);
            bag = new BagModel { Clock = record.Bag.Clock };
            announced.Clear();
            gains.Clear();
            spilled.Clear();
            LeftRevision++;
            int pieces = record.Bag.Pieces;
            Plugin.Diag("left", ("pieces", pieces), ("kinds", record.Bag.Items.Count), ("tombstone", record.HasTomb),
                ("at", at.ToString("F0")), ("bagsLeft", left.Count));
            Feed.Post("Your loot bag stays at your body: " + LootRules.Number(pieces) + (pieces == 1 ? " piece" : " pieces"));
        }

        /// <summary>
        /// Splits the left bag between the active bag and an optional escrow part using the capped
        /// per-item limit. Copies of left and seals are edited and handed to CommitCarry, so a
        /// failed write leaves the in-memory state unchanged.
        /// </summary>
        private static void Recover(int index, string by)
        {
            if (!Ready || !carryReadable || index < 0 || index >= left.Count) return;
            LeftBag record = left[index];
            SealRules.CollectDeath(bag, record, Mathf.Clamp(Plugin.MaxPerItem.Value, 1, LootRules.HardCap),
                out BagModel active, out LeftBag escrow);
            var bags = new List<LeftBag>(left);
            bags.RemoveAt(index);
            var entries = new List<SealedBag>(seals);
            if (escrow != null)
            {
                // The escrow part becomes a sealed entry with this character as both owner and
                // carrier.
                entries.Add(new SealedBag { Token = Guid.NewGuid().ToString("N"), Owner = owner, Carrier = owner,
                    OwnerName = Player.m_localPlayer.GetPlayerName(), CarrierName = Player.m_localPlayer.GetPlayerName(),
                    Escrow = true, Record = escrow });
            }
            CommitCarry(active, bags, entries);
            // left is read after CommitCarry, so bagsLeft reports the remaining count.
            Plugin.Diag("recovered", ("pieces", record.Bag.Pieces), ("by", by), ("sealed", escrow != null), ("bagsLeft", left.Count));
            Feed.Post(escrow == null ? "Your Computer Lootbag was recovered."
                : "Computer Lootbag collected: active bag full. Open J and use Unseal after making room; timers stay paused.");
        }

        /// <summary>When the player stands beside a left bag, put it back on.</summary>
        private static void CheckSpots(Player player)
        {
            // Checks at most twice per second, and never while the player is dead or has a corpse
            // open.
            if (Time.unscaledTime < nextSpot) return;
            nextSpot = Time.unscaledTime + 0.5f;
            if (left.Count == 0 || player.IsDead() || CarryNet.OpenCorpse(out _, out _)) return;
            ZNet net = ZNet.instance;
            long world = net ? net.GetWorldUID() : 0;
            Vector3 at = player.transform.position;
            for (int i = 0; i < left.Count; i++)
            {
                if (!LeftBags.AtSpot(left[i], world, at.x, at.y, at.z)) continue;
                if (OwnTombstoneNear(left[i])) continue; // let this character loot its own tombstone first
                // Only one bag is recovered per check, because Recover replaces the list and
                // shifts the indices.
                Recover(i, "spot");
                return;
            }
        }

        /// <summary>True when one of this character's own tombstones is close enough to the bag's record to loot.</summary>
        private static bool OwnTombstoneNear(LeftBag record)
        {
            // Scans every TombStone in the scene on each call and keeps only those whose ZDO owner
            // is this character.
            var stones = UnityEngine.Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None);
            for (int i = 0; i < stones.Length; i++)
            {
                if (!stones[i] || !stones[i].TryGetComponent(out ZNetView view) || !view.IsValid()) continue;
                if (view.GetZDO().GetLong(ZDOVars.s_owner, 0) != owner) continue;
                Vector3 p = stones[i].transform.position;
                // Only horizontal distance counts, compared as squares so that no square root is
                // needed.
                float dx = p.x - record.X, dz = p.z - record.Z;
                if (dx * dx + dz * dz <= LeftBags.OwnTombstoneNear * LeftBags.OwnTombstoneNear) return true;
            }
            return false;
        }

        /// <summary>
        /// With the bag off or not ready, everything is spawned on the ground and nothing is
        /// tallied.
        /// </summary>
        internal static void Receive(List<KeyValuePair<string, int>> items, Vector3 at, LootSource source)
        {
            bool bagging = Ready && Plugin.UseBag.Value;
            int cap = Mathf.Clamp(Plugin.MaxPerItem.Value, 1, LootRules.HardCap);
            int minutes = Plugin.Minutes.Value;
            foreach (var kv in items)
            {
                // For example, 30 coins with 20 accepted by bag.Add gives +20 in gains, and the
                // other 10 spawn at the given position and are tallied as spilled.
                int stored = bagging ? bag.Add(kv.Key, kv.Value, cap, minutes) : 0;
                if (stored > 0) Tally(gains, kv.Key, stored);
                int spill = kv.Value - stored;
                if (spill > 0)
                {
                    Ground.Spawn(kv.Key, spill, at);
                    // Off-bag drops are the game, not overflow, so they are announced only when the bag was on.
                    if (bagging) Tally(spilled, kv.Key, spill);
                }
            }
        }

        /// <summary>
        /// A linear search merges repeated names, and each item keeps the position of its first
        /// appearance in the message.
        /// </summary>
        private static void Tally(List<KeyValuePair<string, int>> list, string name, int amount)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i].Key == name) { list[i] = new KeyValuePair<string, int>(name, list[i].Value + amount); return; }
            list.Add(new KeyValuePair<string, int>(name, amount));
        }

        internal const string InventoryFull = "Inventory full";

        /// <summary>
        /// Every actual take, logged with what was asked, what was in the bag and what actually moved.
        /// </summary>
        internal static int TakeOut(string name, int want, out string note)
        {
            // Logs what was asked, the bag count before and after, and what actually moved. The
            // result is "ok" or "nothing" with no note, and "partial" or "refused" with the note
            // attached.
            int before = Ready ? bag.Count(name) : 0;
            int moved = TakeOutCore(name, want, out note);
            Plugin.Diag("take", ("item", name), ("asked", want), ("inBag", before), ("moved", moved),
                ("left", Ready ? bag.Count(name) : 0),
                ("result", note.Length == 0 ? (moved > 0 ? "ok" : "nothing") : (moved > 0 ? "partial: " + note : "refused: " + note)));
            return moved;
        }

        private static int TakeOutCore(string name, int want, out string note)
        {
            note = "";
            Player p = Player.m_localPlayer;
            if (!Ready || !p || want <= 0) return 0;
            // Only as many as the INVENTORY accepts: free space counts both the stacks it can still top up and every
            // empty slot.
            var item = RareItems.Find(name);
            // RareItems.Find returns an object whose gameObject is added to the inventory; without
            // shared item data the item cannot be placed, so nothing moves.
            var shared = item ? item.m_itemData?.m_shared : null;
            if (shared == null) { note = "This item's mod is not installed. It stays in the bag."; return 0; }
            var inventory = p.GetInventory();
            int stackSize = Math.Max(1, shared.m_maxStackSize);
            // Room is the free space in existing stacks plus every empty slot at full stack size.
            // For example, 10 spare in a stack plus 2 empty slots with stack size 50 gives 110. It
            // is computed as long to avoid int overflow.
            long room = inventory.FindFreeStackSpace(shared.m_name, Game.m_worldLevel) + (long)inventory.GetEmptySlots() * stackSize;
            // request is the most that could move; falling short of it sets the InventoryFull note
            // even after a partial move.
            int request = Math.Min(want, bag.Count(name));
            int accept = LootRules.Fit(want, bag.Count(name), room);
            if (accept <= 0) { note = InventoryFull; return 0; }
            int before = inventory.CountItems(shared.m_name, -1, true);
            int remaining = accept;
            // Adds at most one stack per call and stops at the first failed AddItem.
            while (remaining > 0)
            {
                int chunk = Math.Min(remaining, stackSize);
                if (!inventory.AddItem(item.gameObject, chunk)) break;
                remaining -= chunk;
            }
            // The inventory is the only source of truth.
            int moved = Mathf.Clamp(inventory.CountItems(shared.m_name, -1, true) - before, 0, accept);
            bag.Take(name, moved);
            if (moved < request) note = InventoryFull;
            return moved;
        }

        /// <summary>
        /// Switch loot-into-bag on or off and announce it once.
        /// Turning it on does not drain what is already inside, so nothing is lost without the player asking.
        /// </summary>
        internal static void SetUse(bool on, string by)
        {
            // Does nothing when the flag already has that value, so the announcement is never
            // repeated.
            if (Plugin.UseBag.Value == on) return;
            Plugin.UseBag.Value = on;
            // LootNet is flagged right away so that others see the new state.
            LootNet.FlagNow();
            Plugin.Diag("use", ("state", on ? "on" : "off"), ("by", by));
            Feed.Post(on ? "Loot bag on: loot goes into your bag" : "Loot bag off: your share of new loot drops on the ground");
        }

        internal static int Count(string name)
        {
            if (!Ready) return 0;
            return bag.Count(name);
        }

        internal static int Delete(string name)
        {
            if (!Ready) return 0;
            // Takes the full count; announced is left alone when nothing was removed.
            int n = bag.Take(name, bag.Count(name));
            if (n <= 0) return 0;
            announced.Remove(name);
            Plugin.Diag("deleted", ("item", name), ("pieces", n));
            return n;
        }

        internal static void Tick(float delta)
        {
            // Network and ground-drop work runs even when no bag is ready.
            LootNet.Register();
            Ground.Drain();
            LootNet.Tick();
            Player p = Player.m_localPlayer;
            if (!p || bag == null || owner != p.GetPlayerID()) return;
            LootNet.PublishFlag(p);
            // Capped at one second per call, so a long frame hitch adds at most one second to the
            // clock.
            if (!Game.IsPaused()) bag.Clock += Mathf.Min(delta, 1f);
            if (Time.unscaledTime >= nextGains)
            {
                nextGains = Time.unscaledTime + 1.5f;
                if (gains.Count > 0)
                {
                    // Gains are cleared even when ShowGains is off, so they never build up.
                    if (Plugin.ShowGains.Value) Feed.Post(Feed.List(gains, "+"));
                    gains.Clear();
                }
                if (spilled.Count > 0)
                {
                    string names = Feed.List(spilled, "");
                    Feed.Post("Bag full: " + names + " fell on the ground");
                    Plugin.Diag("bag full", ("onGround", names));
                    spilled.Clear();
                }
            }
            // Spot checks and pin sync run on every tick; only the expiry sweep below is limited
            // to once a second.
            CheckSpots(p);
            LeftPins.Sync(left, LeftRevision);
            if (Time.unscaledTime < nextSweep) return;
            nextSweep = Time.unscaledTime + 1f;
            if (!Plugin.Expires.Value) return;
            gone.Clear();
            // Expire reports the removed items in gone, and each one is dropped from announced and
            // listed in a single message.
            bag.Expire(RareItems.NeverExpires, gone);
            if (gone.Count == 0) return;
            lines.Clear();
            int total = 0;
            foreach (Gone g in gone)
            {
                lines.Add(new KeyValuePair<string, int>(g.Name, g.Amount));
                total += g.Amount;
                announced.Remove(g.Name);
            }
            Feed.Post("Expired: " + Feed.List(lines, ""));
            Plugin.Diag("expired", ("kinds", gone.Count), ("pieces", total));
        }

        /// <summary>
        /// Returns an empty array when the bag is not ready, so entries of another character are
        /// never exposed.
        /// </summary>
        internal static IReadOnlyList<SealedBag> Seals => Ready ? seals : Array.Empty<SealedBag>();

        private static void LoadCarry(Player player)
        {
            player.m_customData.TryGetValue(CarryKey, out string raw);
            // On failure seals starts empty, and SaveCarry then skips writing so the original text
            // stays under CarryKey.
            carryReadable = SealRules.TryParse(raw, out List<SealedBag> loaded);
            seals = carryReadable ? loaded : new List<SealedBag>();
            if (!carryReadable)
            {
                if (!player.m_customData.ContainsKey(CarryKey + ".unreadable")) player.m_customData[CarryKey + ".unreadable"] = raw ?? "";
                Plugin.Log.LogError("Computer Auto Lootbag: sealed bag data is unreadable; retained unchanged. Carrier transfers are disabled for this character.");
            }
        }
        private static void SaveCarry(Player player)
        {
            if (carryReadable) player.m_customData[CarryKey] = SealRules.Serialize(seals);
        }

        private static void CommitCarry(BagModel active, List<LeftBag> remaining, List<SealedBag> entries)
        {
            Player player = Player.m_localPlayer;
            // Everything is serialized before any key is written, so a serializer exception leaves
            // custom data untouched.
            string activeText = active.Serialize();
            string leftText = LeftBags.Serialize(remaining);
            string carryText = SealRules.Serialize(entries);
            // A copy of custom data taken before writing lets the catch restore each of the three
            // keys, or remove it if it was absent, before rethrowing.
            var snapshot = new Dictionary<string, string>(player.m_customData);
            try
            {
                player.m_customData[SaveKey] = activeText;
                player.m_customData[LeftKey] = leftText;
                player.m_customData[CarryKey] = carryText;
            }
            catch
            {
                foreach (string key in new[] { SaveKey, LeftKey, CarryKey })
                    if (snapshot.TryGetValue(key, out string value)) player.m_customData[key] = value;
                    else player.m_customData.Remove(key);
                throw;
            }
            // Memory is updated only after all three writes succeed, and LeftRevision is bumped so
            // the pins redraw.
            bag = active; left = remaining; seals = entries; LeftRevision++;
        }

        /// <summary>
        /// Sealed mode: a bag left at a corpse is sealed for a carrier, or restored when the owner opens it.
        /// A full bag never consumes the marker; the data stays unchanged for a later retry.
        /// </summary>
        internal static bool SealCorpse(long world, ZDOID tomb, long carrier, string carrierName, out string receipt, out string note)
        {
            // An existing escrow entry for this corpse is returned again to the same carrier and
            // refused for any other. Otherwise the left record is either restored into the owner's
            // own bag or turned into a new escrow entry for the carrier, and the carrier gets a
            // receipt.
            receipt = ""; note = "No Computer Lootbag remains at this corpse.";
            if (!Ready || !carryReadable) { note = "Owner's sealed bag storage is unavailable."; return false; }
            var existing = seals.FirstOrDefault(e => e.Escrow && SealRules.SameCorpse(e.Record, world, tomb.UserID, tomb.ID));
            if (existing != null)
            {
                if (existing.Carrier != carrier) { note = "This loot bag is already carried by " + existing.CarrierName + "."; return false; }
                receipt = Receipt(existing); note = "Sealed bag already assigned to you."; return true;
            }
            int index = left.FindIndex(r => SealRules.SameCorpse(r, world, tomb.UserID, tomb.ID));
            if (index < 0) return false;
            LeftBag source = left[index];
            var bags = new List<LeftBag>(left); bags.RemoveAt(index);
            if (carrier == owner)
            {
                // If the restore does not fit, nothing is committed and the record stays in left
                // for a later try.
                if (!SealRules.TryRestore(bag, source.Bag, Mathf.Clamp(Plugin.MaxPerItem.Value, 1, LootRules.HardCap), out BagModel activeNext))
                {
                    note = "Loot bag full. Make room; all corpse loot stays sealed.";
                    Plugin.Diag("corpse button", ("owner", owner), ("carrier", carrier), ("pieces", source.Bag.Pieces),
                        ("result", "bag full, stays sealed"));
                    return false;
                }
                CommitCarry(activeNext, bags, new List<SealedBag>(seals)); note = "Your Computer Lootbag was recovered.";
            }
            else
            {
                var entry = new SealedBag { Token = Guid.NewGuid().ToString("N"), Owner = owner, OwnerName = Player.m_localPlayer.GetPlayerName(),
                    Carrier = carrier, CarrierName = carrierName, Escrow = true, Record = source };
                // The active bag is committed unchanged; only the record moves from left into a
                // new escrow entry.
                var sealsNext = new List<SealedBag>(seals) { entry }; CommitCarry(bag, bags, sealsNext);
                receipt = Receipt(entry); note = "Carrying " + entry.OwnerName + "'s sealed Computer Lootbag.";
                Feed.Post(carrierName + " is carrying your sealed Computer Lootbag.");
            }
            Plugin.Diag("corpse button", ("owner", owner), ("carrier", carrier), ("pieces", source.Bag.Pieces),
                ("result", carrier == owner ? "restored to own bag" : "sealed, carried by friend"));
            return true;
        }

        /// <summary>
        /// The carrier's copy is a single-entry serialization with the same token and Escrow false.
        /// </summary>
        private static string Receipt(SealedBag source) => SealRules.Serialize(new[]{new SealedBag{
            Token = source.Token, Owner = source.Owner, OwnerName = source.OwnerName, Carrier = source.Carrier,
            CarrierName = source.CarrierName, Record = source.Record, Escrow = false }});

        internal static bool AcceptReceipt(string receipt, long expectedOwner)
        {
            // Carrier side: needs exactly one parsed entry that is not escrow, names the expected
            // owner, and names this character as carrier.
            if (!Ready || !carryReadable || !SealRules.TryParse(receipt, out List<SealedBag> parsed) || parsed.Count != 1) return false;
            SealedBag entry = parsed[0];
            if (entry.Escrow || entry.Owner != expectedOwner || entry.Carrier != owner) return false;
            // A token already present returns true without writing again.
            if (seals.Any(s => s.Token == entry.Token)) return true; // a duplicate receipt is idempotent
            var bagsNext = new List<LeftBag>(left);
            var sealsNext = new List<SealedBag>(seals) { entry };
            CommitCarry(bag, bagsNext, sealsNext); return true;
        }

        /// <summary>
        /// Returns 0 when refused, 1 when the contents were returned to the owner's active bag, and
        /// 2 when no matching escrow entry exists, in which case the default note applies.
        /// </summary>
        internal static int ReturnSeal(string token, long carrier, out string note)
        {
            note = "This sealed bag is no longer assigned to you (already returned or recalled)."; if (!Ready || !carryReadable || Player.m_localPlayer.IsDead()) { note = "Owner must be alive and have readable bag storage."; return 0; }
            SealedBag entry = seals.FirstOrDefault(e => e.Escrow && e.Token == token && e.Owner == owner && e.Carrier == carrier);
            if (entry == null) return 2;
            // A restore that does not fit leaves the entry sealed and nothing is written.
            if (!SealRules.TryRestore(bag, entry.Record.Bag, Mathf.Clamp(Plugin.MaxPerItem.Value, 1, LootRules.HardCap), out BagModel activeNext))
            {
                note = entry.Carrier == owner
                    ? "Your active bag is full. Make room; this recovered bag stays sealed with paused timers."
                    : "Owner's loot bag is full. Sealed contents remain with the carrier.";
                return 0;
            }
            var sealsNext = new List<SealedBag>(seals); sealsNext.Remove(entry);
            CommitCarry(activeNext, new List<LeftBag>(left), sealsNext); note = "Sealed Computer Lootbag returned to " + entry.OwnerName + ".";
            Feed.Post("Your sealed Computer Lootbag was returned.");
            Plugin.Diag("sealed returned", ("token", token), ("carrier", carrier), ("pieces", entry.Record.Bag.Pieces));
            return 1;
        }

        internal static void ForgetReceipt(string token)
        {
            if (!Ready || !carryReadable) return;
            // Removes only non-escrow entries with this token; escrow entries are kept whatever
            // their token.
            var sealsNext = seals.Where(e => e.Escrow || e.Token != token).ToList();
            CommitCarry(bag, new List<LeftBag>(left), sealsNext);
        }

        internal static void RecallSeal(SealedBag entry)
        {
            // Owner side: recalls an escrow entry from its carrier through ReturnSeal, then logs
            // and posts the outcome.
            if (!entry.Escrow || !Ready || entry.Owner != owner) return;
            int result = ReturnSeal(entry.Token, entry.Carrier, out string note);
            Plugin.Diag("recall", ("carrier", entry.Carrier), ("pieces", entry.Record.Bag.Pieces),
                ("result", result == 2 ? "already returned" : result == 1 ? "ok" : "refused: " + note));
            Feed.Post(note);
        }

        /// <summary>
        /// THIS character opens its own native corpse and takes back the bag left there. When that cannot be done
        /// directly, the bag left at this corpse is collected the same way as at its spot.
        /// </summary>
        internal static void RecoverOwnCorpse(Container container)
        {
            Player p = Player.m_localPlayer;
            // Requires the local player to be alive, the container to be a tombstone whose network
            // view this client owns, and corpse access to be allowed by CarryNet.
            if (!Ready || !carryReadable || !p || p.IsDead() || !container || !container.TryGetComponent(out TombStone _)
                || !container.TryGetComponent(out ZNetView view) || !view.IsValid() || !view.IsOwner()
                || !CarryNet.CanAccessCorpse(container, p)) return;
            ZDO zdo = view.GetZDO(); long corpseOwner = zdo.GetLong(ZDOVars.s_owner, 0);
            ZDOID id = zdo.m_uid;
            // When direct recovery fails, a corpse owned by this character falls back to Recover
            // for the left record matching this tombstone, which may seal the overflow.
            if (!SealRules.TryRecoverOwn(bag, left, owner, corpseOwner, ZNet.instance.GetWorldUID(),
                id.UserID, id.ID, Mathf.Clamp(Plugin.MaxPerItem.Value, 1, LootRules.HardCap), out BagModel activeNext, out List<LeftBag> bagsNext))
            {
                if (corpseOwner == owner)
                {
                    int index = left.FindIndex(r => SealRules.SameCorpse(r, ZNet.instance.GetWorldUID(), id.UserID, id.ID));
                    if (index >= 0) Recover(index, "own native corpse (sealed)");
                }
                return;
            }
            // The pieces moved are the growth of the active bag, measured before the commit
            // replaces it.
            int moved = activeNext.Pieces - bag.Pieces;
            CommitCarry(activeNext, bagsNext, new List<SealedBag>(seals));
            Feed.Post("Your Computer Lootbag was recovered.");
            Plugin.Diag("recovered", ("pieces", moved), ("by", "own native corpse"), ("bagsLeft", left.Count));
        }
    }
}
