using System;
using UnityEngine;

namespace Computer.AutoLootbag
{
  /// <summary>
  ///   The loot bag's face for other mods. Anything that wants an item to land in the bag, exactly as a killed
  ///   monster's loot does, calls this rather than handling the bag itself; anything that needs to know what is in
  ///   the bag reads it from here rather than opening the file.
  ///
  ///   The give calls are a silent no-op unless the mod's Enabled is on.
  /// </summary>
  public static class LootBagApi
  {
    /// <summary>
    /// Lets callers check which API they are built against.
    /// </summary>
    public const int Version = 1;

    /// <summary>
    ///   Put an item where a killed monster's loot goes. Returns whether the items went into a bag.
    /// </summary>
    public static bool Give(GameObject itemPrefab, int amount, Vector3 at)
    {
      bool taken = false;
      try
      {
        if (!Plugin.Enabled.Value)
          return false;
        // Earner 0 attributes the loot to no player.
        LootEvent lootEvent = new LootEvent(at, LootSource.Api, 0L);
        taken = lootEvent.Take(itemPrefab, amount);
        // Nothing is committed unless the take succeeded.
        if (taken)
          lootEvent.Commit();
      }
      catch (Exception ex)
      {
        Faults.Report("LootBagApi.Give", ex);
      }
      // Also false when an exception was reported.
      return taken;
    }

    /// <summary>
    ///   As Give, but decided as the given player's loot: the point a caller uses when it pays out once per player,
    ///   such as a trophy per nearby player after a boss falls.
    /// </summary>
    public static bool GiveForPlayer(GameObject itemPrefab, int amount, Vector3 at, long earnedBy)
    {
      bool taken = false;
      try
      {
        if (!Plugin.Enabled.Value)
          return false;
        LootEvent lootEvent = new LootEvent(at, LootSource.Api, earnedBy);
        taken = lootEvent.Take(itemPrefab, amount);
        if (taken)
          lootEvent.Commit();
      }
      catch (Exception ex)
      {
        Faults.Report("LootBagApi.GiveForPlayer", ex);
      }
      return taken;
    }

    /// <summary>How many of an item the local bag holds; what a caller reads instead of opening the file.</summary>
    public static int CountInLocalBag(string prefabName)
    {
      try
      {
        // 0 when no bag is loaded or reading fails.
        return BagStore.Bag != null ? BagStore.Bag.Count(prefabName) : 0;
      }
      catch (Exception ex)
      {
        Faults.Report("LootBagApi.Count", ex);
        return 0;
      }
    }
  }
}
