// Stand-in for the game's ZRoutedRpc: named calls between games. A call packs its arguments into a ZPackage; one
// for this game (its own session id) or for everybody runs this game's handler at once, and one for another game
// (or for everybody) goes over the wire through ZNet, where the other game runs its handler at its next frame.
// A call may name a ZDO, in which case the handler registered on that object's ZNetView runs.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc instance;

    private readonly long m_id;
    private readonly Dictionary<string, Action<long, ZPackage>> m_functions = new Dictionary<string, Action<long, ZPackage>>();

    public ZRoutedRpc(long sessionID)
    {
        m_id = sessionID;
        instance = this;
    }

    // ---- handlers: each reads its arguments back in the order and types it names ----
    public void Register<T>(string name, Action<long, T> f) =>
        m_functions[name] = (sender, args) => f(sender, Read<T>(args));

    // ---- calls ----
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) =>
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        var args = new ZPackage();
        WriteParameters(args, parameters);
        byte[] packed = args.GetArray();

        // Another game's share goes over the wire first, so this game's handler cannot change what is sent.
        if (targetPeerID != m_id)
        {
            var net = ZNet.instance;
            if (net != null && net.HasPeers())
            {
                ZPackage msg = ZNet.NewMessage(ZNet.MessageKind.RoutedRPC);
                msg.Write(m_id);
                msg.Write(targetPeerID);
                msg.Write(targetZDO);
                msg.Write(methodName);
                msg.Write(packed);
                net.SendToPeers(msg);
            }
        }
        if (targetPeerID == m_id || targetPeerID == Everybody)
            Dispatch(m_id, targetZDO, methodName, new ZPackage(packed));
    }

    // A call that came over the wire; it runs here if it is for this game or for everybody.
    internal void HandleRoutedRPC(ZPackage msg)
    {
        long sender = msg.ReadLong();
        long target = msg.ReadLong();
        ZDOID targetZDO = msg.ReadZDOID();
        string method = msg.ReadString();
        byte[] args = msg.ReadByteArray();
        if (target != m_id && target != Everybody) return;
        Dispatch(sender, targetZDO, method, new ZPackage(args));
    }

    private void Dispatch(long sender, ZDOID targetZDO, string method, ZPackage args)
    {
        if (targetZDO.IsNone())
        {
            if (m_functions.TryGetValue(method, out Action<long, ZPackage> f)) f(sender, args);
            return;
        }
        GameObject go = ZNetScene.instance ? ZNetScene.instance.FindInstance(targetZDO) : null;
        ZNetView view = go ? go.GetComponent<ZNetView>() : null;
        if (view) view.HandleRoutedRPC(sender, method, args);
    }

    // ---- argument packing ----
    internal static void WriteParameters(ZPackage pkg, object[] parameters)
    {
        if (parameters == null) return;
        foreach (object p in parameters)
        {
            switch (p)
            {
                case int v: pkg.Write(v); break;
                case uint v: pkg.Write(v); break;
                case long v: pkg.Write(v); break;
                case float v: pkg.Write(v); break;
                case double v: pkg.Write(v); break;
                case bool v: pkg.Write(v); break;
                case byte v: pkg.Write(v); break;
                case string v: pkg.Write(v); break;
                case byte[] v: pkg.Write(v); break;
                case ZPackage v: pkg.Write(v); break;
                case ZDOID v: pkg.Write(v); break;
                case Vector3 v: pkg.Write(v); break;
                case Quaternion v: pkg.Write(v); break;
                case null: throw new ArgumentNullException(nameof(parameters), "A routed call cannot carry null.");
                default: throw new ArgumentException("A routed call cannot carry a " + p.GetType().Name + ".");
            }
        }
    }

    internal static T Read<T>(ZPackage pkg) => (T)Read(pkg, typeof(T));

    internal static object Read(ZPackage pkg, Type type)
    {
        if (type == typeof(int)) return pkg.ReadInt();
        if (type == typeof(uint)) return pkg.ReadUInt();
        if (type == typeof(long)) return pkg.ReadLong();
        if (type == typeof(float)) return pkg.ReadSingle();
        if (type == typeof(double)) return pkg.ReadDouble();
        if (type == typeof(bool)) return pkg.ReadBool();
        if (type == typeof(byte)) return pkg.ReadByte();
        if (type == typeof(string)) return pkg.ReadString();
        if (type == typeof(byte[])) return pkg.ReadByteArray();
        if (type == typeof(ZPackage)) return pkg.ReadPackage();
        if (type == typeof(ZDOID)) return pkg.ReadZDOID();
        if (type == typeof(Vector3)) return pkg.ReadVector3();
        if (type == typeof(Quaternion)) return pkg.ReadQuaternion();
        throw new ArgumentException("A routed call cannot carry a " + type.Name + ".");
    }
}
