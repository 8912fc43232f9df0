using System;
using System.Collections.Generic;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Computer.AutoLootbag;

// Shows a map pin where each left bag was, for as long as it still has anything worth fetching in it.
internal static class LeftPins
{
  static readonly Dictionary<LeftBag, Minimap.PinData> pins = new();
  static Minimap? map;
  static long world;
  static int shown = -1;
  static float nextSync;
  static Sprite? picture;

  // Checked at most every two seconds, and the pins are only rebuilt when the revision changes.
  internal static void Sync(IReadOnlyList<LeftBag> left, int revision)
  {
    if (Time.unscaledTime < nextSync) return;
    // Set before the work, so a sync that throws still waits two seconds before trying again.
    nextSync = Time.unscaledTime + 2f;
    try
    {
      Minimap? minimap = Minimap.instance;
      ZNet? net = ZNet.instance;
      long uid = net ? net.GetWorldUID() : 0;
      if (minimap != map || uid != world)
      {
        // The map was rebuilt, or the character is another world's: the pins in the old map are gone.
        pins.Clear();
        map = minimap;
        world = uid;
        shown = -1;
      }
      // When there is no map, shown stays unchanged, so the revision is applied once a map
      // appears.
      if (!minimap || shown == revision) return;
      shown = revision;

      // Gone bags are gathered first, because removing from the dictionary while enumerating it
      // would throw.
      List<LeftBag> gone = [];
      foreach (KeyValuePair<LeftBag, Minimap.PinData> kept in pins)
      {
        // Matched by reference, so a bag that comes back as a new object gets a fresh pin.
        bool still = false;
        foreach (LeftBag bag in left)
          if (ReferenceEquals(bag, kept.Key)) { still = true; break; }
        if (!still) gone.Add(kept.Key);
      }
      foreach (LeftBag bag in gone)
      {
        minimap.RemovePin(pins[bag]);
        pins.Remove(bag);
      }

      // Bags left in another world get no pin here.
      foreach (LeftBag found in left)
        if (found.World == uid && !pins.ContainsKey(found))
        {
          Minimap.PinData pin = minimap.AddPin(new Vector3(found.X, found.Y, found.Z),
            Minimap.PinType.Icon3, "Loot bag", false, false, 0, new());
          // The mod's emblem tells these pins apart from other map markers.
          Sprite? icon = Picture();
          if (pin is not null && icon) pin.m_icon = icon;
          // A pin the map did not return is not recorded, so that bag is tried again at the next
          // revision.
          if (pin is not null) pins[found] = pin;
        }
    }
    catch (Exception error) { Faults.Report("LeftPins.Sync", error); }
  }

  // The emblem is turned into a sprite once and reused for every pin.
  static Sprite? Picture()
  {
    if (picture) return picture;
    Texture2D? image = BagGui.Emblem;
    if (!image) return null;
    picture = Sprite.Create(image, new(0, 0, image.width, image.height), new(0.5f, 0.5f));
    picture.name = "ComputerAutoLootbag_Pin";
    return picture;
  }
}

// Puts items on the ground in queue order, a limited number of stacks per frame.
internal static class Ground
{
  // Stacks instantiated per frame at most, so that a big pile cannot stall a frame.
  const int MaxStacksPerFrame = 100;

  sealed class Spill
  {
    public int Amount;
    public Vector3 At;
    public string Name = "";
  }

  static readonly Queue<Spill> waiting = new();
  static int frame = -1; // This frame's, so a drain that ends part way does not get more by starting again.
  static int used;

  internal static int Waiting => waiting.Count;

  internal static void Spawn(string name, int amount, Vector3 at)
  {
    if (amount <= 0) return;
    waiting.Enqueue(new() { Name = name, Amount = amount, At = at });
    Drain();
  }

  // What a frame's budget could not place waits for a later drain.
  internal static void Drain()
  {
    if (waiting.Count == 0 || !ZNetScene.instance) return;
    if (frame != Time.frameCount)
    {
      frame = Time.frameCount;
      used = 0;
    }
    while (waiting.Count > 0 && used < MaxStacksPerFrame)
    {
      Spill spill = waiting.Peek();
      spill.Amount -= Place(spill, MaxStacksPerFrame - used, out int stacks);
      used += stacks;
      // A spill with pieces left means the budget ran out; it stays at the head so queue order is
      // kept.
      if (spill.Amount > 0) break;
      waiting.Dequeue();
    }
  }

  /// <summary>
  /// Pending spills belong to the world that closed, so they are dropped and their total logged.
  /// </summary>
  internal static void NewConnection()
  {
    if (waiting.Count == 0) return;
    int lost = 0;
    foreach (Spill spill in waiting) lost += spill.Amount;
    Plugin.Log.LogWarning("Computer Auto Lootbag: the world closed while " + lost +
      " pieces waited to be put on the ground.");
    waiting.Clear();
  }

  // How much of the spill is dealt with: placed now, or given up when it cannot be placed at all.
  static int Place(Spill spill, int budget, out int stacks)
  {
    stacks = 0;
    try
    {
      ItemDrop? prefab = RareItems.Find(spill.Name);
      if (!prefab)
      {
        Plugin.Log.LogWarning("Computer Auto Lootbag: " + spill.Amount + " " + spill.Name +
          " could not be put on the ground (item unknown).");
        return spill.Amount;
      }
      // A spill far from the player lands at the player instead.
      Vector3 at = spill.At;
      Player? player = Player.m_localPlayer;
      if (player && Vector3.Distance(player.transform.position, at) > 60f) at = player.transform.position;
      // Floored at 1 so the stacking loop always advances, even if the item reports a stack size
      // of 0.
      int maxStack = Math.Max(1, prefab!.m_itemData.m_shared.m_maxStackSize);

      int placed = GrantRules.Spill(spill.Amount, maxStack, budget, out stacks);
      // For example, 250 pieces with a stack size of 100 become stacks of 100, 100 and 50.
      for (int remaining = placed; remaining > 0;)
      {
        int stack = Math.Min(remaining, maxStack);
        remaining -= stack;
        GameObject drop = UnityEngine.Object.Instantiate(prefab!.gameObject,
          at + UnityEngine.Random.insideUnitSphere * 0.4f + Vector3.up * 0.5f,
          Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0));
        // A drop without an ItemDrop component still counts as placed.
        if (drop.TryGetComponent(out ItemDrop component))
        {
          component.m_itemData.m_stack = stack;
          ItemDrop.OnCreateNew(component, false);
        }
      }
      return placed;
    }
    catch (Exception error)
    {
      // Reported and given up, so a pile that cannot be put down does not wait for ever.
      Faults.Report("Ground.Spawn", error);
      return spill.Amount;
    }
  }
}
