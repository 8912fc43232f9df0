/*
 * Opens a rock-loot DropScope around MineRock5.DamageArea, placed at the hit point when there is a
 * hit and credited to the hitting player, so drops rolled by the damage go to the bags; the
 * finalizer closes the scope.
 */
using System;
using HarmonyLib;
using UnityEngine;
namespace Computer.AutoLootbag
{
  [HarmonyPatch(typeof(MineRock5), "DamageArea")]
  internal static class Rock5ScopePatch
  {
    private static void Prefix(MineRock5 __instance, HitData hit, out DropScope.Saved __state)
    {
      __state = default;
      try
      {
        __state = DropScope.Enter(LootSource.Rock, hit != null ? hit.m_point : __instance.transform.position, null, Plugin.Rocks.Value, LootAttribution.PlayerId(hit));
      }
      catch (Exception ex)
      {
        Faults.Report("Rock5Scope", ex);
      }
    }

    private static void Finalizer(DropScope.Saved __state)
    {
      DropScope.Leave(__state);
    }
  }
}
