// Stand-in for the game's ZNetScene: the prefabs the world knows, and the live object of each ZDO. When another
// game's ZDO of a known prefab arrives, the object is made here (taking that ZDO); when that ZDO goes, so does
// the object. Destroy removes an object and its ZDO for every game.
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    private readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private readonly HashSet<GameObject> m_prefabSet = new HashSet<GameObject>();
    private int m_indexedCount = -1;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name) => name == null ? null : GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash)
    {
        Index();
        return m_namedPrefabs.TryGetValue(hash, out GameObject found) && found ? found : null;
    }

    public bool IsPrefab(GameObject go)
    {
        Index();
        return go && m_prefabSet.Contains(go);
    }

    // The index is rebuilt when prefabs were added to the list since. A prefab that woke as a world object
    // before it was listed gives its ZDO back.
    private void Index()
    {
        if (m_indexedCount == m_prefabs.Count) return;
        m_indexedCount = m_prefabs.Count;
        m_namedPrefabs.Clear();
        m_prefabSet.Clear();
        foreach (GameObject prefab in m_prefabs)
        {
            if (!prefab) continue;
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            m_prefabSet.Add(prefab);
            if (prefab.TryGetComponent(out ZNetView view)) view.UnbindPrefab();
        }
    }

    private void Update() => Index();

    public GameObject FindInstance(ZDOID id)
    {
        ZDO zdo = ZDOMan.instance?.GetZDO(id);
        return zdo != null ? FindInstance(zdo) : null;
    }

    public GameObject FindInstance(ZDO zdo)
    {
        if (zdo == null || !m_instances.TryGetValue(zdo, out ZNetView view) || !view) return null;
        return view.gameObject;
    }

    internal void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo] = view;

    internal void RemoveInstance(ZDO zdo, ZNetView view)
    {
        if (m_instances.TryGetValue(zdo, out ZNetView kept) && kept == view) m_instances.Remove(zdo);
    }

    // Makes the object of a ZDO that has none yet, if its prefab is known here.
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (!prefab) return null;
        ZNetView.s_initZDO = zdo;
        try
        {
            GameObject go = Instantiate(prefab, zdo.GetPosition(), zdo.GetRotation());
            // An object whose view did not wake at once binds the ZDO here.
            ZNetView view = go.GetComponent<ZNetView>();
            if (view) view.GetZDO();
            if (!go.activeSelf) go.SetActive(true);
            return go;
        }
        finally { ZNetView.s_initZDO = null; }
    }

    // Removes the object and, through its view, its ZDO for every game. The caller takes the object over first.
    public void Destroy(GameObject go)
    {
        if (!go) return;
        ZNetView view = go.GetComponent<ZNetView>();
        if (view && view.IsValid()) view.ClaimOwnership();
        Object.Destroy(go);
    }

    internal void OnZDOUpdated(ZDO zdo)
    {
        GameObject go = FindInstance(zdo);
        if (!go) CreateObject(zdo);
        else if (!zdo.IsOwner())
        {
            go.transform.position = zdo.GetPosition();
            go.transform.rotation = zdo.GetRotation();
        }
    }

    internal void OnZDOGone(ZDO zdo)
    {
        if (!m_instances.TryGetValue(zdo, out ZNetView view)) return;
        m_instances.Remove(zdo);
        if (view) Object.Destroy(view.gameObject);
    }
}
