/*
 * Opens a rock-loot DropScope around MineRock.RPC_Hit, placed at the hit point when there is a hit
 * and credited to the hitting player, so drops rolled by the hit go to the bags; the finalizer
 * closes the scope.
 */
using System;
using HarmonyLib;
using UnityEngine;
namespace Computer.AutoLootbag
{
  [HarmonyPatch(typeof(MineRock), "RPC_Hit")]
  internal static class RockScopePatch
  {
    private static void Prefix(MineRock __instance, HitData hit, out DropScope.Saved __state)
    {
      __state = default;
      try
      {
        __state = DropScope.Enter(LootSource.Rock, hit != null ? hit.m_point : __instance.transform.position, null, Plugin.Rocks.Value, LootAttribution.PlayerId(hit));
      }
      catch (Exception ex)
      {
        Faults.Report("RockScope", ex);
      }
    }

    private static void Finalizer(DropScope.Saved __state)
    {
      DropScope.Leave(__state);
    }
  }
}
