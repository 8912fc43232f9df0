// Part of the game stand-in: how a struck world object hands a hit to the game that owns it. The owner runs the
// object's damage call at once; another game sends it there as a routed call on the object ("RPC_Damage", the
// hit packed in a ZPackage), which the object registered when it woke.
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
}
