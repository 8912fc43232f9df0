// Stand-in for the game's HitData: one blow struck at a world object. It carries how hard it hits, the tool tier
// of what struck it, where it landed and who struck it (the attacker's ZDOID, so the owner of the struck object can
// find the attacker in its own game). A hit travels to the struck object's owner packed in a ZPackage.
using UnityEngine;

public class HitData
{
    public float m_damage = 1f;
    public int m_toolTier;
    public Vector3 m_point;
    public Vector3 m_dir;
    public ZDOID m_attacker = ZDOID.None;

    public HitData()
    {
    }

    public HitData(float damage)
    {
        m_damage = damage;
    }

    public float GetTotalDamage() => m_damage;

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker ? attacker.GetZDOID() : ZDOID.None;
    }

    // The character that struck, if it is still in this game's world.
    public Character GetAttacker()
    {
        if (m_attacker.IsNone() || !ZNetScene.instance) return null;
        GameObject go = ZNetScene.instance.FindInstance(m_attacker);
        return go ? go.GetComponent<Character>() : null;
    }

    public void Serialize(ZPackage pkg)
    {
        pkg.Write(m_damage);
        pkg.Write(m_toolTier);
        pkg.Write(m_point);
        pkg.Write(m_dir);
        pkg.Write(m_attacker);
    }

    public void Deserialize(ZPackage pkg)
    {
        m_damage = pkg.ReadSingle();
        m_toolTier = pkg.ReadInt();
        m_point = pkg.ReadVector3();
        m_dir = pkg.ReadVector3();
        m_attacker = pkg.ReadZDOID();
    }

    public ZPackage Pack()
    {
        var pkg = new ZPackage();
        Serialize(pkg);
        return pkg;
    }

    public static HitData Unpack(ZPackage pkg)
    {
        var hit = new HitData();
        hit.Deserialize(pkg);
        return hit;
    }
}
