// Stand-in for the game's Ragdoll: the body a creature leaves. Setup rolls the creature's loot at death and keeps
// it in the body's ZDO; after m_ttl seconds the game that owns the body removes it (DestroyNow) and the loot
// drops where it lay (SpawnLoot).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    private static readonly int s_dropCount = "drops".GetStableHashCode();

    public float m_ttl = 8f;
    public Vector3 m_lootOffset = Vector3.up * 0.75f;

    private ZNetView m_nview;
    private float m_destroyAt = -1f;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_destroyAt = Time.time + m_ttl;
    }

    private void Update()
    {
        if (m_destroyAt >= 0f && Time.time >= m_destroyAt && m_nview && m_nview.IsValid() && m_nview.IsOwner())
        {
            m_destroyAt = -1f;
            DestroyNow();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Vector3 velocity, CharacterDrop characterDrop) => SetupWork(velocity, characterDrop);

    private void SetupWork(Vector3 velocity, CharacterDrop characterDrop)
    {
        // This stub moves the body by a tenth of the velocity, unlike the game's Ragdoll, which
        // gives that velocity to the body's rigidbodies.
        transform.position += velocity * 0.1f;
        m_destroyAt = Time.time + m_ttl;
        if (!characterDrop || !m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        List<KeyValuePair<GameObject, int>> drops = characterDrop.GenerateDropList();
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(s_dropCount, drops.Count);
        for (int i = 0; i < drops.Count; i++)
        {
            zdo.Set("drop_hash" + i, drops[i].Key.name.GetStableHashCode());
            zdo.Set("drop_amount" + i, drops[i].Value);
        }
    }

    // The body goes now, and its loot drops.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DestroyNow()
    {
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        SpawnLoot(transform.position + m_lootOffset);
        WorldDrops.Remove(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpawnLoot(Vector3 center) => SpawnLootWork(center);

    private void SpawnLootWork(Vector3 center)
    {
        ZDO zdo = m_nview.GetZDO();
        int count = zdo.GetInt(s_dropCount, 0);
        if (count <= 0) return;
        var drops = new List<KeyValuePair<GameObject, int>>();
        for (int i = 0; i < count; i++)
        {
            int hash = zdo.GetInt("drop_hash" + i, 0);
            int amount = zdo.GetInt("drop_amount" + i, 0);
            GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(hash) : null;
            if (!prefab && ZNetScene.instance) prefab = ZNetScene.instance.GetPrefab(hash);
            if (prefab && amount > 0) drops.Add(new KeyValuePair<GameObject, int>(prefab, amount));
        }
        zdo.Set(s_dropCount, 0);
        CharacterDrop.DropItems(drops, center, 0.75f, false);
    }
}
