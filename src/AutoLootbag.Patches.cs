using HarmonyLib;
using UnityEngine;

namespace Computer.AutoLootbag;

[HarmonyPatch(typeof(Player), nameof(Player.Load))]
static class BagLoadPatch
{
  static void Postfix(Player __instance)
  {
    // Caught here so a fault in the mod does not interrupt the game's own load.
    try
    {
      BagStore.Loaded(__instance);
    }
    catch (System.Exception e) { Faults.Report("BagStore.Loaded", e); }
  }
}

// Prefix: runs before the player is saved.
[HarmonyPatch(typeof(Player), nameof(Player.Save))]
static class BagSavePatch
{
  static void Prefix(Player __instance)
  {
    try
    {
      BagStore.Saving(__instance);
    }
    catch (System.Exception e) { Faults.Report("BagStore.Saving", e); }
  }
}

// Runs after a tombstone is set up, with the id of its owner.
[HarmonyPatch(typeof(TombStone), nameof(TombStone.Setup))]
static class TombstoneMadePatch
{
  /// <summary>
  /// Harmony fills ownerUID by matching the patched method's parameter name, so the name must stay
  /// as it is.
  /// </summary>
  static void Postfix(TombStone __instance, long ownerUID)
  {
    try
    {
      BagStore.TombstoneMade(__instance, ownerUID);
    }
    catch (System.Exception e) { Faults.Report("BagStore.TombstoneMade", e); }
  }
}

// Only the local player's own death counts; __runOriginal keeps a death a prefix cancelled from counting.
[HarmonyPatch(typeof(Player), "OnDeath")]
static class PlayerDiedPatch
{
  static void Postfix(Player __instance, bool __runOriginal)
  {
    try
    {
      if (__runOriginal && __instance == Player.m_localPlayer) BagStore.Died(__instance);
    }
    catch (System.Exception e) { Faults.Report("BagStore.Died", e); }
  }
}
