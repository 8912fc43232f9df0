/*
 * Connects drop-table rolls to DropScope and opens the tree scope. The postfix on the
 * parameterless GetDropList passes each rolled list to DropScope.Rolled, which removes captured
 * entries from it whenever a scope is active. TreeBase.RPC_Damage opens a tree-loot scope at the
 * tree's own position, with no conversion hit.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
namespace Computer.AutoLootbag
{
  [HarmonyPatch(typeof(DropTable), "GetDropList", new Type[] { })]
  internal static class TableRollPatch
  {
    // Lowest priority, so other postfixes on this method run before this one edits the list.
    [HarmonyPriority(0)]
    private static void Postfix(List<GameObject> __result)
    {
      try
      {
        DropScope.Rolled(__result);
      }
      catch (Exception ex)
      {
        Faults.Report("TableRoll", ex);
      }
    }
  }

  [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
  internal static class TreeScopePatch
  {
    private static void Prefix(TreeBase __instance, HitData hit, out DropScope.Saved __state)
    {
      __state = default;
      try
      {
        __state = DropScope.Enter(LootSource.Tree, __instance.transform.position, null, Plugin.Trees.Value, LootAttribution.PlayerId(hit));
      }
      catch (Exception ex)
      {
        Faults.Report("TreeScope", ex);
      }
    }

    private static void Finalizer(DropScope.Saved __state)
    {
      DropScope.Leave(__state);
    }
  }
}
