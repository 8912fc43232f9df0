// Stand-in for the game's Utils: small helpers over world objects. GetPrefabName gives the name of the prefab an
// object was made from: its own name without the "(Clone)" that Instantiate adds.
using System;
using UnityEngine;

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => gameObject ? GetPrefabName(gameObject.name) : "";

    public static string GetPrefabName(string name)
    {
        if (string.IsNullOrEmpty(name)) return "";
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }

    // Horizontal distance (height ignored).
    public static float DistanceXZ(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }
}
