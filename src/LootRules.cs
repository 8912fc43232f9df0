using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Computer.AutoLootbag;

// The loot bag's pure rules: no game references, the computed answer is the whole behaviour.
internal static class LootRules
{
    internal const float PickReach = 12f;
    internal const int PickLines = 60;

    internal const string SpawnedOff = "breakable loot switched off";
    internal const string SpawnedBuilt = "built by a player";
    internal const string SpawnedNotOwner = "not this game's object";
    internal const int SpawnedLines = 60;
    /// <summary>
    /// Also the seconds per minute: stamps are whole multiples of it, and TimeLeft and WarnNow
    /// convert minutes with it.
    /// </summary>
    internal const long MinRecoveredSeconds = 60;
    internal const int HardCap = 100000;
    internal const int DefaultMaxPerItem = 1000;
    internal const int OldDefaultMaxPerItem = 10000; // the old default, migrated once
    internal const int MaxGrantEntries = 64;
    internal const int Protocol = 3;
    internal const int MaxGrantAmount = 1000000;    // per entry

    internal const string ShareInRange = "inRange";
    internal const string ShareNearest = "nearestPlayer";
    internal const string ShareNobody = "nobody";

    internal const string AllCaptured = "all captured";
    internal const string NobodyCounted = "no player with a bag around (bag off or dead)";
    internal const string NotAnItem = "not an item";
    internal const string NeverBagged = "on the never-bag list";
    internal const string KeyRest = "key item: one each to the players with a bag, the rest for players without";
    internal const string ModOff = "loot bags switched off";
    internal const string SourceOff = "monster loot switched off";
    internal const string NothingListed = "nothing listed";
    internal const int MonsterLines = 60;
    internal const int MonsterLeftLines = 260;
    internal const int CaptureLinesPerSource = 12;

    // a drop earned by one player, not shared and not handed out one per player
    internal static bool PrivateLoot(long earnedBy, bool doNotShare, bool onePerPlayer)
        => earnedBy != 0 && doNotShare && !onePerPlayer;

    // inside the pick reach, squared distance, NaN never in reach
    internal static bool PickerInReach(float dx, float dy, float dz)
        => !float.IsNaN(dx) && !float.IsNaN(dy) && !float.IsNaN(dz) && dx * dx + dy * dy + dz * dz <= PickReach * PickReach;

    // why a spawned drop is left - "" = collect it
    internal static string SpawnedSkip(bool breakablesOn, bool builtByPlayer, bool owner)
    {
        // The first failing check is the reason reported, so this order decides which one shows.
        if (!breakablesOn) return SpawnedOff;
        if (builtByPlayer) return SpawnedBuilt;
        if (!owner) return SpawnedNotOwner;
        return "";
    }

    // Kept: nothing was given. Done: everything was removed. Undo: only part was removed, put it back.
    internal enum AzothResult { Kept, Done, Undo }
    internal static AzothResult AzothOutcome(bool alchemyGave, int removed, int amount)
    {
        // Without a grant nothing was taken. With one, anything short of removing the whole
        // positive amount is undone, such as removing 3 of 5 or an amount of 0.
        if (alchemyGave) return (removed == amount && amount > 0) ? AzothResult.Done : AzothResult.Undo;
        return AzothResult.Kept;
    }

    // the stamp rounded up to whole minutes
    internal static long StampFromRemaining(double clock, long remaining)
        => (long)Math.Ceiling((Math.Max(0, clock) + Math.Max(0, remaining)) / MinRecoveredSeconds) * MinRecoveredSeconds;

    // moves the old 10000 default to the current default, once. No other value is touched.
    internal static int MigratedCap(int value, bool applied) => applied || value != OldDefaultMaxPerItem ? value : DefaultMaxPerItem;

    // not empty, at most 128 chars, no tab, newline or '@'
    internal static bool ValidName(string name) => !string.IsNullOrEmpty(name) && name.Length <= 128 && name.IndexOfAny(Forbidden) < 0;

    // whole-minute stamp, at least one minute ahead
    internal static long ExpiryStamp(double clock, int minutes) => (long)Math.Ceiling((Math.Max(0, clock) + Math.Max(1, minutes) * 60.0) / MinRecoveredSeconds) * MinRecoveredSeconds;

    // equal split, the remainder handed out one each from the rotation on; the rotation advances
    internal static int[] Split(int amount, int players, ref int rotation)
    {
        // With no players the result is an empty array. With an amount of 0 or less every part is
        // 0 and the rotation is unchanged.
        if (players <= 0) return Array.Empty<int>();
        var parts = new int[players];
        if (amount <= 0) return parts;
        var each = amount / players;
        var extra = amount % players;
        for (int n = 0; n < players; n++) parts[n] = each;
        // Brings any rotation, negative included, into 0..players-1, so rotation -1 with 3 players
        // starts at 2.
        var start = ((rotation % players) + players) % players;
        // Example: 7 among 3 from rotation 2 gives each 2 and the extra piece to index 2, so
        // [2,2,3], and the rotation becomes 0.
        for (int n = 0; n < extra; n++) parts[(start + n) % players]++;
        rotation = (start + extra) % players;
        return parts;
    }

    // a trophy, a boss drop, a quest item, a non-stacking item or a listed one
    internal static bool Rare(bool trophy, bool bossDrop, bool questItem, int maxStack, bool listed)
        => trophy || bossDrop || questItem || maxStack <= 1 || listed;

    internal static bool KeyDrop(bool onePerPlayer, bool trophy, bool trophiesPerPlayer)
        => onePerPlayer || (trophy && trophiesPerPlayer);

    // one each to min(players, amount) players from the rotation on; the rotation advances
    internal static int[] OneEach(int amount, int players, ref int rotation)
    {
        if (players <= 0) return Array.Empty<int>();
        var parts = new int[players];
        // Example: 2 among 3 from rotation 2 gives [1,0,1] and rotation 1. With at least as many
        // pieces as players everyone gets 1, the surplus is not in the result, and the rotation
        // ends where it started.
        var given = Math.Min(Math.Max(0, amount), players);
        var start = ((rotation % players) + players) % players;
        for (int n = 0; n < given; n++) parts[(start + n) % players] = 1;
        rotation = (start + given) % players;
        return parts;
    }

    internal static string Why(bool modOn, bool sourceOn, int listed, int captured, string refusal)
    {
        // Nothing listed is reported before the switches. The refusal text is used only when
        // something was not captured, and when it is empty the reason is the nobody-counted text.
        if (listed <= 0) return NothingListed;
        if (!modOn) return ModOff;
        if (!sourceOn) return SourceOff;
        if (captured < listed) return refusal is { Length: > 0 } ? refusal : NobodyCounted;
        return AllCaptured;
    }

    // At most 60 lines always; once there and anything is left on the ground, the bigger list is allowed.
    internal static bool LogMonster(int linesSoFar, int leftOnGround) => linesSoFar < MonsterLines || (leftOnGround > 0 && linesSoFar < MonsterLeftLines);

    internal static int DeleteSteps(bool neverExpires) => neverExpires ? 2 : 1;

    // warn only when the knob is on, time is left and inside the window, and this stamp was not announced yet
    internal static bool WarnNow(long remaining, int warnMinutes, long stamp, long announcedStamp)
    {
        return warnMinutes > 0
               && remaining > 0
               && remaining <= (long)warnMinutes * MinRecoveredSeconds
               && stamp != announcedStamp;
    }

    static readonly char[] ListSeparators = { ',', ';', '\n', '\r' };
    static readonly char[] Forbidden = { '\t', '\n', '\r', '@' };

    internal static HashSet<string> Names(string list)
    {
        // Ordinal, so names are case-sensitive. Entries are trimmed and duplicates collapse.
        var set = new HashSet<string>(StringComparer.Ordinal);
        if (string.IsNullOrWhiteSpace(list)) return set;
        foreach (string part in list.Split(ListSeparators, StringSplitOptions.RemoveEmptyEntries))
        {
            string name = part.Trim();
            if (name.Length > 0) set.Add(name);
        }
        return set;
    }

    internal static string TimeLeft(long seconds)
    {
        if (seconds == long.MaxValue) return "never";
        if (seconds <= 0) return "0 s";
        if (seconds < MinRecoveredSeconds) return seconds.ToString(CultureInfo.InvariantCulture) + " s";
        // Rounds up, so 60 s shows 1 min and 61 s shows 2 min.
        return ((seconds + 59) / MinRecoveredSeconds).ToString(CultureInfo.InvariantCulture) + " min";
    }

    /// <summary>
    /// Invariant grouping, so 1234567 becomes "1,234,567" whatever the player's culture.
    /// </summary>
    internal static string Number(int value) => value.ToString("#,0", CultureInfo.InvariantCulture);
    internal static string List(IReadOnlyList<KeyValuePair<string, int>> items, int parts, string sign = "")
    {
        var sb = new StringBuilder();
        int shown = Math.Min(parts, items.Count);
        for (int n = 0; n < shown; n++)
        {
            if (n > 0) sb.Append(", ");
            sb.Append(sign).Append(Number(items[n].Value)).Append(' ').Append(items[n].Key);
        }
        // Example: five items with parts 3 gives "2 a, 1 b, 4 c + 2 more".
        if (items.Count > shown) sb.Append(" + ").Append((items.Count - shown).ToString(CultureInfo.InvariantCulture)).Append(" more");
        return sb.ToString();
    }

    /// <summary>
    /// A loot grant is accepted only with the current protocol and between 1 and the maximum entries.
    /// </summary>
    internal static bool SaneGrant(int protocol, int entries) => protocol == Protocol && entries > 0 && entries <= MaxGrantEntries;
    internal static bool SaneAmount(int amount) => amount > 0 && amount <= MaxGrantAmount;

    /// <summary>
    /// How much of an item actually fits: the minimum of <paramref name="want"/>, <paramref name="have"/>
    /// and <paramref name="room"/>, never below zero.
    /// </summary>
    internal static int Fit(int want, int have, long room) => (int)Math.Max(0L, Math.Min(Math.Min((long)want, have), room));

    /// <summary>
    /// Which players share a drop: everyone within the range (inclusive); when nobody is, the nearest player.
    /// </summary>
    internal static List<int> Sharers(IReadOnlyList<float> distanceSquared, float range, out bool nearestOnly)
    {
        var inRange = new List<int>();
        nearestOnly = false;
        float limitSquared = range * range;
        int nearest = -1;
        for (int n = 0; n < distanceSquared.Count; n++)
        {
            if (distanceSquared[n] <= limitSquared) inRange.Add(n);
            // A player can be both in range and nearest. On equal distances the first index stays
            // the nearest.
            if (nearest < 0 || distanceSquared[n] < distanceSquared[nearest]) nearest = n;
        }
        // The nearest player shares alone only when nobody is in range. With no players the list
        // is empty and nearestOnly stays false.
        if (inRange.Count == 0 && nearest >= 0)
        {
            inRange.Add(nearest);
            nearestOnly = true;
        }
        return inRange;
    }
}
