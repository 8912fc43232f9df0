// Part of the game stand-in: how a struck world object hands a hit to the game that owns it. The owner runs the
// object's damage call at once; another game sends it there as a routed call on the object ("RPC_Damage", the
// hit packed in a ZPackage), which the object registered when it woke. Strike takes a hit off the health an object
// keeps in its ZDO.
using System;

internal static class Damageable
{
    internal static void Register(ZNetView view, Action<long, HitData> damage)
    {
        if (view && view.IsValid())
            view.Register<ZPackage>("RPC_Damage", (sender, pkg) => damage(sender, HitData.Unpack(pkg)));
    }

    internal static void Send(ZNetView view, HitData hit, Action<long, HitData> damage)
    {
        if (hit == null || !view || !view.IsValid()) return;
        if (view.IsOwner()) damage(ZDOMan.GetSessionID(), hit);
        else view.InvokeRPC("RPC_Damage", hit.Pack());
    }

    // The owner takes a hit of at least the tool tier off the health; true when none is left.
    internal static bool Strike(ZNetView view, HitData hit, int minToolTier, float max)
    {
        if (!view || !view.IsValid() || !view.IsOwner() || hit == null || hit.m_toolTier < minToolTier) return false;
        float health = view.GetZDO().GetFloat(ZDOVars.s_health, max) - hit.GetTotalDamage();
        view.GetZDO().Set(ZDOVars.s_health, health);
        return health <= 0f;
    }
}
