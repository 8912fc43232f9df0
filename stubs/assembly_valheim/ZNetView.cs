// Stand-in for the game's ZNetView: ties a world object to its ZDO. An object the game places gets a new ZDO
// owned by this game (prefab = the object's name without "(Clone)"); an object ZNetScene makes for another
// game's ZDO takes that ZDO. The owner writes the object's position into the ZDO; a copy follows it. Destroying an
// object this game owns destroys its ZDO for every game. Calls registered here are reached through ZRoutedRpc.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    // The ZDO the next woken ZNetView takes instead of making its own (set by ZNetScene for another game's ZDO).
    internal static ZDO s_initZDO;

    private ZDO m_zdo;
    // The instance id this view was bound for: a copy made by Instantiate carries the original's fields, and
    // binds again for itself.
    private int m_boundFor;
    private Dictionary<string, Action<long, ZPackage>> m_functions = new Dictionary<string, Action<long, ZPackage>>();

    private void Awake() => Init();

    // Also reached from the accessors, should one be asked before Awake ran.
    private void Init()
    {
        if (m_boundFor == GetInstanceID()) return;
        m_boundFor = GetInstanceID();
        m_zdo = null;
        m_functions = new Dictionary<string, Action<long, ZPackage>>();
        if (s_initZDO != null)
        {
            m_zdo = s_initZDO;
            s_initZDO = null;
        }
        // A prefab of the scene is a template, not a world object: it gets no ZDO.
        else if (ZDOMan.instance != null && !(ZNetScene.instance && ZNetScene.instance.IsPrefab(gameObject)))
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, GetPrefabName().GetStableHashCode());
            m_zdo.SetRotation(transform.rotation);
        }
        if (m_zdo != null && ZNetScene.instance) ZNetScene.instance.AddInstance(m_zdo, this);
    }

    private void Update()
    {
        if (!IsValid()) return;
        if (m_zdo.IsOwner())
        {
            m_zdo.SetPosition(transform.position);
            m_zdo.SetRotation(transform.rotation);
        }
        else
        {
            transform.position = m_zdo.GetPosition();
            transform.rotation = m_zdo.GetRotation();
        }
    }

    private void OnDestroy()
    {
        if (m_zdo == null) return;
        if (ZNetScene.instance) ZNetScene.instance.RemoveInstance(m_zdo, this);
        if (IsValid() && m_zdo.IsOwner()) ZDOMan.instance.DestroyZDO(m_zdo);
        m_zdo = null;
    }

    // Takes a template's ZDO away again (it woke before the scene knew it as a prefab).
    internal void UnbindPrefab()
    {
        if (m_zdo == null) return;
        if (ZNetScene.instance) ZNetScene.instance.RemoveInstance(m_zdo, this);
        if (IsValid()) ZDOMan.instance.DestroyZDO(m_zdo);
        m_zdo = null;
    }

    public string GetPrefabName() => Utils.GetPrefabName(gameObject);

    public ZDO GetZDO()
    {
        Init();
        return m_zdo;
    }

    // Valid while its ZDO still lives in this game's ZDOMan.
    public bool IsValid()
    {
        Init();
        return m_zdo != null && m_zdo.m_manager != null;
    }

    public bool IsOwner() => IsValid() && m_zdo.IsOwner();

    public void ClaimOwnership()
    {
        if (IsValid()) m_zdo.SetOwner(ZDOMan.GetSessionID());
    }

    // ---- calls on this object ----
    public void Register(string name, Action<long> f) =>
        m_functions[name] = (sender, args) => f(sender);

    public void Register<T>(string name, Action<long, T> f) =>
        m_functions[name] = (sender, args) => f(sender, ZRoutedRpc.Read<T>(args));

    // Runs the call on the game that owns this object.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!IsValid() || ZRoutedRpc.instance == null) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(m_zdo.GetOwner(), m_zdo.m_uid, method, parameters);
    }

    internal void HandleRoutedRPC(long sender, string method, ZPackage args)
    {
        if (m_functions.TryGetValue(method, out Action<long, ZPackage> f)) f(sender, args);
    }
}
