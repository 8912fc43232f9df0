using System;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;
namespace Computer.AutoLootbag
{
  /// <summary>
  /// Scope around OnDestroyed, so table rolls made during it can be captured.
  /// </summary>
  [HarmonyPatch(typeof(DropOnDestroyed), "OnDestroyed")]
  internal static class BreakableScopePatch
  {
    private static void Prefix(DropOnDestroyed __instance, out DropScope.Saved __state)
    {
      __state = default(DropScope.Saved);
      try
      {
        Destructible destructible;
        // A destructible of tree type is tree loot and follows the Trees setting.
        bool isTree = ((Component) __instance).TryGetComponent<Destructible>(out destructible) && destructible.m_destructibleType == DestructibleType.Tree;
        Piece piece;
        // Player-placed pieces enter the scope inactive, so their drops are never captured.
        bool placed = ((Component) __instance).TryGetComponent<Piece>(out piece) && piece.IsPlacedByPlayer();
        __state = DropScope.Enter(isTree ? LootSource.Tree : LootSource.Breakable, ((Component) __instance).transform.position, (HitData) null, !placed && (isTree ? Plugin.Trees.Value : Plugin.Breakables.Value), LootAttribution.DestructibleActor);
      }
      catch (Exception ex)
      {
        Faults.Report("BreakableScope", ex);
      }
    }

    private static void Finalizer(DropScope.Saved __state)
    {
      DropScope.Leave(__state);
    }
  }

  /// <summary>
  /// Takes a destructible's single spawned item into the bags. The spawn field is cleared for the
  /// original call and restored by the finalizer.
  /// </summary>
  [HarmonyPatch(typeof (Destructible), "Destroy")]
  internal static class SpawnedItemPatch
  {
    private static int lines;

    private static void Prefix(Destructible __instance, HitData hit, out GameObject __state)
    {
      __state = (GameObject) null;
      try
      {
        GameObject gameObject = (Object) __instance != (Object) null ? __instance.m_spawnWhenDestroyed : (GameObject) null;
        ItemDrop component;
        // Only spawns that carry an ItemDrop are handled.
        if ((Object) gameObject == (Object) null || !gameObject.TryGetComponent<ItemDrop>(out component))
          return;
        Piece piece;
        bool flag1 = ((Component) __instance).TryGetComponent<Piece>(out piece) && piece.IsPlacedByPlayer();
        ZNetView view;
        // Whether this client owns the object, passed to SpawnedSkip.
        bool onlyMine = ((Component) __instance).TryGetComponent<ZNetView>(out view) && view.IsValid() && view.IsOwner();
        bool flag2 = Plugin.Enabled.Value && Plugin.Breakables.Value;
        // At least 1, and missing item data counts as a single piece.
        int pieces = Math.Max(1, component.m_itemData != null ? component.m_itemData.m_stack : 1);
        // The hit's player is preferred, with DestructibleActor as the fallback.
        long num = hit != null ? LootAttribution.PlayerId(hit) : 0L;
        if (num == 0L)
          num = LootAttribution.DestructibleActor;
        string reason = LootRules.SpawnedSkip(flag2, flag1, onlyMine);
        bool flag3 = false;
        LootEvent lootEvent = (LootEvent) null;
        if (reason.Length == 0)
        {
          lootEvent = new LootEvent(((Component) __instance).transform.position, LootSource.Breakable, num);
          flag3 = lootEvent.Take(gameObject, pieces);
          if (!flag3)
            reason = lootEvent.Refusal.Length > 0 ? lootEvent.Refusal : "no player with a bag around (bag off or dead)";
        }
        // At most 60 lines are ever logged.
        if (Computer.AutoLootbag.SpawnedItemPatch.lines < 60)
        {
          ++Computer.AutoLootbag.SpawnedItemPatch.lines;
          Plugin.Diag("spawned", new ValueTuple<string, object>[]
          {
            new ValueTuple<string, object>("object", (object) Utils.GetPrefabName(((Component) __instance).gameObject)),
            new ValueTuple<string, object>("item", (object) ((Object) gameObject).name),
            new ValueTuple<string, object>("pieces", (object) pieces),
            new ValueTuple<string, object>("taken", (object) flag3),
            new ValueTuple<string, object>("why", (object) (flag3 ? "into the bags" : reason)),
            new ValueTuple<string, object>("earner", (object) LootSplit.Earner(num)),
            new ValueTuple<string, object>("receivers", (object) (lootEvent != null ? lootEvent.ReceiverNames() : "none")),
            new ValueTuple<string, object>("at", (object) ((Component) __instance).transform.position.ToString("F0"))
          });
        }
        if (!flag3)
          return;
        // Kept for the finalizer, which puts the prefab back once the original has run with
        // nothing to spawn.
        __state = gameObject;
        __instance.m_spawnWhenDestroyed = (GameObject) null;
        try
        {
          lootEvent.Commit();
        }
        catch (Exception ex)
        {
          Faults.Report("SpawnedItem.Commit", ex);
        }
      }
      catch (Exception ex)
      {
        Faults.Report("SpawnedItem", ex);
      }
    }

    private static void Finalizer(Destructible __instance, GameObject __state)
    {
      // A null state means nothing was cleared, so there is nothing to restore.
      if (!((Object) __state != (Object) null) || !((Object) __instance != (Object) null))
        return;
      __instance.m_spawnWhenDestroyed = __state;
    }
  }

  [HarmonyPatch(typeof (Pickable), "RPC_Pick")]
  internal static class PickContextPatch
  {
    private static void Prefix(Pickable __instance, long sender, out long __state)
    {
      // The previous picker is saved so a nested pick restores it.
      __state = PickContext.Picker;
      try
      {
        // The picker is the player owned by the sending peer and within reach, or 0.
        PickContext.Picker = (Object) __instance != (Object) null ? PickContext.Find(sender, ((Component) __instance).transform.position) : 0L;
      }
      catch (Exception ex)
      {
        PickContext.Picker = 0L;
        Faults.Report("PickContext", ex);
      }
    }

    private static void Finalizer(long __state) => PickContext.Picker = __state;
  }

  internal static class PickContext
  {
    internal static long Picker;

    /// <summary>
    /// Only the first player owned by the peer is checked. If that player is out of reach the
    /// result is 0. A peer of 0 gives 0.
    /// </summary>
    internal static long Find(long peer, Vector3 at)
    {
      if (peer == 0L)
        return 0;
      foreach (Player allPlayer in Player.GetAllPlayers())
      {
        ZNetView component;
        if ((Object) allPlayer != (Object) null && allPlayer.TryGetComponent<ZNetView>(out component) && component.IsValid() && component.GetZDO().GetOwner() == peer)
        {
          Vector3 position = allPlayer.transform.position;
          return LootRules.PickerInReach(position.x - at.x, position.y - at.y, position.z - at.z) ? allPlayer.GetPlayerID() : 0L;
        }
      }
      return 0;
    }
  }

  [HarmonyPatch(typeof (Pickable), "Drop")]
  internal static class PickableLootPatch
  {
    private static int lines;

    /// <summary>
    /// Returning false skips the game's Drop so nothing spawns. Any refusal, disabled setting or
    /// error returns true and the game drops normally.
    /// </summary>
    private static bool Prefix(Pickable __instance, GameObject prefab, int stack)
    {
      try
      {
        if (!Plugin.Enabled.Value || !Plugin.Pickables.Value)
          return true;
        long picker = PickContext.Picker;
        LootEvent lootEvent = new LootEvent(((Component) __instance).transform.position, LootSource.Pickable, picker);
        bool flag = lootEvent.Take(prefab, stack);
        if (Computer.AutoLootbag.PickableLootPatch.lines < 60)
        {
          ++Computer.AutoLootbag.PickableLootPatch.lines;
          Plugin.Diag("pick", new ValueTuple<string, object>[]
          {
            new ValueTuple<string, object>("item", (object) ((Object) prefab ? ((Object) prefab).name : "none")),
            new ValueTuple<string, object>("pieces", (object) stack),
            new ValueTuple<string, object>("picker", (object) LootSplit.Earner(picker)),
            new ValueTuple<string, object>("decidedOn", (object) "plant owner"),
            new ValueTuple<string, object>("taken", (object) flag),
            new ValueTuple<string, object>("receivers", (object) lootEvent.ReceiverNames()),
            new ValueTuple<string, object>("share", (object) lootEvent.Share)
          });
        }
        if (!flag)
          return true;
        try
        {
          lootEvent.Commit();
        }
        catch (Exception ex)
        {
          Faults.Report("PickableLoot.Commit", ex);
        }
        return false;
      }
      catch (Exception ex)
      {
        Faults.Report("PickableLoot", ex);
        return true;
      }
    }
  }
}
