// Stand-in for the game's ItemDrop: an item lying in the world, and (nested) the item data every inventory holds.
// An item prefab is a GameObject with an ItemDrop; ObjectDB lists them. A dropped item keeps its stack and data in
// its ZDO, so the other game's copy shows the same stack. Picking it up moves it into the picker's inventory.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour, Interactable
{
    private static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();

    private ZNetView m_nview;

    private void Awake()
    {
        s_instances.Add(this);
        // Each dropped item has data of its own (Instantiate copies fields, the dictionary would be shared).
        m_itemData.m_customData = new Dictionary<string, string>(m_itemData.m_customData ?? new Dictionary<string, string>());
        string prefabName = Utils.GetPrefabName(gameObject);
        GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
        m_itemData.m_dropPrefab = prefab ? prefab : gameObject;
        m_nview = GetComponent<ZNetView>();
        // A copy of another game's item reads its data from the ZDO.
        if (m_nview && m_nview.IsValid() && !m_nview.IsOwner()) Load();
    }

    private void OnDestroy() => s_instances.Remove(this);

    private void Update()
    {
        if (m_nview && m_nview.IsValid() && !m_nview.IsOwner()) Load();
    }

    public static List<ItemDrop> GetAllInstances() => s_instances;

    // A freshly made item in the world: stamped with this world's level (unless it keeps its own) and saved into
    // its ZDO, so every game sees its stack.
    public static void OnCreateNew(ItemDrop item, bool keepWorldLevel)
    {
        if (!item) return;
        if (!keepWorldLevel) item.m_itemData.m_worldLevel = Game.m_worldLevel;
        item.Save();
    }

    public static void OnCreateNew(GameObject go)
    {
        if (go && go.TryGetComponent(out ItemDrop item)) OnCreateNew(item, false);
    }

    // Drops pieces of an item prefab at a point, as stacks of at most the item's max stack size.
    public static List<ItemDrop> DropItem(GameObject prefab, int amount, Vector3 position)
    {
        var made = new List<ItemDrop>();
        if (!prefab || !prefab.TryGetComponent(out ItemDrop template)) return made;
        int max = Math.Max(1, template.m_itemData.m_shared.m_maxStackSize);
        while (amount > 0)
        {
            int stack = Math.Min(amount, max);
            amount -= stack;
            Vector3 at = position + UnityEngine.Random.insideUnitSphere * 0.4f + Vector3.up * 0.3f;
            GameObject go = Instantiate(prefab, at, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
            if (!go.TryGetComponent(out ItemDrop item)) continue;
            item.m_itemData.m_stack = stack;
            OnCreateNew(item, false);
            made.Add(item);
        }
        return made;
    }

    public void SetStack(int stack)
    {
        m_itemData.m_stack = Math.Max(1, stack);
        Save();
    }

    // Writes the item's data into its ZDO.
    public void Save()
    {
        if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_stack, m_itemData.m_stack);
        zdo.Set(ZDOVars.s_quality, m_itemData.m_quality);
        zdo.Set("durability", m_itemData.m_durability);
        zdo.Set("variant", m_itemData.m_variant);
        zdo.Set("worldLevel", m_itemData.m_worldLevel);
        zdo.Set("crafterID", m_itemData.m_crafterID);
        zdo.Set("crafterName", m_itemData.m_crafterName ?? "");
        zdo.Set("cheated", m_itemData.m_cheated);
    }

    public void Load()
    {
        if (!m_nview || !m_nview.IsValid()) return;
        ZDO zdo = m_nview.GetZDO();
        m_itemData.m_stack = zdo.GetInt(ZDOVars.s_stack, m_itemData.m_stack);
        m_itemData.m_quality = zdo.GetInt(ZDOVars.s_quality, m_itemData.m_quality);
        m_itemData.m_durability = zdo.GetFloat("durability", m_itemData.m_durability);
        m_itemData.m_variant = zdo.GetInt("variant", m_itemData.m_variant);
        m_itemData.m_worldLevel = zdo.GetInt("worldLevel", m_itemData.m_worldLevel);
        m_itemData.m_crafterID = zdo.GetLong("crafterID", m_itemData.m_crafterID);
        m_itemData.m_crafterName = zdo.GetString("crafterName", m_itemData.m_crafterName ?? "");
        m_itemData.m_cheated = zdo.GetBool("cheated", m_itemData.m_cheated);
    }

    public bool CanPickup() => m_nview && m_nview.IsValid() && m_nview.IsOwner();

    // Takes the item out of the world.
    public void RemoveFromWorld()
    {
        if (ZNetScene.instance) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }

    // Using an item on the ground picks it up (the game that owns it hands it over).
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || !character) return false;
        if (m_nview && m_nview.IsValid() && !m_nview.IsOwner()) m_nview.ClaimOwnership();
        return character.Pickup(gameObject);
    }

    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            Material,
            Consumable,
            Tool,
            Trophy,
        }

        [Serializable]
        public class SharedData
        {
            // The shown name, a localisation key such as "$item_wood".
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public bool m_questItem;
            public Sprite[] m_icons = new Sprite[0];
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public long m_crafterID;
        public string m_crafterName = "";
        public int m_worldLevel;
        public bool m_cheated;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        // The prefab this item is dropped as (set when the item is made from it).
        [NonSerialized]
        public GameObject m_dropPrefab;

        // A copy with data of its own; the shared data stays shared.
        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData ?? new Dictionary<string, string>());
            return copy;
        }

        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0) return null;
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }
    }
}
