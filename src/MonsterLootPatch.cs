using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
namespace Computer.AutoLootbag
{
  /// <summary>
  /// Runs before DropItems and takes items out of drops, so the game spawns only what is left.
  /// </summary>
  [HarmonyPatch(typeof(CharacterDrop), "DropItems")]
  internal static class MonsterLootPatch
  {
    private static int lines;

    /// <summary>
    /// Priority 0 is the lowest, and the HarmonyAfter adds an explicit ordering, so this prefix
    /// sees the list after the "com.computer.qol" prefix has changed it.
    /// </summary>
    [HarmonyPriority(0)]
    [HarmonyAfter(new string[] {"com.computer.qol"})]
    private static void Prefix(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, bool cheated)
    {
      try
      {
        if (drops == null || drops.Count == 0)
          return;
        int num1 = 0;
        foreach (KeyValuePair<GameObject, int> kv in drops)
          num1 += Math.Max(0, kv.Value);
        bool flag = Plugin.Enabled.Value;
        bool monsters = Plugin.Monsters.Value;
        string refusal = "";
        string str = "nobody";
        int players = 0;
        int num2 = 0;
        if (flag && monsters)
        {
          LootEvent lootEvent = new LootEvent(centerPos, LootSource.Monster, MonsterContext.EarnedBy);
          int index = 0;
          while (index < drops.Count)
          {
            int num3 = drops[index].Value;
            int num4 = lootEvent.TakeSome(drops[index].Key, num3);
            num2 += num4;
            // A fully taken entry is removed, and index stays put because the next entry shifts
            // into place.
            if (num4 > 0 && num4 >= num3)
              drops.RemoveAt(index);
            else
            {
              // The rest of a partial take stays on the ground: 5 listed with 3 taken leaves 2.
              if (num4 > 0)
                drops[index] = new KeyValuePair<GameObject, int>(drops[index].Key, num3 - num4);
              // Only the first refusal is kept for the log.
              if (refusal.Length == 0 && num3 > 0)
                refusal = lootEvent.Refusal;
              ++index;
            }
          }
          lootEvent.Commit();
          str = lootEvent.Share;
          players = lootEvent.Players;
        }
        int num5 = num1 - num2;
        // The counter advances only for lines actually logged, and LogMonster decides the limit.
        if (LootRules.LogMonster(Computer.AutoLootbag.MonsterLootPatch.lines, num5))
        {
          ++Computer.AutoLootbag.MonsterLootPatch.lines;
          Plugin.Diag("monster", new ValueTuple<string, object>[]
          {
            new ValueTuple<string, object>("prefab", (object) (MonsterContext.Prefab.Length > 0 ? MonsterContext.Prefab : "unknown")),
            new ValueTuple<string, object>("listed", (object) num1),
            new ValueTuple<string, object>("captured", (object) num2),
            new ValueTuple<string, object>("leftOnGround", (object) num5),
            new ValueTuple<string, object>("path", (object) (MonsterContext.Path.Length > 0 ? MonsterContext.Path : "other")),
            new ValueTuple<string, object>("why", (object) LootRules.Why(flag, monsters, num1, num2, refusal)),
            new ValueTuple<string, object>("players", (object) players),
            new ValueTuple<string, object>("share", (object) str),
            new ValueTuple<string, object>("cheated", (object) cheated),
            new ValueTuple<string, object>("earner", (object) LootSplit.Earner(MonsterContext.EarnedBy)),
            new ValueTuple<string, object>("at", (object) centerPos.ToString("F0"))
          });
        }
      }
      catch (Exception ex)
      {
        Faults.Report("MonsterLoot", ex);
      }
    }
  }
}
