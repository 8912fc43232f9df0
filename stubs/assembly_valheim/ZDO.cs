// Stand-in for the game's ZDO: the networked state of one world object. A typed key/value store (keys are
// string.GetStableHashCode() hashes) with a position, a prefab hash and an owning session. Every change raises
// the data revision and tells ZDOMan, which sends the changed ZDO to the other games at the next frame.
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    public ZDOID m_uid;
    public uint m_dataRevision;

    private long m_owner;
    private int m_prefab;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private readonly Dictionary<int, byte[]> m_byteArrays = new Dictionary<int, byte[]>();

    // The manager this ZDO lives in; null for a loose ZDO (made outside a network session).
    internal ZDOMan m_manager;

    public ZDO() { }

    public ZDO(ZDOID id, Vector3 position)
    {
        m_uid = id;
        m_position = position;
    }

    private void Changed()
    {
        m_dataRevision++;
        m_manager?.Changed(this);
    }

    // ---- owner ----
    public long GetOwner() => m_owner;
    public bool IsOwner() => m_owner != 0L && m_owner == ZDOMan.GetSessionID();

    public void SetOwner(long uid)
    {
        if (m_owner == uid) return;
        m_owner = uid;
        Changed();
    }

    // ---- prefab and place ----
    public int GetPrefab() => m_prefab;

    public void SetPrefab(int prefab)
    {
        if (m_prefab == prefab) return;
        m_prefab = prefab;
        Changed();
    }

    public Vector3 GetPosition() => m_position;

    public void SetPosition(Vector3 pos)
    {
        if (m_position == pos) return;
        m_position = pos;
        Changed();
    }

    public Quaternion GetRotation() => m_rotation;

    public void SetRotation(Quaternion rot)
    {
        if (m_rotation == rot) return;
        m_rotation = rot;
        Changed();
    }

    // ---- setters by hash ----
    public void Set(int hash, int value)
    {
        if (m_ints.TryGetValue(hash, out int old) && old == value) return;
        m_ints[hash] = value;
        Changed();
    }

    public void Set(int hash, bool value) => Set(hash, value ? 1 : 0);

    public void Set(int hash, long value)
    {
        if (m_longs.TryGetValue(hash, out long old) && old == value) return;
        m_longs[hash] = value;
        Changed();
    }

    public void Set(int hash, float value)
    {
        if (m_floats.TryGetValue(hash, out float old) && old == value) return;
        m_floats[hash] = value;
        Changed();
    }

    public void Set(int hash, string value)
    {
        value ??= "";
        if (m_strings.TryGetValue(hash, out string old) && old == value) return;
        m_strings[hash] = value;
        Changed();
    }

    // The array is copied in, so a later change to the caller's array does not change the ZDO behind its back.
    public void Set(int hash, byte[] value)
    {
        value = value == null ? new byte[0] : (byte[])value.Clone();
        m_byteArrays[hash] = value;
        Changed();
    }

    // ---- setters by name ----
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);

    // ---- getters by hash ----
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int v) ? v : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int v) ? v != 0 : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out long v) ? v : defaultValue;
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out string v) ? v : defaultValue;
    public byte[] GetByteArray(int hash, byte[] defaultValue = null) => m_byteArrays.TryGetValue(hash, out byte[] v) ? v : defaultValue;

    // ---- getters by name ----
    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);

    // ---- the wire form: the whole state, as another game needs it to make or update its copy ----
    public void Serialize(ZPackage pkg)
    {
        pkg.Write(m_uid);
        pkg.Write(m_dataRevision);
        pkg.Write(m_owner);
        pkg.Write(m_prefab);
        pkg.Write(m_position);
        pkg.Write(m_rotation);
        pkg.Write(m_ints.Count);
        foreach (var e in m_ints) { pkg.Write(e.Key); pkg.Write(e.Value); }
        pkg.Write(m_longs.Count);
        foreach (var e in m_longs) { pkg.Write(e.Key); pkg.Write(e.Value); }
        pkg.Write(m_floats.Count);
        foreach (var e in m_floats) { pkg.Write(e.Key); pkg.Write(e.Value); }
        pkg.Write(m_strings.Count);
        foreach (var e in m_strings) { pkg.Write(e.Key); pkg.Write(e.Value); }
        pkg.Write(m_byteArrays.Count);
        foreach (var e in m_byteArrays) { pkg.Write(e.Key); pkg.Write(e.Value); }
    }

    // Replaces this ZDO's state with what Serialize wrote. It does not count as a local change, so it is not
    // sent back.
    public void Deserialize(ZPackage pkg)
    {
        m_uid = pkg.ReadZDOID();
        m_dataRevision = pkg.ReadUInt();
        m_owner = pkg.ReadLong();
        m_prefab = pkg.ReadInt();
        m_position = pkg.ReadVector3();
        m_rotation = pkg.ReadQuaternion();
        m_ints.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--) { int k = pkg.ReadInt(); m_ints[k] = pkg.ReadInt(); }
        m_longs.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--) { int k = pkg.ReadInt(); m_longs[k] = pkg.ReadLong(); }
        m_floats.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--) { int k = pkg.ReadInt(); m_floats[k] = pkg.ReadSingle(); }
        m_strings.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--) { int k = pkg.ReadInt(); m_strings[k] = pkg.ReadString(); }
        m_byteArrays.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--) { int k = pkg.ReadInt(); m_byteArrays[k] = pkg.ReadByteArray(); }
    }
}
