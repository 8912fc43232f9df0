// Stand-in for the storage mod's hand-over interface: another mod gives a Heart (a Container of prefab
// Computer_Storage_Heart) a whole load in one call. Store checks the call and queues it; the plug-in's next
// frame puts all the items into the Heart's inventory or none, and answers through the callback ("" =
// stored, any other text = refused). Every answer is kept in the Heart's ZDO by token, so a resent token
// gets the same answer again and is never stored twice.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;

namespace Computer.Storage
{
    public static class StationHandoverApi
    {
        public const int Version = 2;

        private static readonly int HeartPrefab = "Computer_Storage_Heart".GetStableHashCode();
        private const string AnsweredKey = "ComputerStorage.answered"; // token \t answer, one a line
        private const int KeepAnswers = 200;
        private static readonly List<Request> queue = new List<Request>();

        private sealed class Request
        {
            internal Container Heart; internal long Player; internal string Token;
            internal string[] Items; internal int[] Amounts; internal Action<string> Answer;
        }

        // "" = queued, the answer comes through `answer` on a later frame; any other text = refused now.
        public static string Store(Container heart, long player, string token, string[] items, int[] amounts, Action<string> answer)
        {
            if (!StoragePlugin.Instance) return "Computer Storage is not running.";
            if (!heart || string.IsNullOrEmpty(token) || answer == null) return "The store request is incomplete.";
            if (items == null || amounts == null || items.Length == 0 || items.Length != amounts.Length)
                return "The item list does not match the amounts.";
            queue.Add(new Request { Heart = heart, Player = player, Token = token,
                Items = (string[])items.Clone(), Amounts = (int[])amounts.Clone(), Answer = answer });
            return "";
        }

        internal static void AnswerQueued(ManualLogSource log)
        {
            if (queue.Count == 0) return;
            var now = queue.ToArray();
            queue.Clear();
            foreach (var r in now)
            {
                string why = Handle(r);
                log.LogInfo("Store " + r.Token + " from player " + r.Player + ": " + (why.Length == 0 ? "stored" : "refused, " + why));
                try { r.Answer(why); }
                catch (Exception e) { log.LogError("Store " + r.Token + ": the answer callback failed: " + e); }
            }
        }

        private static string Handle(Request r)
        {
            var view = r.Heart ? r.Heart.GetComponent<ZNetView>() : null;
            if (!view || !view.IsValid() || view.GetZDO().GetPrefab() != HeartPrefab) return "This is not a Heart.";
            ZDO zdo = view.GetZDO();
            var answered = Answered(zdo);
            var earlier = answered.FirstOrDefault(a => a.Key == r.Token);
            if (earlier.Key != null) return earlier.Value; // a resend: the same answer, nothing stored again
            string why = Put(r.Heart.GetInventory(), r.Items, r.Amounts);
            answered.Add(new KeyValuePair<string, string>(r.Token, why));
            zdo.Set(AnsweredKey, string.Join("\n", answered.Skip(Math.Max(0, answered.Count - KeepAnswers))
                .Select(a => a.Key + "\t" + a.Value.Replace("\t", " ").Replace("\n", " "))));
            return why;
        }

        private static List<KeyValuePair<string, string>> Answered(ZDO zdo) =>
            zdo.GetString(AnsweredKey).Split('\n').Select(l => l.Split(new[] { '\t' }, 2)).Where(a => a.Length == 2)
                .Select(a => new KeyValuePair<string, string>(a[0], a[1])).ToList();

        // All or nothing: the load is tried on a copy of the Heart's items first, then put into the Heart.
        private static string Put(Inventory inventory, string[] items, int[] amounts)
        {
            if (!StoragePlugin.Instance || !StoragePlugin.Instance.AcceptStores.Value) return "The Heart does not accept stores now.";
            var prefabs = new GameObject[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                prefabs[i] = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(items[i]) : null;
                if (!prefabs[i] || !prefabs[i].GetComponent<ItemDrop>()) return "The Heart does not know the item " + items[i] + ".";
                if (amounts[i] <= 0) return "The amount of " + items[i] + " is not positive.";
            }
            var trial = new Inventory("trial", null, inventory.GetWidth(), inventory.GetHeight());
            foreach (var held in inventory.GetAllItems()) trial.GetAllItems().Add(held.Clone());
            for (int i = 0; i < items.Length; i++)
                if (!trial.AddItem(prefabs[i], amounts[i])) return "The Heart is full.";
            for (int i = 0; i < items.Length; i++) inventory.AddItem(prefabs[i], amounts[i]);
            return "";
        }
    }
}
