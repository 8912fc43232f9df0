// Stand-in for Unity's Input: keyboard and mouse state of the current frame, fed by the host through Frames
// (PressKey/HoldKey/ReleaseKey, MouseTo, Click).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<int> MouseUp = new HashSet<int>();

        // The mouse in GUI pixels: origin at the top left of the screen.
        internal static Vector2 MouseGui = new Vector2(960f, 540f);

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        public static bool GetMouseButtonUp(int button) => MouseUp.Contains(button);

        // Unity's mouse position has its origin at the bottom left of the screen.
        public static Vector3 mousePosition => new Vector3(MouseGui.x, Screen.height - MouseGui.y, 0f);
    }
}
