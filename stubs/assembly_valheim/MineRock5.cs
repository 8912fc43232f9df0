// Stand-in for the game's MineRock5: a large deposit made of several parts (areas), each with health of its own
// (kept in the ZDO). A hit strikes the standing part nearest to where it landed (DamageArea); a part that breaks
// rolls the drop table (m_dropItems) and drops it at the part; the deposit leaves the world with its last part.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class MineRock5 : MonoBehaviour, IDestructible
{
    public float m_health = 30f;
    public int m_minToolTier;
    public int m_areaCount = 3;
    public float m_areaSpread = 1.5f;
    public DropTable m_dropItems = new DropTable();

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        Damageable.Register(m_nview, RPC_Damage);
    }

    // Where part index stands: side by side along the deposit.
    public Vector3 GetAreaPosition(int index) =>
        transform.position + transform.right * ((index - (m_areaCount - 1) * 0.5f) * m_areaSpread) + Vector3.up * 0.5f;

    public float GetAreaHealth(int index) =>
        m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetFloat("health" + index, m_health) : m_health;

    public int StandingAreas()
    {
        int standing = 0;
        for (int i = 0; i < m_areaCount; i++)
            if (GetAreaHealth(i) > 0f) standing++;
        return standing;
    }

    public void Damage(HitData hit) => Damageable.Send(m_nview, hit, RPC_Damage);

    private void RPC_Damage(long sender, HitData hit)
    {
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner() || hit == null) return;
        int nearest = -1;
        float best = float.MaxValue;
        for (int i = 0; i < m_areaCount; i++)
        {
            if (GetAreaHealth(i) <= 0f) continue;
            float distance = (GetAreaPosition(i) - hit.m_point).sqrMagnitude;
            if (distance < best)
            {
                best = distance;
                nearest = i;
            }
        }
        if (nearest >= 0) DamageArea(nearest, hit);
    }

    // True when the part broke.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool DamageArea(int hitAreaIndex, HitData hit) => DamageAreaWork(hitAreaIndex, hit);

    private bool DamageAreaWork(int hitAreaIndex, HitData hit)
    {
        if (hitAreaIndex < 0 || hitAreaIndex >= m_areaCount || hit.m_toolTier < m_minToolTier) return false;
        float health = GetAreaHealth(hitAreaIndex);
        if (health <= 0f) return false;
        health -= hit.GetTotalDamage();
        m_nview.GetZDO().Set("health" + hitAreaIndex, health);
        if (health > 0f) return false;
        List<GameObject> drops = m_dropItems.GetDropList();
        WorldDrops.Spawn(drops, GetAreaPosition(hitAreaIndex));
        if (StandingAreas() == 0) WorldDrops.Remove(gameObject);
        return true;
    }
}
