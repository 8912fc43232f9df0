// Stand-in for the game's Character: a creature (or a player) with health. A hit goes through Damage to the game
// that owns the creature, whose RPC_Damage remembers it as the last hit (m_lastHit) and takes the health; at none
// left the creature dies (OnDeath): it leaves its body (a Ragdoll) if it has one, tells whoever listens on
// m_onDeath (its CharacterDrop drops the loot there), and is removed from the world.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour, IDestructible
{
    public string m_name = "";
    public bool m_boss;
    public float m_health = 10f;
    // The body left behind at death (a prefab with a Ragdoll), or none.
    public GameObject m_ragdoll;

    // Who listens for the death (the creature's CharacterDrop).
    [NonSerialized]
    public Action m_onDeath;

    protected ZNetView m_nview;
    private HitData m_lastHit;
    private bool m_dead;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview && m_nview.IsValid())
        {
            m_nview.Register<ZPackage>("RPC_Damage", (sender, pkg) => RPC_Damage(sender, HitData.Unpack(pkg)));
            if (m_nview.IsOwner() && m_nview.GetZDO().GetFloat(ZDOVars.s_health, -1f) < 0f)
                m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        }
    }

    public ZDOID GetZDOID() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;

    public float GetHealth() =>
        m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) : m_health;

    public void SetHealth(float health)
    {
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner())
            m_nview.GetZDO().Set(ZDOVars.s_health, Mathf.Max(0f, health));
    }

    public bool IsDead() =>
        m_dead || (m_nview && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_dead, false));

    protected void SetDead(bool dead)
    {
        m_dead = dead;
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_dead, dead);
    }

    // Strikes the creature: the game that owns it takes the hit.
    public void Damage(HitData hit)
    {
        if (hit == null || !m_nview || !m_nview.IsValid() || IsDead()) return;
        if (m_nview.IsOwner()) RPC_Damage(ZDOMan.GetSessionID(), hit);
        else m_nview.InvokeRPC("RPC_Damage", hit.Pack());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (!m_nview.IsOwner() || IsDead()) return;
        m_lastHit = hit;
        float health = GetHealth() - hit.GetTotalDamage();
        SetHealth(health);
        if (health <= 0f) OnDeath();
    }

    // A message for this character's player; a creature has nobody to tell.
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool showOnce = false)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDeath()
    {
        SetDead(true);
        CharacterDrop drop = GetComponent<CharacterDrop>();
        if (m_ragdoll)
        {
            GameObject body = Instantiate(m_ragdoll, transform.position, transform.rotation);
            Ragdoll ragdoll = body.GetComponent<Ragdoll>();
            if (ragdoll)
            {
                // The body carries the loot now and drops it when it goes.
                if (drop) drop.SetDropsEnabled(false);
                ragdoll.Setup(Vector3.zero, drop);
            }
        }
        m_onDeath?.Invoke();
        if (ZNetScene.instance) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }
}
