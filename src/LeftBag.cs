using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Computer.AutoLootbag;

/// <summary>
/// One player's entry of the loot bag left at their body.
/// </summary>
internal sealed class LeftBag
{
    internal long World;          // the world's id
    internal float X, Y, Z;       // where the player logged out
    internal long TombUser;       // the body's tomb user, 0 when there is no tomb
    internal uint TombId;         // the tomb's id, 0 with it
    internal bool HasTomb => TombUser != 0 || TombId != 0;
    internal string WorldName = "";
    internal BagModel Bag = new();
}

internal static class LeftBags
{
    /// <summary>
    /// TryParse returns false when the first line differs from this, so changing it makes earlier
    /// saved text unreadable.
    /// </summary>
    internal const string Header = "CALL1";

    // where the spot bag lands under the body: flat and vertical distance
    internal const float SpotRadius = 2f;
    internal const float SpotHeight = 6f;
    // only bags within this many meters on the flat of the given spot are matched without a tomb
    internal const float MatchRadius = 12f;
    internal const float OwnTombstoneNear = 8f;

    internal const string BadgeAtBody = "at body";

    /// <summary>
    /// Fields are tab-separated and records newline-separated, so these characters in a world name
    /// would shift fields on reading. Null becomes empty.
    /// </summary>
    static string Clean(string name) => (name ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');

    internal static string Serialize(IReadOnlyList<LeftBag> bags)
    {
        var sb = new StringBuilder(256);
        sb.Append(Header).Append('\n');
        foreach (var bag in bags)
        {
            // An empty bag is not written, and TryParse drops empty bags too, so none survive a
            // round trip.
            if (bag.Bag.Items.Count == 0) continue;
            // Invariant culture keeps the text the same on every machine, and "R" lets the floats
            // and the clock read back to the same value.
            sb.Append("B\t").Append(bag.World.ToString(CultureInfo.InvariantCulture)).Append('\t')
              .Append(Clean(bag.WorldName)).Append('\t')
              .Append(bag.X.ToString("R", CultureInfo.InvariantCulture)).Append('\t')
              .Append(bag.Y.ToString("R", CultureInfo.InvariantCulture)).Append('\t')
              .Append(bag.Z.ToString("R", CultureInfo.InvariantCulture)).Append('\t')
              .Append(bag.TombUser.ToString(CultureInfo.InvariantCulture)).Append('\t')
              .Append(bag.TombId.ToString(CultureInfo.InvariantCulture)).Append('\t')
              .Append(bag.Bag.Clock.ToString("R", CultureInfo.InvariantCulture)).Append('\n');
            bag.Bag.AppendItems(sb);
        }
        return sb.ToString();
    }

    // false: the text does not start with the header. A line that does not parse is skipped,
    // an item line before any bag is skipped.
    internal static bool TryParse(string text, out List<LeftBag> bags)
    {
        bags = new List<LeftBag>();
        if (string.IsNullOrEmpty(text)) return true;
        string[] lines = text.Split('\n');
        if (lines.Length == 0 || lines[0].TrimEnd('\r') != Header) return false;
        LeftBag current = null;
        for (int n = 1; n < lines.Length; n++)
        {
            string[] f = lines[n].TrimEnd('\r').Split('\t');
            if (f.Length < 2) continue;
            if (f[0] == "B")
            {
                // Cleared first so the item lines of a bag line that fails to parse are dropped
                // instead of joining the previous bag.
                current = null;
                if (f.Length < 9) continue;
                var ns = NumberStyles.Float;
                var inv = CultureInfo.InvariantCulture;
                if (!long.TryParse(f[1], NumberStyles.AllowLeadingSign, inv, out long world)
                    || !float.TryParse(f[3], ns, inv, out float x)
                    || !float.TryParse(f[4], ns, inv, out float y)
                    || !float.TryParse(f[5], ns, inv, out float z)
                    || !long.TryParse(f[6], NumberStyles.AllowLeadingSign, inv, out long user)
                    || !uint.TryParse(f[7], NumberStyles.None, inv, out uint id)
                    || !double.TryParse(f[8], ns, inv, out double clock))
                    continue;
                // A negative or non-finite clock, or a NaN coordinate, skips the bag together with
                // its item lines.
                if (double.IsNaN(clock) || double.IsInfinity(clock) || clock < 0) continue;
                if (float.IsNaN(x) || float.IsNaN(y) || float.IsNaN(z)) continue;
                current = new LeftBag
                {
                    World = world, WorldName = f[2], X = x, Y = y, Z = z, TombUser = user, TombId = id
                };
                current.Bag.Clock = clock;
                bags.Add(current);
            }
            else if (f[0] == "I" && current != null)
                current.Bag.AddItemLine(f);
        }
        // a bag without item lines is nothing left
        bags.RemoveAll(left => left.Bag.Items.Count == 0);
        return true;
    }

    static float FlatSquared(LeftBag left, float x, float z)
    {
        float dx = left.X - x, dz = left.Z - z;
        return dx * dx + dz * dz;
    }

    // the bag of the given world whose tomb is the given one, else the nearest within the match radius;
    // -1 when there is none
    internal static int Match(IReadOnlyList<LeftBag> bags, long world, long tombUser, uint tombId, float x, float z)
    {
        int best = -1;
        // Starting at the squared radius admits only bags within 12 m. A bag at exactly 12 m (144)
        // still matches, and on equal distance the later bag wins.
        float bestD = MatchRadius * MatchRadius;
        for (int n = 0; n < bags.Count; n++)
        {
            if (bags[n].World != world) continue;
            // A tomb match returns at once however far away it is. A bag without a tomb never
            // matches this way, even when both ids passed are 0.
            if (bags[n].HasTomb && bags[n].TombUser == tombUser && bags[n].TombId == tombId) return n;
            float d = FlatSquared(bags[n], x, z);
            if (d > bestD) continue;
            bestD = d;
            best = n;
        }
        return best;
    }

    internal static bool AtSpot(LeftBag left, long world, float x, float y, float z)
    {
        // Example: a bag 1.5 m away on the flat and 5 m lower is at the spot, while one 2.5 m away
        // on the flat is not.
        return left.World == world
               && FlatSquared(left, x, z) <= SpotRadius * SpotRadius
               && Mathf.Abs(left.Y - y) <= SpotHeight;
    }

    internal static float Meters(LeftBag left, float x, float z) => Mathf.Sqrt(FlatSquared(left, x, z));

    internal static string Strip(int pieces, bool thisWorld, float meters, string worldName)
    {
        // Example: 1234 pieces at 12.6 m gives "Left at your body: 1,234 pieces, 13 m away".
        string where = thisWorld
            ? LootRules.Number((int)Mathf.Round(meters)) + " m away"
            : "in another world" + (string.IsNullOrWhiteSpace(worldName) ? "" : " (" + worldName.Trim() + ")");
        return "Left at your body: " + LootRules.Number(pieces) + (pieces == 1 ? " piece, " : " pieces, ") + where;
    }
}
