// Stand-in for the game's Minimap: the map and its pins. M opens and closes the large map (Escape closes it);
// AddPin puts a pin on the map and RemovePin takes it off again.
using System.Collections.Generic;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum PinType
    {
        Icon0,
        Icon1,
        Icon2,
        Icon3,
        Death,
        Bed,
        Icon4,
        Shout,
        None,
        Boss,
        Player,
        RandomEvent,
        Ping,
        EventArea,
    }

    public class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Vector3 m_pos;
        public Sprite m_icon;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
        public PinAuthor m_author;
    }

    // Who put a pin down, as the map shows it (an empty author is the local player).
    public struct PinAuthor
    {
        public string m_platform;
        public string m_id;
    }

    public static Minimap instance;

    public List<PinData> m_pins = new List<PinData>();

    private bool m_largeMap;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsOpen() => instance && instance.m_largeMap;

    public void ShowLargeMap() => m_largeMap = true;

    public void HideLargeMap() => m_largeMap = false;

    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.M))
        {
            Player player = Player.m_localPlayer;
            m_largeMap = !m_largeMap && player && !player.IsDead();
        }
        else if (m_largeMap && ZInput.GetKeyDown(KeyCode.Escape))
        {
            m_largeMap = false;
            ZInput.UseEscape();
        }
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L, PinAuthor author = default)
    {
        var pin = new PinData
        {
            m_name = name ?? "",
            m_type = type,
            m_pos = pos,
            m_save = save,
            m_checked = isChecked,
            m_ownerID = ownerID,
            m_author = author,
        };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        if (pin != null) m_pins.Remove(pin);
    }

    // The pin nearest to pos within radius, or null.
    public PinData GetClosestPin(Vector3 pos, float radius)
    {
        PinData best = null;
        float bestDistance = radius;
        foreach (PinData pin in m_pins)
        {
            float d = Vector3.Distance(pos, pin.m_pos);
            if (d <= bestDistance)
            {
                best = pin;
                bestDistance = d;
            }
        }
        return best;
    }
}
