// Stand-in for the game's Container: a chest, a cart's load or a tombstone's inventory. Every change of its
// inventory is saved into its ZDO (s_items, the bytes Inventory.Save writes); Load reads them back when they differ
// from what it last saw. Interact takes it over and opens it on the inventory screen; while open it counts as in use (s_inUse). A
// private chest opens only for the player who built it.
using System;
using UnityEngine;

public class Container : MonoBehaviour, Interactable
{
    public string m_name = "Chest";
    public int m_width = 5;
    public int m_height = 2;
    public bool m_private;
    public bool m_checkGuardStone = true;
    public Wagon m_wagon;
    // Raised when a take-all left the container empty (a tombstone listens).
    public Action m_onTakeAllSuccess;

    private ZNetView m_nview;
    private Inventory m_inventory;
    private byte[] m_loaded;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (!m_wagon) m_wagon = GetComponent<Wagon>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
        m_inventory.m_onChanged = Save;
    }

    private void Update()
    {
        if (m_nview && m_nview.IsValid() && !m_nview.IsOwner()) Load();
    }

    public Inventory GetInventory() => m_inventory;

    private void Save()
    {
        if (!m_nview || !m_nview.IsValid()) return;
        ZPackage pkg = new ZPackage();
        m_inventory.Save(pkg);
        m_loaded = pkg.GetArray();
        m_nview.GetZDO().Set(ZDOVars.s_items, m_loaded);
    }

    private bool Load()
    {
        if (!m_nview || !m_nview.IsValid()) return false;
        byte[] data = m_nview.GetZDO().GetByteArray(ZDOVars.s_items);
        if (data == null || data == m_loaded) return false;
        m_loaded = data;
        Action save = m_inventory.m_onChanged;
        m_inventory.m_onChanged = null;
        m_inventory.Load(new ZPackage(data));
        m_inventory.m_onChanged = save;
        return true;
    }

    private bool CheckAccess(long playerID) =>
        !m_private || !TryGetComponent(out Piece piece) || piece.GetCreator() == playerID;

    public bool IsInUse() => m_nview && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_inUse);

    public void SetInUse(bool inUse)
    {
        if (m_nview && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_inUse, inUse);
    }

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        Player player = character as Player;
        if (hold || !player || player != Player.m_localPlayer || !InventoryGui.instance) return false;
        if (!CheckAccess(player.GetPlayerID()) || m_checkGuardStone && !PrivateArea.CheckAccess(transform.position, 0f, true, false))
        {
            player.Message(MessageHud.MessageType.Center, "You can't open that");
            return false;
        }
        // The opener's game takes the container over while it is open, as the owner hands it on in the game.
        if (m_nview && m_nview.IsValid() && !m_nview.IsOwner()) m_nview.ClaimOwnership();
        Load();
        InventoryGui.instance.Show(this);
        return true;
    }

    // Everything the player has room for goes into its inventory.
    public void TakeAll(Humanoid character)
    {
        Inventory into = character.GetInventory();
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToArray())
            if (into.AddItem(item.Clone())) m_inventory.RemoveItem(item);
        if (m_inventory.NrOfItems() == 0) m_onTakeAllSuccess?.Invoke();
    }
}
