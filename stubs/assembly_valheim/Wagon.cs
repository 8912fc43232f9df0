// Stand-in for the game's cart: a container on wheels. While someone pulls it (kept in its ZDO) it is in use and
// its load is not touched.
using UnityEngine;

public class Wagon : MonoBehaviour
{
    private static readonly int s_pulledBy = "pulledBy".GetStableHashCode();

    private ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    public bool InUse() => m_nview && m_nview.IsValid() && m_nview.GetZDO().GetLong(s_pulledBy, 0L) != 0L;
}
