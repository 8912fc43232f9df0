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
}
