/*
 * Holds the capture state for drop-table rolls. A scope patch calls Enter before the game acts and
 * calls Leave in its finalizer, which restores the previous values so scopes can nest. While
 * Active, the GetDropList postfix hands each rolled list to Rolled, which offers the items to one
 * LootEvent and removes the taken ones so the game never spawns them.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
namespace Computer.AutoLootbag
{
  internal static class DropScope
  {
    internal static bool Active;
    internal static LootSource Source;
    internal static Vector3 At;
    internal static HitData Hit;
    internal static long EarnedBy;
    /// <summary>
    /// Scratch lists reused by Rolled: prefabs and counts hold the grouped totals, and converted
    /// runs parallel to the caller's list.
    /// </summary>
    private static readonly List<GameObject> prefabs = new List<GameObject>();
    private static readonly List<int> counts = new List<int>();
    private static readonly List<GameObject> converted = new List<GameObject>();

    internal static Saved Enter(LootSource source, Vector3 at, HitData convert, bool on, long earnedBy = 0)
    {
      Saved saved = new Saved()
      {
        Valid = true,
        Active = Active,
        Source = Source,
        At = At,
        Hit = Hit,
        EarnedBy = EarnedBy
      };
      // Active needs both the caller's switch and the mod's Enabled setting.
      Active = on && Plugin.Enabled.Value;
      Source = source;
      At = at;
      Hit = convert;
      EarnedBy = earnedBy;
      return saved;
    }

    internal static void Leave(Saved saved)
    {
      // A default Saved, from a prefix that failed before Enter, leaves the state untouched.
      if (!saved.Valid)
        return;
      Active = saved.Active;
      Source = saved.Source;
      At = saved.At;
      Hit = saved.Hit;
      EarnedBy = saved.EarnedBy;
    }

    internal static void Rolled(List<GameObject> list)
    {
      if (!Active || list == null || list.Count == 0)
        return;
      prefabs.Clear();
      counts.Clear();
      converted.Clear();
      for (int index = 0; index < list.Count; ++index)
      {
        GameObject gameObject = list[index];
        int amount = 1;
        ItemDrop component;
        if (gameObject != null && Hit != null && Game.instance != null && gameObject.TryGetComponent<ItemDrop>(out component))
          gameObject = Game.instance.CheckDropConversion(Hit, component, gameObject, ref amount);
        converted.Add(gameObject);
        if (gameObject != null)
        {
          // Entries are grouped by prefab: a roll of Wood, Wood, Resin becomes Wood 2 and Resin 1.
          int existing = prefabs.IndexOf(gameObject);
          if (existing < 0)
          {
            prefabs.Add(gameObject);
            counts.Add(amount);
          }
          else
            counts[existing] += amount;
        }
      }
      LootEvent lootEvent = new LootEvent(At, Source, EarnedBy);
      for (int index = 0; index < prefabs.Count; ++index)
      {
        if (lootEvent.Take(prefabs[index], counts[index]))
        {
          // Walking backwards keeps the indices valid while both parallel lists lose the same
          // entry; every entry whose converted prefab was taken is removed.
          for (int listIndex = list.Count - 1; listIndex >= 0; --listIndex)
          {
            if (converted[listIndex] == prefabs[index])
            {
              list.RemoveAt(listIndex);
              converted.RemoveAt(listIndex);
            }
          }
        }
      }
      lootEvent.Commit();
    }

    internal struct Saved
    {
      internal bool Valid;
      internal bool Active;
      internal LootSource Source;
      internal Vector3 At;
      internal HitData Hit;
      internal long EarnedBy;
    }
  }
}
