// Stand-in for the game's Destructible: a world object that breaks (a small rock, a stump, a bush, a built piece).
// A hit (at least m_minToolTier) takes its health in RPC_Damage; when none is left it breaks (Destroy): what it
// turns into (m_spawnWhenDestroyed, often a single item) is placed where it stood, whoever listens on m_onDestroyed
// (its DropOnDestroyed) drops its loot, and it leaves the world.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Destructible : MonoBehaviour, IDestructible
{
    public DestructibleType m_destructibleType = DestructibleType.Default;
    public float m_health = 10f;
    public int m_minToolTier;
    public GameObject m_spawnWhenDestroyed;

    [NonSerialized]
    public Action m_onDestroyed;

    private ZNetView m_nview;
    private bool m_destroyed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        Damageable.Register(m_nview, RPC_Damage);
    }

    public void Damage(HitData hit) => Damageable.Send(m_nview, hit, RPC_Damage);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (!m_destroyed && Damageable.Strike(m_nview, hit, m_minToolTier, m_health)) Destroy(hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(HitData hit = null)
    {
        if (m_destroyed) return;
        m_destroyed = true;
        if (m_spawnWhenDestroyed)
        {
            GameObject spawned = Instantiate(m_spawnWhenDestroyed, transform.position + Vector3.up * 0.3f, transform.rotation);
            ItemDrop.OnCreateNew(spawned);
        }
        m_onDestroyed?.Invoke();
        WorldDrops.Remove(gameObject);
    }
}
