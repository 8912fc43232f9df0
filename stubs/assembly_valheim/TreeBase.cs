// Stand-in for the game's TreeBase: a standing tree. A hit (at least m_minToolTier) takes its health (kept in its
// ZDO); when none is left the tree falls: its log (m_logPrefab) takes its place, its drop table
// (m_dropWhenDestroyed) is rolled and dropped at its foot, and the tree leaves the world.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TreeBase : MonoBehaviour, IDestructible
{
    public float m_health = 30f;
    public int m_minToolTier;
    public GameObject m_logPrefab;
    public DropTable m_dropWhenDestroyed = new DropTable();

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        Damageable.Register(m_nview, RPC_Damage);
    }

    public void Damage(HitData hit) => Damageable.Send(m_nview, hit, RPC_Damage);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit) => RPC_DamageWork(sender, hit);

    private void RPC_DamageWork(long sender, HitData hit)
    {
        if (!Damageable.Strike(m_nview, hit, m_minToolTier, m_health)) return;
        if (m_logPrefab) Instantiate(m_logPrefab, transform.position + Vector3.up, transform.rotation);
        List<GameObject> drops = m_dropWhenDestroyed.GetDropList();
        WorldDrops.Spawn(drops, transform.position + Vector3.up * 0.5f);
        WorldDrops.Remove(gameObject);
    }
}
