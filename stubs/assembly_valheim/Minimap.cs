// Stand-in for the game's Minimap: the map and its pins. M opens and closes the large map (Escape closes it);
// AddPin puts a pin on the map and RemovePin takes it off again.
using System.Collections.Generic;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum PinType
    {
        Icon3,
    }

    public class PinData
    {
        public string m_name = "";
        public Vector3 m_pos;
        public Sprite m_icon;
    }

    // Who put a pin down, as the map shows it (the stand-in keeps no author: every pin is the local player's).
    public struct PinAuthor
    {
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
            m_pos = pos,
        };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        if (pin != null) m_pins.Remove(pin);
    }
}
