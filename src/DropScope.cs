using HarmonyLib;
namespace Computer.AutoLootbag
{
  /// <summary>
  /// A static scope set around a game call that rolls a drop table, and read by Rolled. Scopes
  /// nest: Enter hands back the previous values and Leave puts them back.
  /// </summary>
  internal static class DropScope
  {
    internal static bool Active;
    internal static LootSource Source;
    internal static UnityEngine.Vector3 At;
    internal static HitData Hit;
    internal static long EarnedBy;
    private static readonly System.Collections.Generic.List<UnityEngine.GameObject> prefabs = new System.Collections.Generic.List<UnityEngine.GameObject>();
    private static readonly System.Collections.Generic.List<int> counts = new System.Collections.Generic.List<int>();
    private static readonly System.Collections.Generic.List<UnityEngine.GameObject> converted = new System.Collections.Generic.List<UnityEngine.GameObject>();

    /// <summary>
    /// A non-null convert makes Rolled run each item through the game's drop conversion for that
    /// hit before counting.
    /// </summary>
    internal static DropScope.Saved Enter(LootSource source, UnityEngine.Vector3 at, HitData convert, bool on, long earnedBy = 0)
    {
      DropScope.Saved saved = new DropScope.Saved()
      {
        Valid = true,
        Active = DropScope.Active,
        Source = DropScope.Source,
        At = DropScope.At,
        Hit = DropScope.Hit,
        EarnedBy = DropScope.EarnedBy
      };
      // Inactive when the caller turns it off or the mod is disabled, and then Rolled leaves the
      // list alone.
      DropScope.Active = on && Plugin.Enabled.Value;
      DropScope.Source = source;
      DropScope.At = at;
      DropScope.Hit = convert;
      DropScope.EarnedBy = earnedBy;
      return saved;
    }

    internal static void Leave(DropScope.Saved saved)
    {
      // A default Saved, left when Enter threw inside a prefix, restores nothing.
      if (!saved.Valid)
        return;
      DropScope.Active = saved.Active;
      DropScope.Source = saved.Source;
      DropScope.At = saved.At;
      DropScope.Hit = saved.Hit;
      DropScope.EarnedBy = saved.EarnedBy;
    }

    internal static void Rolled(System.Collections.Generic.List<UnityEngine.GameObject> list)
    {
      if (!DropScope.Active || list == null || list.Count == 0)
        return;
      DropScope.prefabs.Clear();
      DropScope.counts.Clear();
      DropScope.converted.Clear();
      // converted stays index-aligned with list, null entries included, so the removal loop can
      // match entries by position.
      for (int index = 0; index < list.Count; ++index)
      {
        UnityEngine.GameObject gameObject = list[index];
        int amount = 1;
        ItemDrop component;
        if (gameObject != null && DropScope.Hit != null && Game.instance != null && gameObject.TryGetComponent<ItemDrop>(out component))
          gameObject = Game.instance.CheckDropConversion(DropScope.Hit, component, gameObject, ref amount);
        DropScope.converted.Add(gameObject);
        if (gameObject != null)
        {
          // Entries of the same prefab merge into one count, so three entries of amount 1 are
          // taken as one stack of 3.
          int existing = DropScope.prefabs.IndexOf(gameObject);
          if (existing < 0)
          {
            DropScope.prefabs.Add(gameObject);
            DropScope.counts.Add(amount);
          }
          else
            DropScope.counts[existing] += amount;
        }
      }
      LootEvent lootEvent = new LootEvent(DropScope.At, DropScope.Source, DropScope.EarnedBy);
      for (int index = 0; index < DropScope.prefabs.Count; ++index)
      {
        if (lootEvent.Take(DropScope.prefabs[index], DropScope.counts[index]))
        {
          // The loop walks backwards so RemoveAt does not shift entries not yet visited. It
          // removes from both lists to keep them aligned.
          for (int listIndex = list.Count - 1; listIndex >= 0; --listIndex)
          {
            if (DropScope.converted[listIndex] == DropScope.prefabs[index])
            {
              list.RemoveAt(listIndex);
              DropScope.converted.RemoveAt(listIndex);
            }
          }
        }
      }
      // Committed once, after every prefab has been offered.
      lootEvent.Commit();
    }

    internal struct Saved
    {
      internal bool Valid;
      internal bool Active;
      internal LootSource Source;
      internal UnityEngine.Vector3 At;
      internal HitData Hit;
      internal long EarnedBy;
    }
  }
}
