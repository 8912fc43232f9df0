// Part of the game stand-in: puts what a roll produced into the world at a point. Item prefabs come out as
// ItemDrop stacks (pieces of the same item merged up to its max stack size); anything else is placed as it is.
using System.Collections.Generic;
using UnityEngine;

internal static class WorldDrops
{
    internal static void Spawn(List<GameObject> drops, Vector3 at)
    {
        if (drops == null) return;
        var order = new List<GameObject>();
        var counts = new Dictionary<GameObject, int>();
        foreach (GameObject prefab in drops)
        {
            if (!prefab) continue;
            if (counts.TryGetValue(prefab, out int n)) counts[prefab] = n + 1;
            else
            {
                order.Add(prefab);
                counts[prefab] = 1;
            }
        }
        foreach (GameObject prefab in order) Spawn(prefab, counts[prefab], at);
    }

    internal static void Spawn(GameObject prefab, int amount, Vector3 at)
    {
        if (!prefab || amount <= 0) return;
        if (prefab.TryGetComponent(out ItemDrop _))
        {
            ItemDrop.DropItem(prefab, amount, at);
            return;
        }
        for (int i = 0; i < amount; i++)
            Object.Instantiate(prefab, at + Random.insideUnitSphere * 0.5f + Vector3.up * 0.5f, Quaternion.identity);
    }

    // Removes a world object: through ZNetScene (which takes the object over first) when there is one.
    internal static void Remove(GameObject go)
    {
        if (!go) return;
        if (ZNetScene.instance) ZNetScene.instance.Destroy(go);
        else Object.Destroy(go);
    }
}
