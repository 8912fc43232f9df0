/*
 * Routes loot from broken objects and picked plants into the bags instead of onto the ground. The
 * DropOnDestroyed patch opens a DropScope window, so that drop-table rolls made while it runs are
 * claimed by DropScope.Rolled. The Destructible patch handles the single spawned item directly: it
 * hides m_spawnWhenDestroyed from the original method and puts it back afterwards. Picking works
 * in two steps: RPC_Pick records who picked, and the Drop prefix reads that picker to decide
 * whether the bags take the item or the game drops it.
 */
using System;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;
namespace Computer.AutoLootbag
{
  [HarmonyPatch(typeof(DropOnDestroyed), "OnDestroyed")]
  internal static class BreakableScopePatch
  {
    private static void Prefix(DropOnDestroyed __instance, out DropScope.Saved __state)
    {
      // If Prefix fails before Enter returns, the default Saved has Valid false, so the
      // Finalizer's Leave does nothing.
      __state = default;
      try
      {
        Destructible destructible;
        // An object whose Destructible is of tree type counts as tree loot and follows the Trees
        // setting; anything else is a breakable.
        bool isTree = __instance.TryGetComponent<Destructible>(out destructible) && destructible.m_destructibleType == DestructibleType.Tree;
        Piece piece;
        bool placed = __instance.TryGetComponent<Piece>(out piece) && piece.IsPlacedByPlayer();
        // Player-built pieces pass on as false whatever the settings, so their rolls stay on the
        // ground.
        __state = DropScope.Enter(isTree ? LootSource.Tree : LootSource.Breakable, __instance.transform.position, null, !placed && (isTree ? Plugin.Trees.Value : Plugin.Breakables.Value), LootAttribution.DestructibleActor);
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

  [HarmonyPatch(typeof (Destructible), "Destroy")]
  internal static class SpawnedItemPatch
  {
    /// <summary>
    /// Counts the diagnostic lines written so far; logging stops at LootRules.SpawnedLines and the
    /// count is never reset.
    /// </summary>
    private static int lines;

    private static void Prefix(Destructible __instance, HitData hit, out GameObject __state)
    {
      __state = null;
      try
      {
        GameObject gameObject = __instance != null ? __instance.m_spawnWhenDestroyed : null;
        ItemDrop component;
        // Only a spawn that carries an ItemDrop is handled; other spawned objects are left to the
        // game.
        if (gameObject == null || !gameObject.TryGetComponent<ItemDrop>(out component))
          return;
        Piece piece;
        bool builtByPlayer = __instance.TryGetComponent<Piece>(out piece) && piece.IsPlacedByPlayer();
        ZNetView view;
        bool onlyMine = __instance.TryGetComponent<ZNetView>(out view) && view.IsValid() && view.IsOwner();
        bool breakablesOn = Plugin.Enabled.Value && Plugin.Breakables.Value;
        // A missing item, or a stack below 1, still counts as one piece.
        int pieces = Math.Max(1, component.m_itemData != null ? component.m_itemData.m_stack : 1);
        // The hitting player earns the item; with no hit or no player id, the destructible actor
        // is used instead.
        long earnedBy = hit != null ? LootAttribution.PlayerId(hit) : 0L;
        if (earnedBy == 0L)
          earnedBy = LootAttribution.DestructibleActor;
        string reason = LootRules.SpawnedSkip(breakablesOn, builtByPlayer, onlyMine);
        bool taken = false;
        LootEvent lootEvent = null;
        // An empty reason from SpawnedSkip means capture is allowed; a failed Take replaces it
        // with the event's refusal, or with NobodyCounted when there is none.
        if (reason.Length == 0)
        {
          lootEvent = new LootEvent(__instance.transform.position, LootSource.Breakable, earnedBy);
          taken = lootEvent.Take(gameObject, pieces);
          if (!taken)
            reason = lootEvent.Refusal.Length > 0 ? lootEvent.Refusal : LootRules.NobodyCounted;
        }
        if (lines < LootRules.SpawnedLines)
        {
          ++lines;
          Plugin.Diag("spawned",
            ("object", Utils.GetPrefabName(__instance.gameObject)),
            ("item", gameObject.name),
            ("pieces", pieces),
            ("taken", taken),
            ("why", taken ? "into the bags" : reason),
            ("earner", LootSplit.Earner(earnedBy)),
            ("receivers", lootEvent != null ? lootEvent.ReceiverNames() : "none"),
            ("at", __instance.transform.position.ToString("F0")));
        }
        if (!taken)
          return;
        // Clearing the field stops the original Destroy from spawning the item that is now in the
        // bags; __state keeps the prefab so the Finalizer can put it back on the component.
        __state = gameObject;
        __instance.m_spawnWhenDestroyed = null;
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
      if (__state == null || __instance == null)
        return;
      __instance.m_spawnWhenDestroyed = __state;
    }
  }

  [HarmonyPatch(typeof (Pickable), "RPC_Pick")]
  internal static class PickContextPatch
  {
    private static void Prefix(Pickable __instance, long sender, out long __state)
    {
      // The previous picker is saved so that a nested pick restores the outer value instead of
      // zero.
      __state = PickContext.Picker;
      try
      {
        PickContext.Picker = __instance != null ? PickContext.Find(sender, __instance.transform.position) : 0L;
      }
      catch (Exception ex)
      {
        // After a failure there is no picker, so Drop builds its event with id 0.
        PickContext.Picker = 0L;
        Faults.Report("PickContext", ex);
      }
    }

    private static void Finalizer(long __state) => PickContext.Picker = __state;
  }

  internal static class PickContext
  {
    internal static long Picker;

    internal static long Find(long peer, Vector3 at)
    {
      // Peer 0 means there is no sender, so there is no picker.
      if (peer == 0L)
        return 0;
      foreach (Player allPlayer in Player.GetAllPlayers())
      {
        ZNetView component;
        // Only the first player whose ZDO this peer owns is checked; if that player is out of
        // reach the result is 0, and no other player is tried.
        if (allPlayer != null && allPlayer.TryGetComponent<ZNetView>(out component) && component.IsValid() && component.GetZDO().GetOwner() == peer)
        {
          Vector3 position = allPlayer.transform.position;
          // PickerInReach receives the offset from the plant to the player on all three axes.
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
    /// Returning false skips the game's Drop, so the item appears only in the bags; returning true
    /// lets the game drop it as usual, which happens when the settings are off, when nothing is
    /// taken, or when anything throws.
    /// </summary>
    private static bool Prefix(Pickable __instance, GameObject prefab, int stack)
    {
      try
      {
        if (!Plugin.Enabled.Value || !Plugin.Pickables.Value)
          return true;
        // Picker is nonzero only while the RPC_Pick patch has set it; a Drop outside that window
        // is decided with 0.
        long picker = PickContext.Picker;
        LootEvent lootEvent = new LootEvent(__instance.transform.position, LootSource.Pickable, picker);
        bool taken = lootEvent.Take(prefab, stack);
        if (lines < LootRules.PickLines)
        {
          ++lines;
          Plugin.Diag("pick",
            ("item", prefab ? prefab.name : "none"),
            ("pieces", stack),
            ("picker", LootSplit.Earner(picker)),
            ("decidedOn", "plant owner"),
            ("taken", taken),
            ("receivers", lootEvent.ReceiverNames()),
            ("share", lootEvent.Share));
        }
        if (!taken)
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
