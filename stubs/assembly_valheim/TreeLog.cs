// Stand-in for the game's TreeLog: a felled log. A hit takes its health; when none is left it breaks (Destroy):
// its drop table is rolled, each piece run through the game's drop conversion for that hit, the result dropped
// where it lay, any smaller logs (m_subLogPrefab) take its place, and it leaves the world.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TreeLog : MonoBehaviour, IDestructible
{
    public float m_health = 20f;
    public int m_minToolTier;
    public DropTable m_dropWhenDestroyed = new DropTable();
    public GameObject m_subLogPrefab;
    public int m_subLogCount;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        Damageable.Register(m_nview, RPC_Damage);
    }

    public void Damage(HitData hit) => Damageable.Send(m_nview, hit, RPC_Damage);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (Damageable.Strike(m_nview, hit, m_minToolTier, m_health)) Destroy(hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Destroy(HitData hitData) => DestroyWork(hitData);

    private void DestroyWork(HitData hitData)
    {
        Vector3 at = transform.position + Vector3.up * 0.5f;
        var dropped = new List<GameObject>();
        foreach (GameObject prefab in m_dropWhenDestroyed.GetDropList())
        {
            int amount = 1;
            GameObject result = prefab;
            if (Game.instance && prefab && prefab.TryGetComponent(out ItemDrop item))
                result = Game.instance.CheckDropConversion(hitData, item, prefab, ref amount);
            for (int i = 0; i < amount; i++) dropped.Add(result);
        }
        WorldDrops.Spawn(dropped, at);
        if (m_subLogPrefab)
            for (int i = 0; i < m_subLogCount; i++)
                Instantiate(m_subLogPrefab, transform.position + new Vector3(i * 2f - m_subLogCount + 1f, 0f, 0f), transform.rotation);
        WorldDrops.Remove(gameObject);
    }
}
