// Stand-in for the game's Piece: something players build (a chest, a wall, a ward). Its creator's player id is
// kept in its ZDO (s_creator); a piece with a creator was placed by a player.
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    private static readonly List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_allPieces.Add(this);
    }

    private void OnDestroy() => s_allPieces.Remove(this);

    public void SetCreator(long uid)
    {
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }

    public long GetCreator() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L) : 0L;

    public bool IsPlacedByPlayer() => GetCreator() != 0L;

    // Every piece within radius of the point, added to the list.
    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        foreach (Piece piece in s_allPieces)
            if (piece && piece.gameObject.activeInHierarchy && Vector3.Distance(p, piece.transform.position) < radius)
                pieces.Add(piece);
    }
}
