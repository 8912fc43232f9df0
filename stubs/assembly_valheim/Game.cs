// Stand-in for the game's Game: the running world. It keeps the world level (m_worldLevel, stamped on new items),
// whether the game is paused, and the drop conversions: an item dropped by a hit of at least a tool tier comes out
// as another item, in a multiple of the amount (CheckDropConversion).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Game : MonoBehaviour
{
    [Serializable]
    public class DropConversion
    {
        public GameObject m_from;
        public GameObject m_to;
        public int m_minToolTier;
        public int m_multiplier = 1;
    }

    public static Game instance;
    public static int m_worldLevel;

    private static bool s_paused;

    public List<DropConversion> m_dropConversions = new List<DropConversion>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsPaused() => s_paused;

    public static void Pause() => s_paused = true;

    public static void Unpause() => s_paused = false;

    // What a dropped item becomes for this hit; dropCount is multiplied when it converts.
    public GameObject CheckDropConversion(HitData hitData, ItemDrop itemDrop, GameObject dropPrefab, ref int dropCount)
    {
        if (hitData == null || !dropPrefab) return dropPrefab;
        foreach (DropConversion conversion in m_dropConversions)
        {
            if (conversion == null || !conversion.m_to || conversion.m_from != dropPrefab) continue;
            if (hitData.m_toolTier < conversion.m_minToolTier) continue;
            dropCount *= Math.Max(1, conversion.m_multiplier);
            return conversion.m_to;
        }
        return dropPrefab;
    }
}
