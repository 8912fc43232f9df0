/*
 * Decides who can receive loot. Near collects the living players who can take items, then lets
 * LootRules.Sharers choose among them by squared ground distance. The local player qualifies when
 * the bag is in use and ready; a remote player qualifies when their ZDO flag is 3 and their owner
 * peer is reachable. PrivateOwner and Earner read each player's do-not-share choice, from the
 * local config or from a remote player's ZDO. The remaining methods read boss-drop settings from
 * the com.computer.qol plugin's config when that plugin is loaded, and use fallbacks otherwise.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
namespace Computer.AutoLootbag
{
  internal static class LootSplit
  {
    /// <summary>
    /// Reused between calls to Near; the returned list is always new, so callers may keep it.
    /// </summary>
    private static readonly List<Receiver> counted = new List<Receiver>();
    private static readonly List<float> distances = new List<float>();
    private static string leftAloneFrom;
    private static HashSet<string> leftAlone = new HashSet<string>(StringComparer.Ordinal);
    internal static List<Receiver> Near(Vector3 at, float range, out bool nearestOnly)
    {
      counted.Clear();
      distances.Clear();
      foreach (Player allPlayer in Player.GetAllPlayers())
      {
        if (allPlayer != null && !allPlayer.IsDead())
        {
          long playerId = allPlayer.GetPlayerID();
          // Players without an id are skipped.
          if (playerId != 0L)
          {
            Receiver receiver = null;
            if (allPlayer == Player.m_localPlayer)
            {
              if (Plugin.UseBag.Value && BagStore.Ready)
                receiver = new Receiver()
                {
                  Id = playerId,
                  Local = true
                };
            }
            else
            {
              ZNetView component;
              if (allPlayer.TryGetComponent<ZNetView>(out component) && component.IsValid())
              {
                ZDO zdo = component.GetZDO();
                long peer = zdo != null && zdo.GetInt(LootNet.FlagKey, 0) == 3 ? zdo.GetOwner() : 0L;
                // A remote player whose owner is this session is skipped.
                if (peer != 0L && peer != ZDOMan.GetSessionID() && LootNet.Reachable(peer))
                  receiver = new Receiver()
                  {
                    Id = playerId,
                    Peer = peer
                  };
              }
            }
            if (receiver != null)
            {
              Vector3 position = allPlayer.transform.position;
              float dx = position.x - at.x;
              float dz = position.z - at.z;
              counted.Add(receiver);
              // The distance is squared and uses x and z only, so height is ignored.
              distances.Add(dx * dx + dz * dz);
            }
          }
        }
      }
      List<Receiver> newReceivers = new List<Receiver>();
      foreach (int sharerIndex in LootRules.Sharers(distances, range, out nearestOnly))
        newReceivers.Add(counted[sharerIndex]);
      // Sorting by Id gives the same order for the same set of players, whatever order the game
      // listed them in.
      newReceivers.Sort((a, b) => a.Id.CompareTo(b.Id));
      return newReceivers;
    }
    /// <summary>
    /// Builds a log label of the player's name followed by (keeps) or (shares); any exception
    /// yields "unknown" instead of propagating.
    /// </summary>
    internal static string Earner(long id)
    {
      try
      {
        if (id == 0L)
          return "none";
        Player player = Player.GetPlayer(id);
        if (player == null)
          return "unknown player";
        bool isLocal = player == Player.m_localPlayer;
        ZNetView component = player.GetComponent<ZNetView>();
        bool noShare = isLocal ? Plugin.DoNotShare.Value : component != null && component.IsValid() && component.GetZDO().GetBool(LootNet.DoNotShareKey, false);
        return player.GetPlayerName() + (noShare ? " (keeps)" : " (shares)");
      }
      catch (Exception)
      {
        return "unknown";
      }
    }
    /// <summary>
    /// True means the loot is private to this player. receiver is then set only if they can take it
    /// now; it stays null when they are dead, have no ready bag or cannot be reached, so the caller
    /// sees claimed loot with nobody to hand it to.
    /// </summary>
    internal static bool PrivateOwner(long id, out Receiver receiver)
    {
      receiver = null;
      if (id == 0L)
        return false;
      Player player = Player.GetPlayer(id);
      if (player == null)
        return false;
      bool isLocal = player == Player.m_localPlayer;
      ZNetView component = player.GetComponent<ZNetView>();
      bool noShare = isLocal ? Plugin.DoNotShare.Value : component != null && component.IsValid() && component.GetZDO().GetBool(LootNet.DoNotShareKey, false);
      if (!LootRules.PrivateLoot(id, noShare, false))
        return false;
      if (player.IsDead())
        return true;
      if (isLocal)
      {
        if (BagStore.Ready && Plugin.UseBag.Value)
          receiver = new Receiver()
          {
            Id = id,
            Local = true
          };
      }
      else if (component != null && component.IsValid() && component.GetZDO().GetInt(LootNet.FlagKey, 0) == 3 && component.GetZDO().GetOwner() != 0L && LootNet.Reachable(component.GetZDO().GetOwner()))
        receiver = new Receiver()
        {
          Id = id,
          Peer = component.GetZDO().GetOwner()
        };
      return true;
    }
    internal static float KeyRange()
    {
      try
      {
        ConfigFile configFile = QolConfig();
        ConfigEntry<float> configEntry;
        if (configFile != null && configFile.TryGetEntry<float>("Boss drops", "Boss key items player range", out configEntry))
          return configEntry.Value;
      }
      catch (Exception ex)
      {
        Faults.Report("LootSplit.KeyRange", ex);
      }
      // Without the other plugin or its entry, this falls back to ShareRange but never goes below
      // 100: 40 gives 100, and 150 gives 150.
      return Mathf.Max(100f, Plugin.ShareRange.Value);
    }
    internal static bool KeyLeftAlone(string name)
    {
      // Used when the other plugin or its entry is absent.
      string s = "DragonTear";
      try
      {
        ConfigFile configFile = QolConfig();
        ConfigEntry<string> configEntry;
        if (configFile != null && configFile.TryGetEntry<string>("Boss drops", "Boss key items left alone", out configEntry))
          s = configEntry.Value ?? "";
      }
      catch (Exception ex)
      {
        Faults.Report("LootSplit.KeyLeftAlone", ex);
      }
      // The parsed name set is cached by its raw string and rebuilt only when the text changes; a
      // null entry counts as empty.
      if (!string.Equals(s, leftAloneFrom, StringComparison.Ordinal))
      {
        leftAloneFrom = s;
        leftAlone = LootRules.Names(s);
      }
      return leftAlone.Contains(name);
    }
    internal static bool TrophiesPerPlayer()
    {
      try
      {
        ConfigFile configFile = QolConfig();
        ConfigEntry<bool> configEntry;
        if (configFile != null && configFile.TryGetEntry<bool>("Boss drops", "Boss trophies one per player nearby", out configEntry))
          return configEntry.Value;
      }
      catch (Exception ex)
      {
        Faults.Report("LootSplit.TrophiesPerPlayer", ex);
      }
      // Off when the other plugin or its entry is absent.
      return false;
    }
    private static ConfigFile QolConfig()
    {
      PluginInfo pluginInfo;
      // Null when the plugin is not loaded or has no instance.
      return !Chainloader.PluginInfos.TryGetValue("com.computer.qol", out pluginInfo) || pluginInfo.Instance == null ? null : pluginInfo.Instance.Config;
    }
  }
}
