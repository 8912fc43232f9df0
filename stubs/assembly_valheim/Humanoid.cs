// Stand-in for the game's Humanoid: a character that carries things, with an inventory grid of its own.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : Character
{
    public int m_inventoryWidth = 8;
    public int m_inventoryHeight = 4;

    protected Inventory m_inventory;

    protected override void Awake()
    {
        m_inventory = new Inventory("Inventory", null, m_inventoryWidth, m_inventoryHeight);
        base.Awake();
    }

    public Inventory GetInventory() => m_inventory;

    // Picks an item up from the ground into the inventory; the item leaves the world once it is all taken.
    public bool Pickup(GameObject go)
    {
        if (!go || IsDead() || !go.TryGetComponent(out ItemDrop item) || item.m_itemData == null) return false;
        if (!item.CanPickup()) return false;
        int before = item.m_itemData.m_stack;
        int fit = m_inventory.AddItemPart(item.m_itemData);
        if (fit <= 0)
        {
            Message(MessageHud.MessageType.Center, "Inventory full");
            return false;
        }
        if (fit < before)
        {
            item.SetStack(before - fit);
            return true;
        }
        item.RemoveFromWorld();
        return true;
    }
}
