// Stand-in for the game's ZDOMan: this game's store of ZDOs. It hands out ids, keeps the objects by id, and keeps
// the other games' copies current: a ZDO that changed is sent at the next frame (ZNet.Update calls SendChanges),
// ForceSendZDO sends at once, and a destroyed ZDO is announced so the other games drop their copies. What comes
// in from another game creates or updates the copy here, and ZNetScene makes the object for a known prefab.
using System.Collections.Generic;
using UnityEngine;

public class ZDOMan
{
    public static ZDOMan instance;

    private readonly long m_sessionID;
    private uint m_nextUid = 1;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    // ZDOs changed since the last SendChanges, in the order they first changed.
    private readonly List<ZDO> m_changed = new List<ZDO>();
    private readonly HashSet<ZDO> m_changedSet = new HashSet<ZDO>();

    public ZDOMan(long sessionID)
    {
        m_sessionID = sessionID;
        instance = this;
    }

    public static long GetSessionID() => instance != null ? instance.m_sessionID : 0L;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO(new ZDOID(m_sessionID, m_nextUid++), position);
        Add(zdo);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(m_sessionID);
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        if (id.IsNone()) return null;
        return m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
    }

    // Removes the ZDO here and tells the other games to remove their copies.
    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null || !Remove(zdo.m_uid)) return;
        var net = ZNet.instance;
        if (net == null || !net.HasPeers()) return;
        ZPackage pkg = ZNet.NewMessage(ZNet.MessageKind.ZDOGone);
        pkg.Write(zdo.m_uid);
        net.SendToPeers(pkg);
    }

    // Sends the ZDO to every connected game now.
    public void ForceSendZDO(ZDOID id) => ForceSendZDO(0L, id);

    // Sends the ZDO to that peer now (0 means every peer).
    public void ForceSendZDO(long peerID, ZDOID id)
    {
        ZDO zdo = GetZDO(id);
        var net = ZNet.instance;
        if (zdo == null || net == null) return;
        if (peerID != 0L && net.GetPeer(peerID) == null) return;
        net.SendToPeers(Pack(zdo));
        m_changedSet.Remove(zdo);
        m_changed.Remove(zdo);
    }

    internal void Changed(ZDO zdo)
    {
        if (m_changedSet.Add(zdo)) m_changed.Add(zdo);
    }

    // Sends what changed since the last call. Without a connected game there is nobody to tell.
    internal void SendChanges()
    {
        if (m_changed.Count == 0) return;
        var net = ZNet.instance;
        if (net != null && net.HasPeers())
            foreach (ZDO zdo in m_changed)
                if (zdo.m_manager == this) net.SendToPeers(Pack(zdo));
        m_changed.Clear();
        m_changedSet.Clear();
    }

    // A newly connected game gets every ZDO this game owns.
    internal void SendAllOwned()
    {
        var net = ZNet.instance;
        if (net == null) return;
        foreach (ZDO zdo in m_objectsByID.Values)
            if (zdo.GetOwner() == m_sessionID) net.SendToPeers(Pack(zdo));
    }

    private static ZPackage Pack(ZDO zdo)
    {
        ZPackage pkg = ZNet.NewMessage(ZNet.MessageKind.ZDO);
        zdo.Serialize(pkg);
        return pkg;
    }

    // A ZDO from another game: the copy here is made or overwritten, and its object made or moved.
    internal void HandleZDO(ZPackage pkg)
    {
        var incoming = new ZDO();
        incoming.Deserialize(pkg);
        // An id this session could hand out again (made by an earlier session with the same id) is skipped.
        if (incoming.m_uid.UserID == m_sessionID && incoming.m_uid.ID >= m_nextUid) m_nextUid = incoming.m_uid.ID + 1;
        ZDO zdo = GetZDO(incoming.m_uid);
        if (zdo == null)
        {
            zdo = incoming;
            Add(zdo);
        }
        else
        {
            var copy = new ZPackage();
            incoming.Serialize(copy);
            copy.SetPos(0);
            zdo.Deserialize(copy);
        }
        if (ZNetScene.instance) ZNetScene.instance.OnZDOUpdated(zdo);
    }

    internal void HandleZDOGone(ZPackage pkg)
    {
        ZDOID id = pkg.ReadZDOID();
        ZDO zdo = GetZDO(id);
        if (zdo == null) return;
        Remove(id);
        if (ZNetScene.instance) ZNetScene.instance.OnZDOGone(zdo);
    }

    // A game left. Its character goes with it; on the server the rest of what it owned passes to the server,
    // and a client that loses its server drops everything the others owned.
    internal void PeerGone(ZNetPeer peer, bool iAmServer)
    {
        foreach (ZDO zdo in new List<ZDO>(m_objectsByID.Values))
        {
            bool theirs = zdo.GetOwner() == peer.m_uid;
            bool drop = zdo.m_uid == peer.m_characterID || (!iAmServer && zdo.GetOwner() != m_sessionID);
            if (drop)
            {
                Remove(zdo.m_uid);
                if (ZNetScene.instance) ZNetScene.instance.OnZDOGone(zdo);
            }
            else if (theirs && iAmServer) zdo.SetOwner(m_sessionID);
        }
    }

    // Everything goes at the end of the session.
    internal void Shutdown()
    {
        foreach (ZDO zdo in m_objectsByID.Values) zdo.m_manager = null;
        m_objectsByID.Clear();
        m_changed.Clear();
        m_changedSet.Clear();
        if (instance == this) instance = null;
    }

    private void Add(ZDO zdo)
    {
        zdo.m_manager = this;
        m_objectsByID[zdo.m_uid] = zdo;
    }

    private bool Remove(ZDOID id)
    {
        if (!m_objectsByID.TryGetValue(id, out ZDO zdo)) return false;
        m_objectsByID.Remove(id);
        zdo.m_manager = null;
        if (m_changedSet.Remove(zdo)) m_changed.Remove(zdo);
        return true;
    }
}
