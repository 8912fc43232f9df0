// Stand-in for the game's Inventory: a grid of width × height cells, each holding one stack of an item. AddItem
// tops up the stacks of the same item first (up to the item's max stack size) and then takes empty cells row by
// row; it adds all or nothing. Every change raises m_onChanged (a container saves itself there). Save and Load
// pack the items into a ZPackage and read them back, finding each item's prefab in ObjectDB by name.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = Math.Max(1, w);
        m_height = Math.Max(1, h);
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;

    // The inventory's own list: what is added to it is in the inventory.
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public int NrOfItems() => m_inventory.Count;

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_gridPos.x == x && item.m_gridPos.y == y) return item;
        return null;
    }

    public int GetEmptySlots()
    {
        int empty = 0;
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) empty++;
        return empty;
    }

    public bool HaveEmptySlot() => FindEmptySlot(out _);

    private bool FindEmptySlot(out Vector2i slot)
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null)
                {
                    slot = new Vector2i(x, y);
                    return true;
                }
        slot = new Vector2i(-1, -1);
        return false;
    }

    // Pieces of the item with that name (the shared name, e.g. "$item_wood"); quality -1 counts every quality.
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)
                && (!matchWorldLevel || item.m_worldLevel == Game.m_worldLevel))
                count += item.m_stack;
        return count;
    }

    // Room left on the stacks of that item already here.
    public int FindFreeStackSpace(string name, int worldLevel)
    {
        int space = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name && item.m_worldLevel == worldLevel)
                space += Math.Max(0, item.m_shared.m_maxStackSize - item.m_stack);
        return space;
    }

    private static bool Stacks(ItemDrop.ItemData slot, ItemDrop.ItemData item) =>
        slot != item && slot.m_shared.m_name == item.m_shared.m_name && slot.m_quality == item.m_quality
        && slot.m_worldLevel == item.m_worldLevel && !slot.m_equipped && slot.m_stack < slot.m_shared.m_maxStackSize;

    // How many pieces of the item fit: the room on its stacks plus one full stack per empty cell.
    public int RoomFor(ItemDrop.ItemData item)
    {
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        long room = (long)GetEmptySlots() * max;
        foreach (ItemDrop.ItemData slot in m_inventory)
            if (Stacks(slot, item)) room += max - slot.m_stack;
        return (int)Math.Min(int.MaxValue, room);
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1) => RoomFor(item) >= (stack < 0 ? item.m_stack : stack);

    // Adds amount pieces of the item prefab, all or nothing.
    public bool AddItem(GameObject prefab, int amount)
    {
        if (!prefab || amount <= 0 || !prefab.TryGetComponent(out ItemDrop drop)) return false;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        item.m_worldLevel = Game.m_worldLevel;
        return AddItem(item);
    }

    // Adds the whole item, all or nothing; the item (or what is left of it) takes an empty cell.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || item.m_stack <= 0 || !CanAddItem(item)) return false;
        Put(item, item.m_stack);
        Changed(true, false);
        return true;
    }

    // Adds as much of the item as fits and says how many pieces went in.
    public int AddItemPart(ItemDrop.ItemData item)
    {
        if (item == null || item.m_stack <= 0) return 0;
        int fit = Math.Min(item.m_stack, RoomFor(item));
        if (fit <= 0) return 0;
        Put(item.Clone(), fit);
        Changed(true, false);
        return fit;
    }

    // Puts amount pieces of the item here: onto its stacks first, the rest into empty cells.
    private void Put(ItemDrop.ItemData item, int amount)
    {
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        foreach (ItemDrop.ItemData slot in m_inventory)
        {
            if (amount <= 0) return;
            if (!Stacks(slot, item)) continue;
            int add = Math.Min(amount, max - slot.m_stack);
            slot.m_stack += add;
            amount -= add;
        }
        bool first = true;
        while (amount > 0 && FindEmptySlot(out Vector2i cell))
        {
            ItemDrop.ItemData placed = first ? item : item.Clone();
            first = false;
            placed.m_stack = Math.Min(amount, max);
            placed.m_gridPos = cell;
            m_inventory.Add(placed);
            amount -= placed.m_stack;
        }
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed(true, false);
        return true;
    }

    // Moves every item of the other inventory here, each into the same cell when it is free.
    public void MoveAll(Inventory from)
    {
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(from.m_inventory))
        {
            ItemDrop.ItemData moving = item.Clone();
            bool cellFree = item.m_gridPos.x < m_width && item.m_gridPos.y < m_height && GetItemAt(item.m_gridPos.x, item.m_gridPos.y) == null;
            if (cellFree)
                m_inventory.Add(moving);
            else if (CanAddItem(moving))
                Put(moving, moving.m_stack);
            else
                continue;
            from.m_inventory.Remove(item);
        }
        from.Changed(true, false);
        Changed(true, false);
    }

    // Everything changed is told to the listener; a load is not (what was just read needs no saving).
    private void Changed(bool recount, bool fromLoad)
    {
        if (recount) m_inventory.RemoveAll(i => i == null || i.m_stack <= 0);
        if (!fromLoad) m_onChanged?.Invoke();
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(1);
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab ? item.m_dropPrefab.name : "");
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_gridPos.x);
            pkg.Write(item.m_gridPos.y);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_variant);
            pkg.Write(item.m_crafterID);
            pkg.Write(item.m_crafterName ?? "");
            pkg.Write(item.m_worldLevel);
            pkg.Write(item.m_cheated);
            pkg.Write(item.m_customData.Count);
            foreach (KeyValuePair<string, string> entry in item.m_customData)
            {
                pkg.Write(entry.Key);
                pkg.Write(entry.Value ?? "");
            }
        }
    }

    // Replaces the contents with what the package holds. Items whose prefab this game does not know are skipped.
    public void Load(ZPackage pkg)
    {
        int version = pkg.ReadInt();
        if (version != 1) throw new InvalidOperationException("Unknown inventory version " + version);
        int count = pkg.ReadInt();
        m_inventory.Clear();
        for (int i = 0; i < count; i++)
        {
            string prefabName = pkg.ReadString();
            int stack = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            int x = pkg.ReadInt();
            int y = pkg.ReadInt();
            bool equipped = pkg.ReadBool();
            int quality = pkg.ReadInt();
            int variant = pkg.ReadInt();
            long crafterID = pkg.ReadLong();
            string crafterName = pkg.ReadString();
            int worldLevel = pkg.ReadInt();
            bool cheated = pkg.ReadBool();
            var customData = new Dictionary<string, string>();
            int entries = pkg.ReadInt();
            for (int n = 0; n < entries; n++)
            {
                string key = pkg.ReadString();
                customData[key] = pkg.ReadString();
            }
            GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            if (!prefab || !prefab.TryGetComponent(out ItemDrop drop)) continue;
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = stack;
            item.m_durability = durability;
            item.m_gridPos = new Vector2i(x, y);
            item.m_equipped = equipped;
            item.m_quality = quality;
            item.m_variant = variant;
            item.m_crafterID = crafterID;
            item.m_crafterName = crafterName;
            item.m_worldLevel = worldLevel;
            item.m_cheated = cheated;
            item.m_customData = customData;
            m_inventory.Add(item);
        }
        Changed(true, true);
    }
}
