/*
 * Captures monster drops before the game spawns them by editing the drop list in place. Entries
 * that are fully taken are removed, and partly taken ones shrink to the remainder. The earner
 * comes from MonsterContext, and a limited number of diagnostic lines record what was listed,
 * captured and left.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
namespace Computer.AutoLootbag
{
  [HarmonyPatch(typeof(CharacterDrop), "DropItems")]
  internal static class MonsterLootPatch
  {
    private static int lines;

    /// <summary>
    /// Lowest priority and ordered after com.computer.qol, so this prefix sees the list after that
    /// plugin's changes.
    /// </summary>
    [HarmonyPriority(0)]
    [HarmonyAfter(new string[] {"com.computer.qol"})]
    private static void Prefix(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, bool cheated)
    {
      try
      {
        if (drops == null || drops.Count == 0)
          return;
        int listed = 0;
        foreach (KeyValuePair<GameObject, int> kv in drops)
          listed += Math.Max(0, kv.Value);
        bool modOn = Plugin.Enabled.Value;
        bool monsters = Plugin.Monsters.Value;
        string refusal = "";
        string share = LootRules.ShareNobody;
        int players = 0;
        int captured = 0;
        if (modOn && monsters)
        {
          LootEvent lootEvent = new LootEvent(centerPos, LootSource.Monster, MonsterContext.EarnedBy);
          int index = 0;
          while (index < drops.Count)
          {
            int amount = drops[index].Value;
            int taken = lootEvent.TakeSome(drops[index].Key, amount);
            captured += taken;
            // The index advances only when the entry stays, because RemoveAt shifts the next entry
            // into place. With Hide 3: taking 3 removes it, taking 2 leaves Hide 1, and taking 0
            // leaves it as it is.
            if (taken > 0 && taken >= amount)
              drops.RemoveAt(index);
            else
            {
              if (taken > 0)
                drops[index] = new KeyValuePair<GameObject, int>(drops[index].Key, amount - taken);
              // Only the first refusal for a nonzero entry is kept for the log.
              if (refusal.Length == 0 && amount > 0)
                refusal = lootEvent.Refusal;
              ++index;
            }
          }
          lootEvent.Commit();
          share = lootEvent.Share;
          players = lootEvent.Players;
        }
        // Items left for the game to drop; this equals listed when the mod or monster capture is
        // off.
        int leftOnGround = listed - captured;
        if (LootRules.LogMonster(lines, leftOnGround))
        {
          ++lines;
          Plugin.Diag("monster",
            ("prefab", MonsterContext.Prefab.Length > 0 ? MonsterContext.Prefab : "unknown"),
            ("listed", listed),
            ("captured", captured),
            ("leftOnGround", leftOnGround),
            ("path", MonsterContext.Path.Length > 0 ? MonsterContext.Path : "other"),
            ("why", LootRules.Why(modOn, monsters, listed, captured, refusal)),
            ("players", players),
            ("share", share),
            ("cheated", cheated),
            ("earner", LootSplit.Earner(MonsterContext.EarnedBy)),
            ("at", centerPos.ToString("F0")));
        }
      }
      catch (Exception ex)
      {
        Faults.Report("MonsterLoot", ex);
      }
    }
  }
}
