// Stand-in for the game's ObjectDB: the catalogue of item prefabs (each a GameObject with an ItemDrop), found by
// prefab name.
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();

    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();
    private int m_indexedCount = -1;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetItemPrefab(string name) => string.IsNullOrEmpty(name) ? null : GetItemPrefab(name.GetStableHashCode());

    public GameObject GetItemPrefab(int hash)
    {
        // The index is rebuilt when items were added to the list since.
        if (m_indexedCount != m_items.Count)
        {
            m_itemByHash.Clear();
            foreach (GameObject item in m_items)
                if (item) m_itemByHash[item.name.GetStableHashCode()] = item;
            m_indexedCount = m_items.Count;
        }
        return m_itemByHash.TryGetValue(hash, out GameObject found) && found ? found : null;
    }
}
