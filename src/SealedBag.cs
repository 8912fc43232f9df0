/*
 * Keeps loot bags that were sealed away from their owner's active bag and saves them as text.
 * SealedBag pairs one left-bag record with owner and carrier player ids, their names, a token and
 * an escrow flag. SealRules decides whether a player may use someone else's corpse and matches a
 * record to a given tombstone. It merges a frozen bag back into the active one only when every
 * item fits. It also writes and reads the list as one header line plus one tab-separated line per
 * bag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Computer.AutoLootbag
{
    internal sealed class SealedBag
    {
        /// <summary>
        /// Player ids; TryParse rejects zero for either, so a parsed entry always names both.
        /// </summary>
        internal long Owner, Carrier;
        internal string Token = "", OwnerName = "", CarrierName = "";
        /// <summary>
        /// Written as "E" when set, "C" otherwise.
        /// </summary>
        internal bool Escrow;
        internal LeftBag Record = new LeftBag();
    }

    internal static class SealRules
    {
        internal const string Header = "CACS1";

        /// <summary>
        /// A player id of zero is never blocked, and the owner is never blocked from their own
        /// corpse.
        /// </summary>
        internal static bool ForeignUseBlocked(long player, long corpseOwner, bool modified) =>
            player != 0 && player != corpseOwner && !modified;

        internal static bool SameCorpse(LeftBag record, long world, long user, uint id) =>
            record.World == world && record.HasTomb && record.TombUser == user && record.TombId == id;

        /// <summary>
        /// Merges into a copy made by a serialize-and-parse round trip, so active is never changed.
        /// If Merge reports anything as gone (for example, over the cap), the restore is refused
        /// and restored stays active. On success the revision goes up by one.
        /// </summary>
        internal static bool TryRestore(BagModel active, BagModel frozen, int cap, out BagModel restored)
        {
            restored = active;
            if (!BagModel.TryParse(active.Serialize(), out var copy)) return false;
            var gone = new List<Gone>();
            copy.Merge(frozen, cap, gone);
            if (gone.Count != 0) return false;
            copy.Revision = active.Revision + 1;
            restored = copy;
            return true;
        }

        internal static void CollectDeath(BagModel active, LeftBag record, int cap, out BagModel restored, out LeftBag sealedBag)
        {
            // sealedBag is null after a successful restore; otherwise the record itself stays
            // sealed.
            sealedBag = TryRestore(active, record.Bag, cap, out restored) ? null : record;
        }

        internal static bool TryRecoverOwn(BagModel active, IReadOnlyList<LeftBag> sources, long player, long corpseOwner, long world, long user, uint id, int cap, out BagModel restored, out List<LeftBag> remaining)
        {
            restored = active;
            // remaining is always a new list, so sources is never changed; on success only the
            // first matching record is removed.
            remaining = new List<LeftBag>(sources);
            if (player == 0 || corpseOwner != player) return false;
            int index = remaining.FindIndex(r => SameCorpse(r, world, user, id));
            if (index < 0 || !TryRestore(active, remaining[index].Bag, cap, out restored)) return false;
            remaining.RemoveAt(index);
            return true;
        }

        internal static string Serialize(IReadOnlyList<SealedBag> entries)
        {
            // Names and the record are Base64 of their UTF-8 bytes, so tabs or newlines inside
            // them cannot break the seven fields.
            var sb = new StringBuilder(Header + "\n");
            foreach (var e in entries)
                sb.Append(e.Escrow ? "E" : "C").Append('\t').Append(e.Token).Append('\t')
                    .Append(e.Owner.ToString(CultureInfo.InvariantCulture)).Append('\t')
                    .Append(e.Carrier.ToString(CultureInfo.InvariantCulture)).Append('\t')
                    .Append(Encode(e.OwnerName)).Append('\t').Append(Encode(e.CarrierName)).Append('\t')
                    .Append(Encode(LeftBags.Serialize(new[] { e.Record }))).Append('\n');
            return sb.ToString();
        }

        internal static bool TryParse(string text, out List<SealedBag> entries)
        {
            entries = new List<SealedBag>();
            // Null or empty text counts as a valid empty list.
            if (string.IsNullOrEmpty(text)) return true;
            var lines = text.Split('\n');
            if (lines[0].TrimEnd('\r') != Header) return false;
            // Invalid Base64 in Decode throws FormatException, which is caught here. On failure,
            // entries may already hold the lines parsed before the bad one.
            try
            {
                var tokens = new HashSet<string>(StringComparer.Ordinal);
                for (int i = 1; i < lines.Length; i++)
                {
                    if (string.IsNullOrWhiteSpace(lines[i])) continue;
                    var f = lines[i].TrimEnd('\r').Split('\t');
                    // One bad line rejects the whole text: each token must be a 32-digit "N" GUID
                    // that is unique in the file, and each record must decode to exactly one row.
                    if (f.Length != 7 || (f[0] != "E" && f[0] != "C") || !Guid.TryParseExact(f[1], "N", out _) || !tokens.Add(f[1]) ||
                        !long.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var owner) || owner == 0 ||
                        !long.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var carrier) || carrier == 0 ||
                        !LeftBags.TryParse(Decode(f[6]), out var rows) || rows.Count != 1) return false;
                    entries.Add(new SealedBag { Escrow = f[0] == "E", Token = f[1], Owner = owner, Carrier = carrier, OwnerName = Decode(f[4]), CarrierName = Decode(f[5]), Record = rows[0] });
                }
                return true;
            }
            catch (FormatException) { return false; }
        }

        private static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        private static string Decode(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));
    }
}
