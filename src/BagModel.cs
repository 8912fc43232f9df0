/*
 * Keeps one character's bag of item counts, each kind split into batches that expire at
 * whole-number stamps measured against a fractional Clock. Add and Merge go through Insert under a
 * per-kind cap, and Take uses up the batches that expire soonest first. Expire drops every batch
 * whose stamp Clock has reached, unless a test from the caller exempts the kind. Add, Take and
 * Merge increment Revision when they move pieces, and so does Expire when its gone list ends up
 * non-empty. Serialize writes a header line, a clock line and one line per kind; TryParse rebuilds
 * a model from that text, with AddItemLine applying MaxPerItem to each kind again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Computer.AutoLootbag;

// An amount of one item that expires at one stamp.
internal struct Batch
{
    internal int Amount;
    /// <summary>
    /// Compared against Clock: a batch counts as expired once Expires is at or below Clock.
    /// </summary>
    internal long Expires;

    internal Batch(int amount, long expires)
    {
        Amount = amount;
        Expires = expires;
    }
}

// One kind in the bag; its batches are kept sorted by expiry, the soonest first.
internal sealed class BagItem
{
    internal readonly string Name;
    internal int Total;
    /// <summary>
    /// Insert keeps these in ascending Expires with at most one batch per stamp, and Take, Expire
    /// and Insert keep Total equal to the sum of the amounts.
    /// </summary>
    internal readonly List<Batch> Batches = new();

    internal BagItem(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Gives long.MaxValue for an item with no batches, so such an item orders after any real
    /// stamp.
    /// </summary>
    internal long Soonest => Batches.Count > 0 ? Batches[0].Expires : long.MaxValue;
}

// An amount that left the bag, by expiry or because there was no room for it.
internal readonly struct Gone
{
    internal readonly string Name;
    internal readonly int Amount;

    internal Gone(string name, int amount)
    {
        Name = name;
        Amount = amount;
    }
}

internal sealed class BagModel
{
    /// <summary>
    /// First line of serialized text; TryParse rejects any text whose first line differs from this,
    /// after a trailing carriage return is trimmed.
    /// </summary>
    internal const string Header = "CAL1";
    /// <summary>
    /// Applied only when item lines are loaded; Add and Merge use the cap their caller passes.
    /// </summary>
    private const int MaxPerItem = 100000;

    internal readonly Dictionary<string, BagItem> Items = new(StringComparer.Ordinal);
    /// <summary>
    /// Fractional time compared against whole-number stamps; Remaining and Merge floor it first.
    /// </summary>
    internal double Clock;
    /// <summary>
    /// Incremented on changes, so a watcher can tell that the contents moved without comparing
    /// them.
    /// </summary>
    internal int Revision;

    internal int Count(string name) => Items.TryGetValue(name, out BagItem? item) ? item.Total : 0;

    /// <summary>
    /// Sum of every kind's Total, recomputed on each read.
    /// </summary>
    internal int Pieces
    {
        get
        {
            int pieces = 0;
            foreach (BagItem item in Items.Values) pieces += item.Total;
            return pieces;
        }
    }

    // Adds what fits under the cap and returns how much that was.
    internal int Add(string name, int amount, int cap, int minutes)
    {
        if (!LootRules.ValidName(name) || amount <= 0) return 0;
        Items.TryGetValue(name, out BagItem? item);
        // Room is what the cap leaves beside the current total: cap 50 with 45 held and amount 10
        // gives room 5, so 5 are taken. A total already over the cap gives 0 rather than a
        // negative room.
        int room = Math.Max(0, cap - (item != null ? item.Total : 0));
        int taken = Math.Min(amount, room);
        if (taken <= 0) return 0;
        // The kind is created only once something is taken, so a refused add leaves no empty
        // entry.
        if (item == null) Items[name] = item = new BagItem(name);
        Insert(item, taken, LootRules.ExpiryStamp(Clock, minutes));
        Revision++;
        return taken;
    }

    /// <summary>
    /// Scans back from the end to the first batch whose stamp is not later. With stamps 10, 20, 30
    /// and expires 20, at stops at 2; batch 1 has the same stamp, so its amount grows instead of a
    /// new batch being inserted.
    /// </summary>
    private static void Insert(BagItem item, int amount, long expires)
    {
        List<Batch> batches = item.Batches;
        int at = batches.Count;
        while (at > 0 && batches[at - 1].Expires > expires) at--;
        if (at > 0 && batches[at - 1].Expires == expires)
            batches[at - 1] = new Batch(batches[at - 1].Amount + amount, expires);
        else
            batches.Insert(at, new Batch(amount, expires));
        item.Total += amount;
    }

    // Takes from the batches that expire soonest and returns how much was taken.
    internal int Take(string name, int amount)
    {
        if (amount <= 0 || !Items.TryGetValue(name, out BagItem? item)) return 0;
        int taken = 0;
        // Batches 3@10 and 5@20 with amount 4: the first batch goes whole (taken 3), then the
        // second becomes 4@20 (taken 4).
        while (taken < amount && item.Batches.Count > 0)
        {
            Batch batch = item.Batches[0];
            int part = Math.Min(batch.Amount, amount - taken);
            taken += part;
            if (part == batch.Amount) item.Batches.RemoveAt(0);
            else item.Batches[0] = new Batch(batch.Amount - part, batch.Expires);
        }
        item.Total -= taken;
        // A kind with nothing left is removed, so Items holds no empty kind after a take.
        if (item.Total <= 0 || item.Batches.Count == 0) Items.Remove(name);
        if (taken > 0) Revision++;
        return taken;
    }

    /// <summary>
    /// The caller advances Clock first. Each kind with overdue batches adds one Gone entry holding
    /// their summed amount. Emptied names are removed only after the loop, because the dictionary
    /// cannot change while it is being enumerated.
    /// </summary>
    internal void Expire(Func<string, bool> neverExpires, List<Gone> gone)
    {
        List<string>? emptied = null;
        foreach (KeyValuePair<string, BagItem> entry in Items)
        {
            BagItem item = entry.Value;
            // Looking only at the first batch is enough because the batches are sorted; an exempt
            // kind keeps even its overdue batches.
            if (item.Batches.Count == 0 || item.Batches[0].Expires > Clock || neverExpires(item.Name)) continue;
            int lost = 0;
            while (item.Batches.Count > 0 && item.Batches[0].Expires <= Clock)
            {
                lost += item.Batches[0].Amount;
                item.Batches.RemoveAt(0);
            }
            item.Total -= lost;
            gone.Add(new Gone(item.Name, lost));
            if (item.Batches.Count == 0) (emptied ??= new List<string>()).Add(item.Name);
        }
        if (emptied != null)
            foreach (string name in emptied) Items.Remove(name);
        if (gone.Count > 0) Revision++;
    }

    // Time left until the soonest batch of the item expires, or long.MaxValue when there is none.
    internal long Remaining(string name)
    {
        if (!Items.TryGetValue(name, out BagItem? item) || item.Batches.Count <= 0) return long.MaxValue;
        // Clock is floored, so 99.7 against a stamp of 105 gives 6, and an overdue batch gives 0
        // rather than a negative.
        return Math.Max(0L, item.Batches[0].Expires - (long)Math.Floor(Clock));
    }

    /// <summary>
    /// Amount in the same batch that Remaining reports on, or 0 when the kind is absent.
    /// </summary>
    internal int SoonestAmount(string name)
    {
        if (!Items.TryGetValue(name, out BagItem? item) || item.Batches.Count <= 0) return 0;
        return item.Batches[0].Amount;
    }

    internal string Serialize()
    {
        var text = new StringBuilder(256);
        text.Append(Header).Append('\n');
        // The round-trip format lets a reload restore Clock exactly.
        text.Append("C\t").Append(Clock.ToString("R", CultureInfo.InvariantCulture)).Append('\n');
        AppendItems(text);
        return text.ToString();
    }

    // One line per item: I, the name, then amount@expiry for each batch.
    internal void AppendItems(StringBuilder text)
    {
        foreach (KeyValuePair<string, BagItem> entry in Items)
        {
            BagItem item = entry.Value;
            if (item.Batches.Count == 0) continue;
            text.Append("I\t").Append(item.Name);
            foreach (Batch batch in item.Batches)
                text.Append('\t').Append(batch.Amount.ToString(CultureInfo.InvariantCulture))
                    .Append('@').Append(batch.Expires.ToString(CultureInfo.InvariantCulture));
            text.Append('\n');
        }
    }

    /// <summary>
    /// parts[1] is the name and each later part is amount@expiry. A malformed part is skipped on
    /// its own instead of failing the line. The amount must be plain positive digits, while the
    /// expiry may carry a sign. A second line for the same name adds to the same item.
    /// </summary>
    internal void AddItemLine(string[] parts)
    {
        if (parts.Length < 3 || !LootRules.ValidName(parts[1])) return;
        string name = parts[1];
        if (!Items.TryGetValue(name, out BagItem? item)) item = new BagItem(name);
        for (int i = 2; i < parts.Length; i++)
        {
            int at = parts[i].IndexOf('@');
            if (at <= 0 ||
                !int.TryParse(parts[i].Substring(0, at), NumberStyles.None, CultureInfo.InvariantCulture, out int amount) ||
                amount <= 0 ||
                !long.TryParse(parts[i].Substring(at + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long expires))
                continue;
            // Clamped so the kind stays within MaxPerItem: with 99990 held and 25 read, only 10
            // are inserted. The long cast keeps the sum from overflowing an int.
            if ((long)item.Total + amount > MaxPerItem) amount = MaxPerItem - item.Total;
            if (amount > 0) Insert(item, amount, expires);
        }
        // Only a kind that gained pieces is stored, so a line with no valid part adds nothing.
        if (item.Total > 0) Items[name] = item;
    }

    // Moves another bag's contents in under the cap, keeping each batch's remaining time (at least
    // a minute). What does not fit is listed in overflow.
    internal int Merge(BagModel from, int cap, List<Gone> overflow)
    {
        int added = 0;
        // The other bag's clock, floored, turns its stamps into time left, and that time is then
        // based again on this bag's Clock.
        long fromNow = (long)Math.Floor(from.Clock);
        foreach (KeyValuePair<string, BagItem> entry in from.Items)
        {
            Items.TryGetValue(entry.Key, out BagItem? item);
            int left = 0;
            foreach (Batch batch in entry.Value.Batches)
            {
                // Recomputed for each batch, because earlier batches of the same kind have already
                // used room.
                int room = Math.Max(0, cap - (item != null ? item.Total : 0));
                int taken = Math.Min(batch.Amount, room);
                left += batch.Amount - taken;
                if (taken <= 0) continue;
                if (item == null) Items[entry.Key] = item = new BagItem(entry.Key);
                // A batch 30 ahead of fromNow keeps 30; one already due gets MinRecoveredSeconds
                // instead of arriving expired.
                long remaining = Math.Max(LootRules.MinRecoveredSeconds, batch.Expires - fromNow);
                Insert(item, taken, LootRules.StampFromRemaining(Clock, remaining));
                added += taken;
            }
            // One overflow entry per kind, holding the sum of every batch part that did not fit.
            if (left > 0) overflow.Add(new Gone(entry.Key, left));
        }
        if (added > 0) Revision++;
        return added;
    }

    /// <summary>
    /// Null or empty text gives an empty model and counts as success. A wrong header, or a clock
    /// that is unreadable, NaN, infinite or negative, fails. Lines with unknown tags or fewer than
    /// two fields are skipped, and model is a new instance even when the parse fails.
    /// </summary>
    internal static bool TryParse(string? text, out BagModel model)
    {
        model = new BagModel();
        if (string.IsNullOrEmpty(text)) return true;
        string[] lines = text!.Split('\n');
        if (lines.Length == 0 || lines[0].TrimEnd('\r') != Header) return false;
        for (int i = 1; i < lines.Length; i++)
        {
            string[] parts = lines[i].TrimEnd('\r').Split('\t');
            if (parts.Length < 2) continue;
            if (parts[0] == "C")
            {
                if (!double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double clock) ||
                    double.IsNaN(clock) || double.IsInfinity(clock) || clock < 0d)
                    return false;
                model.Clock = clock;
            }
            else if (parts[0] == "I")
            {
                model.AddItemLine(parts);
            }
        }
        return true;
    }
}
