// Stand-in for the game's ZInput: the game's keyboard and pointer layer over Unity's Input (the keys the host
// pressed this frame), with the named bindings the game shows to the player ("Use" is E ...).
using System.Collections.Generic;
using UnityEngine;

public class ZInput
{
    private static ZInput s_instance;

    public static ZInput instance => s_instance ??= new ZInput();

    private readonly Dictionary<string, KeyCode> m_buttons = new Dictionary<string, KeyCode>
    {
        { "Use", KeyCode.E },
        { "Inventory", KeyCode.Tab },
        { "Map", KeyCode.M },
        { "JoyMenu", KeyCode.Escape },
    };

    // The frame in which a screen closed on Escape, so the same press does not also open the menu.
    private static int s_escapeUsedFrame = -1;

    internal static void UseEscape() => s_escapeUsedFrame = Time.frameCount;

    internal static bool EscapeUsed() => s_escapeUsedFrame == Time.frameCount;

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);

    public static Vector2 pointerPosition
    {
        get
        {
            Vector3 mouse = Input.mousePosition;
            return new Vector2(mouse.x, mouse.y);
        }
    }

    public string GetBoundKeyString(string name, bool emptyStringOnMissing = false)
    {
        if (m_buttons.TryGetValue(name, out KeyCode key)) return key.ToString();
        return emptyStringOnMissing ? "" : name;
    }
}
