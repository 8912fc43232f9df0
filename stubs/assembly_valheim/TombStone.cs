// Stand-in for the game's TombStone: the marker a dead player leaves, holding what the inventory held (its
// Container). Setup writes the owner's name and id into its ZDO. Using it opens the container; taking everything
// out of it (OnTakeAllSuccess) removes the empty stone.
using System.Runtime.CompilerServices;
using UnityEngine;

public class TombStone : MonoBehaviour, Interactable
{
    private ZNetView m_nview;
    private Container m_container;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_container = GetComponent<Container>();
        if (m_container) m_container.m_onTakeAllSuccess += OnTakeAllSuccess;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(string ownerName, long ownerUID)
    {
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        m_nview.GetZDO().Set(ZDOVars.s_ownerName, ownerName ?? "");
        m_nview.GetZDO().Set(ZDOVars.s_owner, ownerUID);
    }

    public long GetOwner() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_owner) : 0L;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !m_container) return false;
        return m_container.Interact(character, hold, alt);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnTakeAllSuccess()
    {
        Player player = Player.m_localPlayer;
        if (player && GetOwner() == player.GetPlayerID())
            player.Message(MessageHud.MessageType.Center, "You got your things back");
        if (InventoryGui.instance && InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        if (m_nview && m_nview.IsValid())
        {
            m_nview.ClaimOwnership();
            ZNetScene.instance.Destroy(gameObject);
        }
    }
}
