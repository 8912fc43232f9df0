// Stand-in for the game's PrivateArea: a ward. While enabled it keeps everybody but its builder from opening
// containers within its radius.
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();

    public float m_radius = 32f;
    public bool m_enabled = true;

    private void Awake() => s_allAreas.Add(this);

    private void OnDestroy() => s_allAreas.Remove(this);

    private bool IsPermitted(long playerID) => TryGetComponent(out Piece piece) && piece.GetCreator() == playerID;

    // True when the local player may use what stands at the point.
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        Player player = Player.m_localPlayer;
        long id = player ? player.GetPlayerID() : 0L;
        foreach (PrivateArea area in s_allAreas)
            if (area && area.m_enabled && Vector3.Distance(area.transform.position, point) < area.m_radius + radius &&
                !area.IsPermitted(id))
            {
                if (flash && player) player.Message(MessageHud.MessageType.Center, "This area is protected");
                return false;
            }
        return true;
    }
}
