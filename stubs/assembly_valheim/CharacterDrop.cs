// Stand-in for the game's CharacterDrop: a creature's loot list. When the creature dies (OnDeath, told through
// Character.m_onDeath) it rolls the list (GenerateDropList): each entry drops with its chance, between its least
// and most pieces; a one-per-player entry drops one piece for each player in the world. DropItems then puts what
// is in the list on the ground around the body. A creature that leaves a body has its drops turned off here: the
// body (Ragdoll) rolls the list at death and drops it when it goes.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_onePerPlayer;
    }

    public List<Drop> m_drops = new List<Drop>();
    public Vector3 m_spawnOffset = Vector3.zero;

    private Character m_character;
    private bool m_dropsEnabled = true;

    private void Awake()
    {
        m_character = GetComponent<Character>();
        if (m_character) m_character.m_onDeath += OnDeath;
    }

    public void SetDropsEnabled(bool enabled) => m_dropsEnabled = enabled;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDeath() => OnDeathWork();

    private void OnDeathWork()
    {
        if (!m_dropsEnabled) return;
        List<KeyValuePair<GameObject, int>> drops = GenerateDropList();
        Vector3 centerPos = transform.position + m_spawnOffset + Vector3.up * 0.75f;
        DropItems(drops, centerPos, 0.5f, false);
    }

    // The rolled loot: each entry's prefab with the pieces that drop.
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var result = new List<KeyValuePair<GameObject, int>>();
        int players = Math.Max(1, Player.GetAllPlayers().Count);
        foreach (Drop drop in m_drops)
        {
            if (drop == null || !drop.m_prefab) continue;
            if (UnityEngine.Random.value > drop.m_chance) continue;
            int amount = drop.m_onePerPlayer
                ? players
                : UnityEngine.Random.Range(drop.m_amountMin, Math.Max(drop.m_amountMin, drop.m_amountMax) + 1);
            if (amount > 0) result.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
        }
        return result;
    }

    // Puts the loot on the ground, spread over dropArea around centerPos. cheated: the kill was not earned
    // (the items are marked so).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea, bool cheated) =>
        DropItemsWork(drops, centerPos, dropArea, cheated);

    private static void DropItemsWork(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea, bool cheated)
    {
        if (drops == null) return;
        foreach (KeyValuePair<GameObject, int> drop in drops)
        {
            if (!drop.Key || drop.Value <= 0) continue;
            Vector2 spread = UnityEngine.Random.insideUnitCircle * dropArea;
            Vector3 at = centerPos + new Vector3(spread.x, 0f, spread.y);
            foreach (ItemDrop item in ItemDrop.DropItem(drop.Key, drop.Value, at))
            {
                if (!cheated) continue;
                item.m_itemData.m_cheated = true;
                item.Save();
            }
        }
    }
}
