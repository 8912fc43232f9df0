/*
 * Carries who and what caused a monster's loot while the game drops it. The OnDeath and SpawnLoot
 * patches call Enter to record the monster's prefab, a path label and the earning player. The
 * DestroyNow patch only raises InDestroy, which lets SpawnLoot label ragdoll loot apart from
 * instant drops. Every patch saves the previous state and restores it in its finalizer, so nested
 * calls unwind correctly, and MonsterLootPatch reads the values while they are set.
 */
using System;
using HarmonyLib;
using UnityEngine;
namespace Computer.AutoLootbag
{
  internal static class MonsterContext
  {
    internal static bool InDestroy;
    internal static long EarnedBy;
    internal static string Prefab = "";
    internal static string Path = "";

    internal static Saved Enter(GameObject owner, string path)
    {
      Saved saved = new Saved()
      {
        Valid = true,
        InDestroy = InDestroy,
        Prefab = Prefab,
        Path = Path,
        EarnedBy = EarnedBy
      };
      Prefab = owner != null ? Utils.GetPrefabName(owner) : "";
      Path = path;
      CharacterDrop characterDrop;
      ZNetView view;
      // A CharacterDrop supplies the killer; without one, the owner id stored in the object's ZDO
      // is used; anything else gives 0.
      EarnedBy = owner != null && owner.TryGetComponent<CharacterDrop>(out characterDrop) ? LootAttribution.Killer(characterDrop) : (owner != null && owner.TryGetComponent<ZNetView>(out view) && view.IsValid() ? view.GetZDO().GetLong(LootAttribution.RagdollOwnerKey, 0L) : 0L);
      return saved;
    }

    internal static Saved EnterDestroy()
    {
      Saved saved = new Saved()
      {
        Valid = true,
        InDestroy = InDestroy,
        Prefab = Prefab,
        Path = Path,
        EarnedBy = EarnedBy
      };
      // Only InDestroy changes; prefab, path and earner stay as the enclosing scope set them.
      InDestroy = true;
      return saved;
    }

    internal static void Leave(Saved saved)
    {
      if (!saved.Valid)
        return;
      InDestroy = saved.InDestroy;
      // Null strings become empty, so readers can check Length without a null test.
      Prefab = saved.Prefab ?? "";
      Path = saved.Path ?? "";
      EarnedBy = saved.EarnedBy;
    }

    internal struct Saved
    {
      internal bool Valid;
      internal bool InDestroy;
      internal string Prefab;
      internal string Path;
      internal long EarnedBy;
    }
  }

  [HarmonyPatch(typeof(CharacterDrop), "OnDeath")]
  internal static class DeathContextPatch
  {
    private static void Prefix(CharacterDrop __instance, out MonsterContext.Saved __state)
    {
      __state = default;
      try
      {
        __state = MonsterContext.Enter(__instance.gameObject, "death");
      }
      catch (Exception ex)
      {
        Faults.Report("DeathContext", ex);
      }
    }

    private static void Finalizer(MonsterContext.Saved __state)
    {
      MonsterContext.Leave(__state);
    }
  }

  [HarmonyPatch(typeof(Ragdoll), "SpawnLoot")]
  internal static class RagdollContextPatch
  {
    private static void Prefix(Ragdoll __instance, out MonsterContext.Saved __state)
    {
      __state = default;
      try
      {
        // Inside DestroyNow the loot is labelled ragdoll; otherwise it is labelled instant.
        __state = MonsterContext.Enter(__instance.gameObject, MonsterContext.InDestroy ? "ragdoll" : "instant");
      }
      catch (Exception ex)
      {
        Faults.Report("RagdollContext", ex);
      }
    }

    private static void Finalizer(MonsterContext.Saved __state)
    {
      MonsterContext.Leave(__state);
    }
  }

  [HarmonyPatch(typeof(Ragdoll), "DestroyNow")]
  internal static class RagdollDestroyContextPatch
  {
    private static void Prefix(out MonsterContext.Saved __state)
    {
      __state = MonsterContext.EnterDestroy();
    }

    private static void Finalizer(MonsterContext.Saved __state)
    {
      MonsterContext.Leave(__state);
    }
  }
}
