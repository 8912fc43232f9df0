/*
 * Opens a tree-loot DropScope around TreeLog.Destroy, credited to the player in hitData. hitData
 * is also passed as the conversion hit, so rolled items go through the game's drop conversion
 * before capture; the finalizer closes the scope.
 */
using System;
using HarmonyLib;
using UnityEngine;
namespace Computer.AutoLootbag
{
  [HarmonyPatch(typeof(TreeLog), "Destroy")]
  internal static class LogScopePatch
  {
    private static void Prefix(TreeLog __instance, HitData hitData, out DropScope.Saved __state)
    {
      __state = default;
      try
      {
        __state = DropScope.Enter(LootSource.Tree, __instance.transform.position, hitData, Plugin.Trees.Value, LootAttribution.PlayerId(hitData));
      }
      catch (Exception ex)
      {
        Faults.Report("LogScope", ex);
      }
    }

    private static void Finalizer(DropScope.Saved __state)
    {
      DropScope.Leave(__state);
    }
  }
}
