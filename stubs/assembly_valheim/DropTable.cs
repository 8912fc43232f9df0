// Stand-in for the game's DropTable: what a tree, a rock, a bush or a plant may drop. A roll (GetDropList) first
// decides with m_dropChance whether anything drops, then picks between m_dropMin and m_dropMax entries, each by
// weight (at most once each with m_oneOfEach), and lists each piece of each picked entry once: a stack of 3 Wood
// is Wood three times in the list.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class DropTable
{
    [Serializable]
    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;

        public DropData(GameObject item, int stackMin, int stackMax, float weight = 1f)
        {
            m_item = item;
            m_stackMin = stackMin;
            m_stackMax = stackMax;
            m_weight = weight;
        }
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1f;
    public bool m_oneOfEach;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<GameObject> GetDropList() => GetDropListWork();

    private List<GameObject> GetDropListWork()
    {
        if (UnityEngine.Random.value > m_dropChance) return new List<GameObject>();
        int amount = UnityEngine.Random.Range(m_dropMin, m_dropMax + 1);
        return GetDropList(amount);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<GameObject> GetDropList(int amount)
    {
        var result = new List<GameObject>();
        var candidates = new List<DropData>(m_drops);
        for (int i = 0; i < amount && candidates.Count > 0; i++)
        {
            int index = PickByWeight(candidates);
            DropData drop = candidates[index];
            if (m_oneOfEach) candidates.RemoveAt(index);
            if (!drop.m_item) continue;
            int stack = UnityEngine.Random.Range(Math.Max(0, drop.m_stackMin), Math.Max(drop.m_stackMin, drop.m_stackMax) + 1);
            for (int n = 0; n < stack; n++) result.Add(drop.m_item);
        }
        return result;
    }

    private static int PickByWeight(List<DropData> drops)
    {
        float total = 0f;
        foreach (DropData drop in drops) total += Mathf.Max(0f, drop.m_weight);
        if (total <= 0f) return UnityEngine.Random.Range(0, drops.Count);
        float roll = UnityEngine.Random.Range(0f, total);
        for (int i = 0; i < drops.Count; i++)
        {
            roll -= Mathf.Max(0f, drops[i].m_weight);
            if (roll <= 0f) return i;
        }
        return drops.Count - 1;
    }
}
