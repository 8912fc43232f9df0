/*
 * Binds lazily, and only once, to an optional conversion API that it finds by type name in any
 * loaded assembly, then offers availability checks, short-lived quotes and a checked conversion
 * call through the bound delegates. Find runs from Available. If the type is missing, its
 * ContractVersion is below Contract, or a member has the wrong shape, the delegates stay null and
 * Status holds a message for the user instead. Quote caches its last answer for half a second of
 * unscaled time, and Forget clears that cache. AzothPlan walks a BagModel snapshot one quote per
 * Step, splitting each item's count into batches, and stops being valid once the model's revision
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Computer.AutoLootbag;

// Optional, checked-v4 bridge to Computer.Alchemy. Reflection avoids a hard
// dependency while still refusing unknown/incompatible surfaces.
internal static class AzothLink {
    internal const string ApiType = "Computer.Alchemy.AzothApi";
    internal const string Reason = "Lootbag:TurnToAzoth";
    internal const int Contract = 4;
    internal static string Status { get; private set; } = "Computer Alchemy is not loaded; Azoth conversion is unavailable.";
    /// <summary>
    /// Set before any lookup, so a missing, outdated or throwing binding is never searched for
    /// again on later calls.
    /// </summary>
    private static bool searched;
    private static Func<bool> available;
    private static Func<string, int, int> amountFor, valueOf;
    private static Action<Player, string, int, int, string, Func<bool>, Action<bool, int, float, string>> convert;
    private static string quotedName = "";
    /// <summary>
    /// quotedHeld starts at -1, and Forget sets it back to -1. Quote returns early for held &lt;=
    /// 0, so no request can match this value and hit the cache.
    /// </summary>
    private static int quotedHeld = -1, quotedAmount, quotedAzoth;
    private static float quotedUntil;

    private static void Find() {
        if (searched) return;
        searched = true;
        try {
            Type t = null;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                if ((t = a.GetType(ApiType, false)) != null) break;
            }
            if (t == null) return;
            // The pattern fails both when the field is absent or not an int and when its value is
            // too old. For example, 3 is refused, while 4 or 5 passes.
            if (!(t.GetField("ContractVersion", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is int version) || version < Contract) {
                Status = "Update Computer Alchemy to 0.0.55 or newer for safe lootbag conversion.";
                return;
            }
            MethodInfo avail = t.GetProperty("ConvertAvailable", BindingFlags.Public | BindingFlags.Static)?.GetGetMethod();
            MethodInfo amount = t.GetMethod("ConvertAmount", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), typeof(int) }, null);
            MethodInfo value = t.GetMethod("AzothValue", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), typeof(int) }, null);
            MethodInfo begin = t.GetMethod("BeginConvertChecked", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(Player), typeof(string), typeof(int), typeof(int), typeof(string), typeof(Func<bool>), typeof(Action<bool, int, float, string>) }, null);
            // The null-conditional comparisons also reject members that were not found, because a
            // null ReturnType never equals the expected type. The parameter types were already
            // fixed by the GetMethod lookups.
            if (avail?.ReturnType != typeof(bool) || amount?.ReturnType != typeof(int) || value?.ReturnType != typeof(int) || begin?.ReturnType != typeof(void)) {
                Status = "Computer Alchemy checked conversion API is incompatible; your loot is unchanged.";
                return;
            }
            amountFor = (Func<string, int, int>)Delegate.CreateDelegate(typeof(Func<string, int, int>), amount);
            valueOf = (Func<string, int, int>)Delegate.CreateDelegate(typeof(Func<string, int, int>), value);
            convert = (Action<Player, string, int, int, string, Func<bool>, Action<bool, int, float, string>>)
                Delegate.CreateDelegate(typeof(Action<Player, string, int, int, string, Func<bool>, Action<bool, int, float, string>>), begin);
            // available is assigned last. If an earlier CreateDelegate throws, Available still
            // reports false even though some delegates may already be bound.
            available = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), avail);
            Plugin.Diag("azothLink", ("contract", version), ("result", "checked v4 bound"));
        } catch (Exception e) { Status = "Could not bind Computer Alchemy. Your loot is unchanged."; Faults.Report("AzothLink.find", e); }
    }

    internal static bool Available {
        get {
            Find();
            if (available == null) return false;
            // A ready answer clears Status, so later callers see no stale message.
            try { bool ready = available(); Status = ready ? "" : "Azoth conversion is off on this server or Alchemy isn't ready yet."; return ready; }
            catch (Exception e) { Status = "Alchemy availability check failed. Your loot is unchanged; try again."; Faults.Report("AzothLink.available", e); return false; }
        }
    }

    /// <summary>
    /// Also requires the conversion delegate, which Available alone does not check.
    /// </summary>
    internal static bool CheckedAvailable => Available && convert != null;
    internal static void Forget() => quotedHeld = -1;

    internal static void Quote(string name, int held, out int amount, out int azoth) {
        amount = azoth = 0;
        if (!Available || amountFor == null || valueOf == null || held <= 0) return;
        // A cache hit needs the same name and held count within the window. It returns the stored
        // numbers without calling the API or changing Status.
        if (name == quotedName && held == quotedHeld && Time.unscaledTime < quotedUntil) { amount = quotedAmount; azoth = quotedAzoth; return; }
        try {
            // Clamps the API's answer into 0..held. For held 20, an answer of 30 becomes 20 and an
            // answer of -5 becomes 0.
            amount = Math.Max(0, Math.Min(held, amountFor(name, held)));
            azoth = amount > 0 ? Math.Max(0, valueOf(name, amount)) : 0;
            // A positive amount worth no azoth is zeroed, so callers never get pieces without a
            // value.
            if (azoth <= 0) amount = 0;
            Status = amount > 0 ? "" : "Alchemy won't accept this item or quantity under its current rates and whole-batch limits.";
        } catch (Exception e) {
            amount = azoth = 0;
            Status = "Alchemy could not quote this item. Your loot is unchanged; try again.";
            Faults.Report("AzothLink.quote", e);
        }
        // Failed and empty quotes are cached too. A throwing API is therefore asked again for the
        // same name and count at most every 0.5 seconds.
        quotedName = name; quotedHeld = held; quotedAmount = amount; quotedAzoth = azoth; quotedUntil = Time.unscaledTime + 0.5f;
    }

    /// <summary>
    /// Always returns true, and the real outcome arrives through done. When the checked call is
    /// unbound, done runs at once with failure and the current Status. Forget comes first so the
    /// next Quote asks afresh after counts change.
    /// </summary>
    internal static bool ConvertChecked(Player player, string name, int amount, int expectedAzoth, Func<bool> consume, Action<bool, int, float, string> done) {
        Forget();
        if (!CheckedAvailable) { done(false, 0, 0, Status); return true; }
        convert(player, name, amount, expectedAzoth, Reason, consume, done);
        return true;
    }
}

/// <summary>
/// Each batch must have both a positive Amount and positive Azoth to be recorded. Matches later
/// accepts an offer only if it equals a planned batch exactly.
/// </summary>
internal sealed class AzothPlan {
    internal sealed class Row {
        internal readonly int Held; internal int Pieces; internal long Azoth;
        internal readonly List<AzothQuote> Batches = new();
        /// <summary>
        /// Parallel to Batches. Entry i holds the count still unplanned before batch i was quoted.
        /// </summary>
        internal readonly List<int> HeldBefore = new();
        internal Row(int held) { Held = held; }
    }
    internal readonly BagModel Source;
    internal readonly int Revision;
    private readonly Queue<string> pending;
    private readonly Func<string, int, AzothQuote> quote;
    /// <summary>
    /// Count of the current item still to plan. Zero or less makes Step dequeue the next name.
    /// </summary>
    private int remaining;
    internal readonly Dictionary<string, Row> Rows = new(StringComparer.Ordinal);
    internal long Total { get; private set; }
    internal bool Done { get; private set; }
    internal bool Valid { get; private set; } = true;
    private string item = "";

    internal AzothPlan(BagModel source, Func<string, int, AzothQuote> quote) {
        Source = source; Revision = source.Revision; this.quote = quote;
        foreach (var i in source.Items) Rows.Add(i.Key, new Row(i.Value.Total));
        // Ordinal sorting gives a fixed planning order independent of dictionary order.
        pending = new(Rows.Keys.OrderBy(n => n, StringComparer.Ordinal));
    }
    /// <summary>
    /// Identity and revision both matter. A different model object, or the same one after an edit,
    /// makes the plan stale.
    /// </summary>
    internal bool Current(BagModel source) => Valid && source != null && ReferenceEquals(Source, source) && source.Revision == Revision;

    /// <summary>
    /// Each call makes at most one quote, so the caller repeats Step until Done.
    /// </summary>
    internal void Step() {
        if (Done) return;
        if (!Current(Source)) { Valid = false; Done = true; return; }
        if (remaining <= 0) {
            if (pending.Count == 0) { Done = true; return; }
            item = pending.Dequeue(); remaining = Rows[item].Held;
        }
        try {
            AzothQuote q = quote(item, remaining);
            // A quote with no pieces or no azoth ends this item and leaves the rest unplanned. For
            // held 25 quoted 10, 10, then 0, the row gets Pieces 20 and two batches.
            if (q.Amount <= 0 || q.Azoth <= 0) { remaining = 0; return; }
            // A quote larger than what remains would over-count the item, so the whole plan is
            // dropped as invalid.
            if (q.Amount > remaining) { Valid = false; Done = true; return; }
            Row r = Rows[item];
            r.HeldBefore.Add(remaining); r.Batches.Add(q); r.Pieces += q.Amount; r.Azoth += q.Azoth; Total += q.Azoth;
            remaining -= q.Amount;
        } catch { Valid = false; Done = true; }
    }

    /// <summary>
    /// Only a finished, valid plan can match. held must equal the count recorded before that batch,
    /// so an offer made after counts change is rejected.
    /// </summary>
    internal bool Matches(string name, int held, int batch, AzothQuote offered) {
        return Done && Valid && Rows.TryGetValue(name, out Row r) && batch >= 0 && batch < r.Batches.Count &&
               r.HeldBefore[batch] == held && r.Batches[batch].Amount == offered.Amount && r.Batches[batch].Azoth == offered.Azoth;
    }
}
