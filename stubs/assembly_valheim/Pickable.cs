// Stand-in for the game's Pickable: a plant (or a loose stone) that can be picked. Using it asks the game that owns
// it to pick it (RPC_Pick, with the picker's session as sender): it drops m_amount of its item (Drop) and whatever
// its extra drop table rolls, and stays picked until it grows back after m_respawnTimeMinutes (0: never).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Pickable : MonoBehaviour, Interactable
{
    private static readonly int s_pickedTime = "picked_time".GetStableHashCode();

    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public DropTable m_extraDrops = new DropTable();
    public float m_respawnTimeMinutes;
    public float m_spawnOffset = 0.5f;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview && m_nview.IsValid()) m_nview.Register("RPC_Pick", RPC_Pick);
    }

    private void Update()
    {
        if (m_respawnTimeMinutes <= 0f || !m_nview || !m_nview.IsValid() || !m_nview.IsOwner() || !GetPicked()) return;
        if (Time.time - m_nview.GetZDO().GetFloat(s_pickedTime, 0f) >= m_respawnTimeMinutes * 60f) SetPicked(false);
    }

    public bool GetPicked() => m_nview && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_picked, false);

    private void SetPicked(bool picked)
    {
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_picked, picked);
        if (picked) zdo.Set(s_pickedTime, Time.time);
    }

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !m_nview || !m_nview.IsValid() || GetPicked()) return false;
        if (m_nview.IsOwner()) RPC_Pick(ZDOMan.GetSessionID());
        else m_nview.InvokeRPC("RPC_Pick");
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Pick(long sender) => RPC_PickWork(sender);

    private void RPC_PickWork(long sender)
    {
        if (!m_nview.IsOwner() || GetPicked()) return;
        SetPicked(true);
        int offset = 0;
        if (m_itemPrefab && m_amount > 0) Drop(m_itemPrefab, offset++, m_amount);
        var extra = new List<GameObject>();
        var counts = new Dictionary<GameObject, int>();
        foreach (GameObject prefab in m_extraDrops.GetDropList())
        {
            if (!prefab) continue;
            if (!counts.ContainsKey(prefab))
            {
                extra.Add(prefab);
                counts[prefab] = 0;
            }
            counts[prefab]++;
        }
        foreach (GameObject prefab in extra) Drop(prefab, offset++, counts[prefab]);
        if (m_respawnTimeMinutes <= 0f) WorldDrops.Remove(gameObject);
    }

    // Drops stack pieces of the prefab beside the plant, each drop (offset) a little further along.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Drop(GameObject prefab, int offset, int stack) => DropWork(prefab, offset, stack);

    private void DropWork(GameObject prefab, int offset, int stack)
    {
        Vector3 at = transform.position + Vector3.up * m_spawnOffset + Vector3.right * (0.3f * offset);
        if (prefab.TryGetComponent(out ItemDrop _)) ItemDrop.DropItem(prefab, stack, at);
        else WorldDrops.Spawn(prefab, stack, at);
    }
}
