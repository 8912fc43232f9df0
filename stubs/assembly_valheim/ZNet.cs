// Stand-in for the game's ZNet: one game's network session. A game alone is the server of its own world with its
// own local player. Other games are reached only through byte arrays, so that two games can run side by side in
// separate load contexts: the host wires ZNet.Outgoing (this game's bytes, to hand to the other game) and calls
// ZNet.Incoming with the other game's bytes; those are queued and taken in at this game's next frame (Update).
// ZNet.Connect / Disconnect start and end the link. The host picks the role and ids (StartAsServer, WorldName,
// SessionUID, WorldUID) before the ZNet component wakes; a client takes the world's id and name from its server.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public struct PlayerInfo
    {
        public string m_name;
        public ZDOID m_characterID;
    }

    // What travels over the wire: every message starts with its kind and the sending session.
    internal enum MessageKind
    {
        Hello = 1,
        PlayerInfo = 2,
        RoutedRPC = 3,
        ZDO = 4,
        ZDOGone = 5,
        Bye = 6,
        Admin = 7,
    }

    public static ZNet instance;

    // ---- host settings, read when a ZNet wakes ----
    public static bool StartAsServer = true;
    public static string WorldName = "World";
    // 0 picks an id from the world name, the role and the number of sessions this process has started, so a game
    // that starts again gets a new id (objects it made before keep theirs) while a run gives the same ids each time.
    public static long SessionUID;
    public static long WorldUID;

    // ---- the wire ----
    public static Action<byte[]> Outgoing;
    private static readonly Queue<byte[]> s_incoming = new Queue<byte[]>();

    // ---- what other parts of the game (and its plug-ins) may follow ----
    public static event Action<ZNet> SessionStarted;
    public static event Action<ZNetPeer> PeerConnected;
    public static event Action<ZNetPeer> PeerDisconnected;
    public static event Action<bool> AdminStatusChanged;

    // Bytes from another game; taken in at this game's next frame.
    public static void Incoming(byte[] bytes)
    {
        if (bytes == null) return;
        lock (s_incoming) s_incoming.Enqueue(bytes);
    }

    private bool m_isServer;
    private long m_uid;
    private long m_worldUID;
    private string m_worldName;
    private bool m_connected;
    private bool m_started;
    private ZDOMan m_zdoMan;
    private ZRoutedRpc m_routedRpc;
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    // On the server: the sessions whose players are admins. On a client: whether the server made this one an admin.
    private readonly HashSet<long> m_admins = new HashSet<long>();
    private bool m_localAdmin;
    // The last player state told to the other games, so it is only sent again when it changed.
    private ZDOID m_sentCharacter = ZDOID.None;
    private string m_sentName = "";

    private void Awake()
    {
        instance = this;
        m_isServer = StartAsServer;
        m_worldName = m_isServer ? WorldName : "";
        m_worldUID = m_isServer ? (WorldUID != 0L ? WorldUID : StableId("world:" + WorldName)) : 0L;
        m_uid = SessionUID != 0L ? SessionUID
            : StableId("session:" + WorldName + (m_isServer ? ":server:" : ":client:") + NextSessionNumber());
        m_zdoMan = new ZDOMan(m_uid);
        m_routedRpc = new ZRoutedRpc(m_uid);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        m_started = true;
        // A Connect asked for before the session started is carried out now.
        if (m_connected) SendHello();
        SessionStarted?.Invoke(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        TakeIncoming();
        SendPlayerInfo(false);
        m_zdoMan?.SendChanges();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
        if (m_connected) Disconnect();
        m_zdoMan?.Shutdown();
        if (ZRoutedRpc.instance == m_routedRpc) ZRoutedRpc.instance = null;
        if (instance == this) instance = null;
    }

    // ---- the session as the game asks about it ----
    public bool IsServer() => m_isServer;
    public long GetUID() => m_uid;
    public long GetWorldUID() => m_worldUID;
    public string GetWorldName() => m_worldName;

    // ---- admins: the server's list, told to the client it names ----
    public bool LocalPlayerIsAdmin() => m_isServer || m_localAdmin;

    public bool IsAdmin(long uid) => uid == m_uid ? LocalPlayerIsAdmin() : m_isServer && m_admins.Contains(uid);

    public void SetAdmin(long uid, bool admin)
    {
        if (!m_isServer) return;
        if (admin) m_admins.Add(uid);
        else m_admins.Remove(uid);
        ZNetPeer peer = GetPeer(uid);
        if (peer != null) SendAdmin(peer);
    }

    private void SendAdmin(ZNetPeer peer)
    {
        ZPackage pkg = NewMessage(MessageKind.Admin);
        pkg.Write(peer.m_uid);
        pkg.Write(m_admins.Contains(peer.m_uid));
        SendToPeers(pkg);
    }

    public ZNetPeer GetPeer(long uid)
    {
        foreach (ZNetPeer peer in m_peers)
            if (peer.m_uid == uid && peer.IsReady()) return peer;
        return null;
    }

    public ZNetPeer GetServerPeer()
    {
        if (m_isServer) return null;
        foreach (ZNetPeer peer in m_peers)
            if (peer.m_server && peer.IsReady()) return peer;
        return null;
    }

    public List<ZNetPeer> GetPeers() => m_peers.FindAll(p => p.IsReady());

    // This game's own player first, then each connected game's.
    public List<PlayerInfo> GetPlayerList()
    {
        var list = new List<PlayerInfo>();
        Player local = Player.m_localPlayer;
        if (local)
            list.Add(new PlayerInfo { m_name = local.GetPlayerName(), m_characterID = local.GetZDOID() });
        foreach (ZNetPeer peer in m_peers)
            if (peer.IsReady() && !peer.m_characterID.IsNone())
                list.Add(new PlayerInfo { m_name = peer.m_playerName, m_characterID = peer.m_characterID });
        return list;
    }

    // ---- the link ----
    public void Connect()
    {
        if (m_connected) return;
        m_connected = true;
        if (m_started) SendHello();
    }

    public void Disconnect()
    {
        if (!m_connected) return;
        Send(NewMessage(MessageKind.Bye));
        m_connected = false;
        foreach (ZNetPeer peer in m_peers.ToArray()) PeerGone(peer);
        lock (s_incoming) s_incoming.Clear();
    }

    internal bool HasPeers() => m_connected && m_peers.Exists(p => p.IsReady());

    internal static ZPackage NewMessage(MessageKind kind)
    {
        var pkg = new ZPackage();
        pkg.Write((int)kind);
        pkg.Write(ZDOMan.GetSessionID());
        return pkg;
    }

    internal void SendToPeers(ZPackage pkg)
    {
        if (HasPeers()) Send(pkg);
    }

    private void Send(ZPackage pkg)
    {
        if (m_connected) Outgoing?.Invoke(pkg.GetArray());
    }

    private void SendHello()
    {
        ZPackage pkg = NewMessage(MessageKind.Hello);
        pkg.Write(m_isServer);
        pkg.Write(m_worldUID);
        pkg.Write(m_worldName ?? "");
        Send(pkg);
    }

    // Tells the other games who this game's player is, at once when that changed.
    private void SendPlayerInfo(bool force)
    {
        if (!HasPeers()) return;
        Player local = Player.m_localPlayer;
        ZDOID character = local ? local.GetZDOID() : ZDOID.None;
        string name = local ? local.GetPlayerName() : "";
        bool changed = character != m_sentCharacter || name != m_sentName;
        if (!force && !changed) return;
        m_sentCharacter = character;
        m_sentName = name;
        ZPackage pkg = NewMessage(MessageKind.PlayerInfo);
        pkg.Write(character);
        pkg.Write(name);
        Send(pkg);
    }

    private void TakeIncoming()
    {
        while (true)
        {
            byte[] bytes;
            lock (s_incoming)
            {
                if (s_incoming.Count == 0) return;
                bytes = s_incoming.Dequeue();
            }
            try { Handle(new ZPackage(bytes)); }
            catch (Exception error) { System.Console.Error.WriteLine("ZNet: a message from another game failed: " + error); }
        }
    }

    private void Handle(ZPackage pkg)
    {
        var kind = (MessageKind)pkg.ReadInt();
        long sender = pkg.ReadLong();
        if (kind == MessageKind.Hello)
        {
            bool server = pkg.ReadBool();
            long world = pkg.ReadLong();
            string worldName = pkg.ReadString();
            OnHello(sender, server, world, worldName);
            return;
        }
        ZNetPeer peer = GetPeer(sender);
        // Nothing but a hello is taken from a game that has not said hello.
        if (peer == null) return;
        switch (kind)
        {
            case MessageKind.PlayerInfo:
                peer.m_characterID = pkg.ReadZDOID();
                peer.m_playerName = pkg.ReadString();
                break;
            case MessageKind.RoutedRPC:
                m_routedRpc.HandleRoutedRPC(pkg);
                break;
            case MessageKind.ZDO:
                m_zdoMan.HandleZDO(pkg);
                break;
            case MessageKind.ZDOGone:
                m_zdoMan.HandleZDOGone(pkg);
                break;
            case MessageKind.Bye:
                PeerGone(peer);
                break;
            case MessageKind.Admin:
                long uid = pkg.ReadLong();
                bool admin = pkg.ReadBool();
                if (uid == m_uid && peer.m_server && admin != m_localAdmin)
                {
                    m_localAdmin = admin;
                    AdminStatusChanged?.Invoke(admin);
                }
                break;
        }
    }

    private void OnHello(long sender, bool server, long world, string worldName)
    {
        if (!m_connected || sender == m_uid || GetPeer(sender) != null) return;
        if (server == m_isServer)
        {
            System.Console.Error.WriteLine("ZNet: both games are " + (server ? "servers" : "clients") + "; the link is ignored.");
            return;
        }
        var peer = new ZNetPeer(sender, server) { m_ready = true };
        m_peers.Add(peer);
        if (server)
        {
            m_worldUID = world;
            m_worldName = worldName;
        }
        // The other game may have missed this game's hello, so it is said again, then what it needs to know.
        SendHello();
        SendPlayerInfo(true);
        m_zdoMan.SendAllOwned();
        if (m_isServer) SendAdmin(peer);
        PeerConnected?.Invoke(peer);
    }

    private void PeerGone(ZNetPeer peer)
    {
        m_peers.Remove(peer);
        peer.m_ready = false;
        m_zdoMan?.PeerGone(peer, m_isServer);
        if (peer.m_server && m_localAdmin)
        {
            m_localAdmin = false;
            AdminStatusChanged?.Invoke(false);
        }
        PeerDisconnected?.Invoke(peer);
    }

    // Counted for the whole process (every load context sees the same application domain data).
    private static int NextSessionNumber()
    {
        const string key = "ZNet.sessionsStarted";
        AppDomain domain = AppDomain.CurrentDomain;
        lock (domain)
        {
            int next = (domain.GetData(key) is int n ? n : 0) + 1;
            domain.SetData(key, next);
            return next;
        }
    }

    // A positive id that stays the same for the same text, run after run.
    private static long StableId(string text)
    {
        ulong hash = 14695981039346656037UL;
        foreach (char c in text)
        {
            hash ^= c;
            hash *= 1099511628211UL;
        }
        long id = (long)(hash & 0x7FFFFFFFFFFFFFFFUL);
        return id != 0L ? id : 1L;
    }
}
