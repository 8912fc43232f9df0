// Stand-in for the game's MineRock: a rock mined whole. A hit (at least m_minToolTier) takes its health (kept in
// its ZDO) in RPC_Hit; when none is left its drop table (m_dropItems) is rolled and dropped where the hit landed,
// and the rock leaves the world.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class MineRock : MonoBehaviour, IDestructible
{
    public float m_health = 40f;
    public int m_minToolTier;
    public DropTable m_dropItems = new DropTable();

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        Damageable.Register(m_nview, RPC_Hit);
    }

    public void Damage(HitData hit) => Damageable.Send(m_nview, hit, RPC_Hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Hit(long sender, HitData hit) => RPC_HitWork(sender, hit);

    private void RPC_HitWork(long sender, HitData hit)
    {
        if (!Damageable.Strike(m_nview, hit, m_minToolTier, m_health)) return;
        Vector3 at = hit.m_point != Vector3.zero ? hit.m_point : transform.position + Vector3.up * 0.5f;
        List<GameObject> drops = m_dropItems.GetDropList();
        WorldDrops.Spawn(drops, at);
        WorldDrops.Remove(gameObject);
    }
}
