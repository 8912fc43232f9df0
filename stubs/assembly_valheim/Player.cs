// Stand-in for the game's Player: a player's character. Its id and name live in its ZDO (s_playerID,
// s_playerName), so the other game's copy of it knows them too. Save and Load write and read the character's
// custom data (m_customData) and its inventory through a ZPackage. A dying player leaves a tombstone that holds
// what the inventory held, and stays in the world, dead, until it respawns.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public float m_maxInteractDistance = 5f;
    // The tombstone prefab a dying player leaves (a TombStone with a Container).
    public GameObject m_tombstone;

    // Text the game and mods keep with the character, saved with it.
    [NonSerialized]
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    private float m_teleportUntil = -1f;

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    private void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    private void Update()
    {
        if (m_teleportUntil >= 0f && Time.time >= m_teleportUntil) m_teleportUntil = -1f;
    }

    public static List<Player> GetAllPlayers() => s_players;

    public static Player GetPlayer(long playerID)
    {
        foreach (Player player in s_players)
            if (player && player.GetPlayerID() == playerID) return player;
        return null;
    }

    public void SetLocalPlayer() => m_localPlayer = this;

    public long GetPlayerID() =>
        m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_playerID, 0L) : 0L;

    public string GetPlayerName() =>
        m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_playerName, "") : "";

    // The profile's id and name, written into the character's ZDO by the game that owns it.
    public void SetPlayerID(long playerID, string name)
    {
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        m_nview.GetZDO().Set(ZDOVars.s_playerID, playerID);
        m_nview.GetZDO().Set(ZDOVars.s_playerName, name ?? "");
    }

    public bool IsTeleporting() => m_teleportUntil >= 0f;

    // Set while the player watches a cutscene (the stand-in world has none to start).
    public bool m_inCutscene;
    public bool InCutscene() => m_inCutscene;

    // Moves the player; for a short while it counts as teleporting.
    public void TeleportTo(Vector3 position, float seconds = 1f)
    {
        transform.position = position;
        m_teleportUntil = Time.time + Mathf.Max(0f, seconds);
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool showOnce = false)
    {
        if (this != m_localPlayer || !MessageHud.instance) return;
        MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        pkg.Write(1);
        pkg.Write(m_customData.Count);
        foreach (KeyValuePair<string, string> entry in m_customData)
        {
            pkg.Write(entry.Key);
            pkg.Write(entry.Value ?? "");
        }
        m_inventory.Save(pkg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        int version = pkg.ReadInt();
        if (version != 1) throw new InvalidOperationException("Unknown character save version " + version);
        m_customData.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            string key = pkg.ReadString();
            m_customData[key] = pkg.ReadString();
        }
        m_inventory.Load(pkg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnDeath()
    {
        SetDead(true);
        CreateTombStone();
        m_onDeath?.Invoke();
        Message(MessageHud.MessageType.Center, "You died");
    }

    // The inventory goes into a tombstone where the player fell; nothing is left when it was empty.
    private void CreateTombStone()
    {
        if (!m_tombstone || m_inventory.NrOfItems() == 0) return;
        GameObject go = Instantiate(m_tombstone, transform.position, transform.rotation);
        Container container = go.GetComponent<Container>();
        TombStone stone = go.GetComponent<TombStone>();
        if (container) container.GetInventory().MoveAll(m_inventory);
        if (stone) stone.Setup(GetPlayerName(), GetPlayerID());
    }

    // Back at the given point, alive and at full health.
    public void Respawn(Vector3 point)
    {
        SetDead(false);
        SetHealth(m_health);
        transform.position = point;
    }
}
