/*
 * Splits one drop's items among the players who count and delivers each player's share in one
 * pass. Hand picks the players through a share range or, for key items, a key range, splits each
 * item through LootRules and adds named amounts to each Receiver. Commit then sends every
 * non-empty share, to BagStore for the local player or through LootNet for others, and writes a
 * capped diagnostic line for non-monster sources. Commit must follow the takes, since it only
 * delivers what they accumulated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Computer.AutoLootbag;

/// <summary>
/// Items keeps one entry per item name in first-given order; giving Coins 3 then Coins 2 leaves a
/// single Coins entry of 5.
/// </summary>
internal sealed class Receiver
{
    internal long Id;
    internal long Peer;
    internal bool Local;
    internal readonly List<KeyValuePair<string, int>> Items = new List<KeyValuePair<string, int>>();

    internal void Give(string name, int amount)
    {
        for (int i = 0; i < Items.Count; i++)
        {
            if (Items[i].Key == name)
            {
                Items[i] = new KeyValuePair<string, int>(name, Items[i].Value + amount);
                return;
            }
        }
        Items.Add(new KeyValuePair<string, int>(name, amount));
    }
}

/// <summary>
/// One drop of loot at one place, split among the players with a bag around it and delivered on Commit.
/// </summary>
internal sealed class LootEvent
{
    /// <summary>
    /// rotation carries split state that all events pass by reference to LootRules; logged counts
    /// capture lines per source index across all events.
    /// </summary>
    static int rotation;
    static readonly int[] logged = new int[8];

    readonly Vector3 at;
    readonly LootSource source;
    readonly long earnedBy;
    /// <summary>
    /// near and key are filled on first use and reused, so every item of one event goes to the same
    /// set of players.
    /// </summary>
    List<Receiver> near;
    List<Receiver> key;
    int taken;
    readonly Dictionary<long, Receiver> receivers = new Dictionary<long, Receiver>();
    readonly Dictionary<string, HashSet<long>> keyGiven = new Dictionary<string, HashSet<long>>(StringComparer.Ordinal);

    internal int Players => receivers.Count;
    internal long EarnedBy => earnedBy;
    internal string Refusal { get; private set; } = "";
    internal string Share { get; private set; } = LootRules.ShareNobody;

    internal LootEvent(Vector3 at, LootSource source, long earnedBy = 0L)
    {
        this.at = at;
        this.source = source;
        this.earnedBy = earnedBy;
    }

    internal string ReceiverNames()
    {
        List<string> names = new List<string>();
        foreach (Receiver receiver in receivers.Values)
        {
            if (receiver.Items.Count > 0)
            {
                Player player = Player.GetPlayer(receiver.Id);
                names.Add(player ? player.GetPlayerName() : receiver.Id.ToString());
            }
        }
        return names.Count != 0 ? string.Join(";", names) : "none";
    }

    /// <summary>
    /// Take succeeds only if every piece was accepted; TakeSome reports how many were, which for
    /// key items can be fewer than asked.
    /// </summary>
    internal bool Take(GameObject prefab, int amount) => amount > 0 && Hand(prefab, amount, false) == amount;

    internal int TakeSome(GameObject prefab, int amount) => Hand(prefab, amount, true);

    int Hand(GameObject prefab, int amount, bool oneEach)
    {
        // Refusal starts as not-an-item and is overwritten at each step, so after a call it names
        // why nothing or only part was taken, or is empty.
        Refusal = LootRules.NotAnItem;
        if (!prefab || amount <= 0 || !prefab.TryGetComponent(out ItemDrop _)) return 0;
        string name = prefab.name;
        if (!LootRules.ValidName(name)) return 0;
        if (RareItems.NeverBagged(name))
        {
            Refusal = LootRules.NeverBagged;
            return 0;
        }

        // Items count as key items only from monsters; they use the key range and ignore private
        // ownership, while other items use ShareRange and respect it.
        bool keyItem = source == LootSource.Monster && RareItems.IsKeyItem(name);
        List<Receiver> players = !keyItem
            ? near ?? (near = PlayersIn(Plugin.ShareRange.Value, true))
            : key ?? (key = PlayersIn(LootSplit.KeyRange(), false));
        if (players.Count == 0)
        {
            Refusal = LootRules.NobodyCounted;
            return 0;
        }

        Refusal = "";
        if (keyItem && oneEach)
        {
            // A key item goes once to each player; what is left stays for players without a bag.
            if (!keyGiven.TryGetValue(name, out HashSet<long> given)) keyGiven[name] = given = new HashSet<long>();
            // Players who already received this key item in this event are skipped.
            List<Receiver> waiting = new List<Receiver>();
            foreach (Receiver receiver in players)
            {
                if (!given.Contains(receiver.Id)) waiting.Add(receiver);
            }

            // Each waiting player with a positive share gets exactly one piece; for example, if
            // OneEach gives two players a share each for 3 pieces, handed is 2 and Refusal becomes
            // KeyRest.
            int[] shares = LootRules.OneEach(amount, waiting.Count, ref rotation);
            int handed = 0;
            for (int i = 0; i < waiting.Count; i++)
            {
                if (shares[i] > 0)
                {
                    waiting[i].Give(name, 1);
                    given.Add(waiting[i].Id);
                    handed++;
                }
            }
            if (handed < amount) Refusal = LootRules.KeyRest;
            taken += handed;
            return handed;
        }

        // The split covers at most MaxGrantAmount pieces, and players whose share is zero get
        // nothing.
        int[] split = LootRules.Split(Math.Min(amount, LootRules.MaxGrantAmount), players.Count, ref rotation);
        for (int i = 0; i < players.Count; i++)
        {
            if (split[i] > 0) players[i].Give(name, split[i]);
        }
        taken += amount;
        return amount;
    }

    List<Receiver> PlayersIn(float range, bool respectOutgoing)
    {
        List<Receiver> result = new List<Receiver>();
        // nearest tells which share mode is reported for players found by range.
        List<Receiver> found = LootSplit.Near(at, range, out bool nearest);
        // When the earner's loot is private only the owner counts; with no owner receiver nobody
        // does, and Share stays ownerOnly.
        if (respectOutgoing && LootSplit.PrivateOwner(earnedBy, out Receiver owner))
        {
            found.Clear();
            if (owner != null) found.Add(owner);
            Share = "ownerOnly";
        }
        if (found.Count > 0 && Share != "ownerOnly") Share = nearest ? LootRules.ShareNearest : LootRules.ShareInRange;

        foreach (Receiver receiver in found)
        {
            // Receivers are unified by id across both lists, so a player found in both ranges
            // collects into one share.
            if (!receivers.TryGetValue(receiver.Id, out Receiver known)) receivers[receiver.Id] = known = receiver;
            result.Add(known);
        }
        return result;
    }

    internal void Commit()
    {
        // With nothing taken there is nothing to deliver or log.
        if (taken <= 0) return;
        foreach (Receiver receiver in receivers.Values)
        {
            if (receiver.Items.Count == 0) continue;
            // Each delivery is caught on its own, so one failure does not stop the remaining
            // receivers.
            try
            {
                if (receiver.Local) BagStore.Receive(receiver.Items, at, source);
                else LootNet.Send(receiver, at, source);
            }
            catch (Exception error)
            {
                Faults.Report("LootEvent.Deliver", error);
            }
        }

        int index = (int)source;
        // Monster drops are not logged here; other sources below index 8 log only their first
        // CaptureLinesPerSource events.
        if (source != LootSource.Monster && index < logged.Length && logged[index]++ < LootRules.CaptureLinesPerSource)
        {
            Plugin.Diag("capture",
                ("source", source),
                ("pieces", taken),
                ("players", receivers.Count),
                ("share", Share),
                ("earner", LootSplit.Earner(earnedBy)),
                ("at", at.ToString("F0")));
        }
    }
}
