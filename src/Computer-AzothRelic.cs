/*
 * Converts the items in the active lootbag into Azoth, one batch per call of AzothBatch.Step,
 * through an injected pay delegate. AzothAction.Refusal turns UI state into a message, where an
 * empty string means the conversion may start. The AzothBatch constructor snapshots the bag and
 * queues its rows. Each Step re-checks that the bag is the same object at the same revision,
 * quotes the current row, and builds a staged copy with the quoted amount removed. It then lets
 * pay swap that copy in through a consume callback that refuses if anything changed. Summary
 * reports the running totals once Done is set.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Computer.AutoLootbag
{
    internal static class AzothAction
    {
        /// <summary>
        /// Checks run in a fixed priority and the first match wins, so with busy and deleting both
        /// true only the busy message is returned.
        /// </summary>
        internal static string Refusal(bool available, bool selected, bool known, bool busy, bool deleting,
            int held, int shownAmount, int shownAzoth, int freshAmount, int freshAzoth, string providerReason)
        {
            if (busy) return "An Azoth conversion is already running.";
            if (deleting) return "Finish or cancel the delete question first.";
            if (!available) return !string.IsNullOrEmpty(providerReason) ? providerReason : "Azoth conversion is unavailable on this server.";
            if (!selected) return "Select an item's name in the bag first. Only that row is converted.";
            if (!known) return "This item's mod is not loaded. Its loot stays in the bag.";
            // A shown amount of 50 against 40 held means the row shrank since it was displayed.
            if (held <= 0 || shownAmount > held) return "The selected loot changed. Select it again; nothing was used.";
            if (freshAmount <= 0 || freshAzoth <= 0)
                return !string.IsNullOrEmpty(providerReason) ? providerReason :
                    "Alchemy won't accept this item or quantity under the current rates and batch limits.";
            // The fresh quote must equal the displayed one exactly, so a quote that drops from 100
            // to 99 Azoth is refused even though it fits in the held amount.
            if (freshAmount > held || freshAmount != shownAmount || freshAzoth != shownAzoth)
                return "The Alchemy quote changed. Check the new amount and click again; nothing was used.";
            return "";
        }
    }

    /// <summary>
    /// An Amount or Azoth of zero or less means Alchemy declined, and Reason may then say why.
    /// </summary>
    internal readonly struct AzothQuote
    {
        internal readonly int Amount;
        internal readonly int Azoth;
        internal readonly string Reason;
        internal AzothQuote(int amount, int azoth, string reason = "")
        {
            Amount = amount;
            Azoth = azoth;
            Reason = reason;
        }
    }

    internal sealed class AzothBatch
    {
        internal bool Done { get; private set; }
        internal long Pieces { get; private set; }
        internal long Azoth { get; private set; }
        internal float Xp { get; private set; }
        internal int Skipped { get; private set; }
        internal string Reason { get; private set; } = "";
        internal string Warning { get; private set; } = "";
        internal bool Uncertain { get; private set; }

        /// <summary>
        /// The bag is compared by reference against read(), so replace must install the staged
        /// object itself for the post-commit check to pass.
        /// </summary>
        private readonly Func<BagModel> read;
        private readonly Func<BagModel, BagModel, bool> replace;
        private readonly Func<string, int, AzothQuote> quote;
        private readonly Pay pay;
        private readonly Queue<KeyValuePair<string, int>> rows;
        private readonly Action<string, int, int, BagModel> intent;
        private readonly AzothPlan approved;
        /// <summary>
        /// The snapshot and revision that every Step requires to be unchanged before it acts.
        /// </summary>
        private BagModel expected;
        private int expectedRevision;
        /// <summary>
        /// Pieces of the current row still to convert; at zero the next row is dequeued.
        /// </summary>
        private int remaining;
        private string item = "";
        /// <summary>
        /// Position in the approved plan's batch list for the current item, reset for each new row.
        /// </summary>
        private int batchIndex;
        private readonly HashSet<string> used = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// stepping blocks re-entrant Step calls; paying records whether an exception arrived
        /// during pay.
        /// </summary>
        private bool stepping;
        private bool paying;
        private bool stopped;
        /// <summary>
        /// consume returns true only if the bag was replaced; done reports acceptance, Azoth paid,
        /// XP and a message.
        /// </summary>
        internal delegate bool Pay(string name, int amount, int expectedAzoth, Func<bool> consume, Action<bool, int, float, string> done);

        internal AzothBatch(Func<BagModel> read, Func<BagModel, BagModel, bool> replace, Func<string, int, AzothQuote> quote, Pay pay, string selected = null, Action<string, int, int, BagModel> intent = null, AzothPlan approved = null)
        {
            this.read = read;
            this.replace = replace;
            this.quote = quote;
            this.pay = pay;
            this.intent = intent;
            this.approved = approved;
            expected = read();
            expectedRevision = expected?.Revision ?? 0;
            // Rows are queued in ordinal name order with the totals held at construction, and a
            // null selected takes every item.
            rows = new Queue<KeyValuePair<string, int>>((expected == null
                ? Array.Empty<KeyValuePair<string, int>>()
                : expected.Items.Values.Where(i => selected == null || i.Name == selected).OrderBy(i => i.Name, StringComparer.Ordinal)
                    .Select(i => new KeyValuePair<string, int>(i.Name, i.Total))));
        }

        /// <summary>
        /// Performs at most one pay call per invocation, so the caller keeps calling until Done.
        /// </summary>
        internal void Step()
        {
            if (Done || stepping) return;
            stepping = true;
            try
            {
                if (expected == null || !ReferenceEquals(expected, read()) || expected.Revision != expectedRevision)
                { Stop("The active bag changed. Remaining loot was kept; click again after checking it."); return; }
                if (remaining <= 0)
                {
                    // Finishing here leaves stopped false, which Summary treats as a normal end.
                    if (rows.Count == 0) { Done = true; return; }
                    KeyValuePair<string, int> next = rows.Dequeue();
                    item = next.Key;
                    remaining = next.Value;
                    batchIndex = 0;
                }
                BagModel live = expected;
                string frozen = live.Serialize();
                // The amount is clamped to what the bag holds now, so remaining 500 with 320
                // present quotes 320.
                int amount = Math.Min(remaining, live.Count(item));
                AzothQuote value = quote(item, amount);
                if (approved != null)
                {
                    bool known = approved.Rows.TryGetValue(item, out AzothPlan.Row approvedRow);
                    // The plan is enforced when the quote is positive or when the plan still lists
                    // a batch at this index, so an unexpected refusal also stops.
                    if ((value.Amount > 0 && value.Azoth > 0 || known && batchIndex < approvedRow.Batches.Count) &&
                        !approved.Matches(item, amount, batchIndex, value))
                    { Stop("The displayed Azoth quote changed. Remaining loot was kept; check the refreshed amounts."); return; }
                }
                // An unusable quote skips the rest of the row, and only the first skip reason is
                // kept.
                if (value.Amount <= 0 || value.Azoth <= 0)
                { Skipped++; remaining = 0; if (Reason.Length == 0) Reason = value.Reason; return; }
                // The provider must not be able to make this mod duplicate or lose loot.
                if (value.Amount > amount)
                { Stop("Alchemy returned an invalid quantity. Nothing further was used."); return; }
                // The staged bag is rebuilt from the frozen text, and Take must remove exactly the
                // quoted amount or nothing proceeds.
                if (!BagModel.TryParse(frozen, out BagModel staged) || staged.Take(item, value.Amount) != value.Amount)
                { Stop("The selected loot changed. Nothing further was used."); return; }
                // The bumped revision becomes expectedRevision after a commit, which keeps the
                // next Step's check consistent.
                staged.Revision = live.Revision + 1;
                string stagedFrozen = staged.Serialize();

                bool consumed = false, answered = false, accepted = false;
                int paid = 0;
                float earnedXp = 0;
                string message = "";
                // intent sees the pre-exchange bag before any payment is attempted.
                intent?.Invoke(item, value.Amount, value.Azoth, live);
                paying = true;
                bool called = pay(item, value.Amount, value.Azoth, () =>
                {
                    // Consuming is a safety check, not an arbitrary continuation. If anything
                    // changed since the request was frozen, the bag stays untouched and the batch stops.
                    if (consumed || answered || !ReferenceEquals(live, read()) || live.Serialize() != frozen) return false;
                    consumed = replace(live, staged);
                    return consumed;
                }, (ok, qty, xp, why) =>
                {
                    // Alchemy's C# can legitimately call back before HandleItem replaces the bag.
                    // Staging that callback and committing only after paying returns keeps the
                    // in-line completion coherent while preserving the not-consumed/not-paid
                    // invariants if Alchemy aborts later or this callback is repeated.
                    if (answered) return;
                    answered = true;
                    accepted = ok;
                    paid = qty;
                    earnedXp = xp;
                    message = why ?? "";
                });
                paying = false;
                // Stops if pay reported no call, the callback never answered, acceptance disagrees
                // with whether the bag was consumed, or the paid Azoth differs from the quote.
                if (!called || !answered || accepted != consumed || (accepted && paid != value.Azoth))
                {
                    Uncertain = true;
                    Stop("Alchemy did not confirm a safe exchange. Conversion stopped; do not retry until its result is checked.");
                    return;
                }
                // A message with this prefix marks the exchange as uncertain even when everything
                // else matched.
                if (message.StartsWith("UNCERTAIN:", StringComparison.Ordinal))
                {
                    Uncertain = true;
                    Stop(message);
                    return;
                }
                // A refusal with no message falls back to a generic text.
                if (!accepted)
                { Stop(message.Length > 0 ? message : "Alchemy refused the exchange. Remaining loot was kept."); return; }
                Pieces += value.Amount;
                Azoth += paid;
                // Alchemy's new per-conversion XP formula can multiply a huge stack back to
                // infinity. These beneficial rewards are real, but never accept a non-finite summary.
                if (earnedXp > 0 && !float.IsNaN(earnedXp) && !float.IsInfinity(earnedXp)) Xp += earnedXp;
                if (message.Length > 0) Warning = message;
                used.Add(item);
                remaining -= value.Amount;
                batchIndex++;
                // After a commit the live bag must still be the staged object with unchanged
                // contents; otherwise later rows are not attempted.
                if (!ReferenceEquals(read(), staged) || staged.Serialize() != stagedFrozen)
                { Stop("Your bag changed after a committed exchange. Earlier results are kept; remaining rows were not retried."); return; }
                // The committed staged bag becomes the new expected snapshot for the next Step.
                expected = read();
                expectedRevision = expected?.Revision ?? 0;
            }
            catch (Exception e)
            {
                // A selected/bag-changed/zero-quantity case is refused before payment. Any throw
                // while paying remains uncertain even if the callback later consumed its snapshot:
                // Alchemy may have reached an external side effect before this mod's callback finished.
                Uncertain |= paying;
                Stop($"Alchemy conversion failed: {e.Message}. Conversion stopped; no automatic retry.");
            }
            finally { stepping = false; }
        }

        /// <summary>
        /// Setting stopped makes Summary prefix the reason with "Stopped:" instead of listing
        /// skipped rows.
        /// </summary>
        private void Stop(string why)
        {
            Reason = why;
            Done = true;
            stopped = true;
        }

        internal string Summary
        {
            get
            {
                // With nothing converted, only the reason is shown; 1200 pieces and 340 Azoth with
                // no stop render as "Converted 1,200 items (n kinds) into 340 Azoth." in invariant
                // culture.
                if (Pieces <= 0) return Reason.Length > 0 ? $"Nothing converted. {Reason}" : "Nothing eligible in your active lootbag. Whole-batch leftovers and excluded items were kept.";
                // Keep the event message independent of the player's culture; UI text can be localized separately.
                return $"Converted {Pieces.ToString("N0", CultureInfo.InvariantCulture)} items ({used.Count} kinds) into {Azoth.ToString("N0", CultureInfo.InvariantCulture)} Azoth" +
                    (Xp > 0 ? $" (+{Xp.ToString("0.##", CultureInfo.InvariantCulture)} Alchemy XP)" : "") + $". {(stopped ? "Stopped: " + Reason : Skipped > 0 ? Skipped + " ineligible/leftover rows kept. " + Reason : "")}" +
                    (Warning.Length > 0 ? $" Warning: {Warning}" : "");
            }
        }
    }

}
