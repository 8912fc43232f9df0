// Stand-in for the game's ZNetPeer: another game connected to this one, as ZNet knows it from that game's hello
// and its player updates.
public class ZNetPeer
{
    public long m_uid;
    public bool m_server;
    public string m_playerName = "";
    public ZDOID m_characterID = ZDOID.None;
    // Set once the peer's hello has been taken in; a peer is only listed while it is ready.
    internal bool m_ready;

    public ZNetPeer(long uid, bool server)
    {
        m_uid = uid;
        m_server = server;
    }

    public bool IsReady() => m_ready;
}
