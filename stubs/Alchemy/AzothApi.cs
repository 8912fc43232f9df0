// Stand-in for the alchemy mod's Azoth interface (contract 4): quotes how many held items convert (whole
// batches only) and for how much Azoth at the current rate, and runs a checked conversion: it refuses with
// nothing used when the quote no longer holds, lets the caller take the items (consume), and only then adds
// the Azoth and XP to the player's totals (kept in the player's custom data) and reports through done, at once.
using System;
using System.Globalization;
using UnityEngine;

namespace Computer.Alchemy
{
    public static class AzothApi
    {
        public static int ContractVersion = 4;
        private const string AzothKey = "ComputerAlchemy.azoth", XpKey = "ComputerAlchemy.xp";

        public static bool ConvertAvailable => AlchemyPlugin.Instance && AlchemyPlugin.Instance.Available.Value;

        private static int Rate => AlchemyPlugin.Instance ? AlchemyPlugin.Instance.AzothPerItem.Value : 0;
        private static int Batch => AlchemyPlugin.Instance ? Math.Max(1, AlchemyPlugin.Instance.BatchSize.Value) : 1;

        private static bool Known(string item)
        {
            GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(item) : null;
            return prefab && prefab.TryGetComponent(out ItemDrop drop) && !drop.m_itemData.m_shared.m_questItem;
        }

        // Whole batches of the held pieces, no more than one conversion's Azoth can count (an int).
        public static int ConvertAmount(string item, int held)
        {
            if (!ConvertAvailable || Rate <= 0 || held <= 0 || !Known(item)) return 0;
            int most = Math.Min(held, int.MaxValue / Rate);
            return most / Batch * Batch;
        }

        // The Azoth paid for the whole batches in amount at the current rate.
        public static int AzothValue(string item, int amount)
        {
            if (Rate <= 0 || amount <= 0 || !Known(item)) return 0;
            return (int)Math.Min(int.MaxValue, (long)(amount / Batch * Batch) * Rate);
        }

        // done(accepted, Azoth paid, Alchemy XP earned, message): a refusal's message says why; nothing is paid
        // unless consume took the items.
        public static void BeginConvertChecked(Player player, string item, int amount, int expectedAzoth, string reason,
            Func<bool> consume, Action<bool, int, float, string> done)
        {
            if (done == null) return;
            if (!ConvertAvailable) { done(false, 0, 0f, "Azoth conversion is off."); return; }
            if (!player || consume == null || amount <= 0 || !Known(item)) { done(false, 0, 0f, "Alchemy cannot convert that."); return; }
            if (ConvertAmount(item, amount) != amount) { done(false, 0, 0f, "Only whole batches of " + Batch + " convert. Nothing was used."); return; }
            int azoth = AzothValue(item, amount);
            if (azoth != expectedAzoth)
            { done(false, 0, 0f, "The Azoth rate changed: " + azoth + " now, " + expectedAzoth + " expected. Nothing was used."); return; }
            if (!consume()) { done(false, 0, 0f, "The items could not be taken. Nothing was paid."); return; }
            float xp = amount / Batch * AlchemyPlugin.Instance.XpPerBatch.Value;
            var inv = CultureInfo.InvariantCulture;
            player.m_customData.TryGetValue(AzothKey, out string had);
            long total = (long.TryParse(had, NumberStyles.Integer, inv, out long t) ? t : 0L) + azoth;
            player.m_customData[AzothKey] = total.ToString(inv);
            player.m_customData.TryGetValue(XpKey, out string hadXp);
            float xpTotal = (float.TryParse(hadXp, NumberStyles.Float, inv, out float x) ? x : 0f) + xp;
            player.m_customData[XpKey] = xpTotal.ToString("R", inv);
            AlchemyPlugin.Instance.Log.LogInfo(player.GetPlayerName() + " converted " + amount + " " + item + " into " + azoth
                + " Azoth (" + (reason ?? "") + "); total " + total + " Azoth.");
            done(true, azoth, xp, "");
        }
    }
}
