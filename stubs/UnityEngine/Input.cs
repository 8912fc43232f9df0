// Stand-in for Unity's Input: keyboard and mouse state of the current frame, fed by the host through Frames
// (PressKey/HoldKey/ReleaseKey, MouseTo, Click, Scroll, ClickUi).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        internal static readonly HashSet<int> MouseHeld = new HashSet<int>();
        internal static readonly HashSet<int> MouseDown = new HashSet<int>();
        internal static readonly HashSet<int> MouseUp = new HashSet<int>();

        // The mouse in GUI pixels: origin at the top left of the screen.
        internal static Vector2 MouseGui = new Vector2(960f, 540f);
        internal static Vector2 ScrollThisFrame;
        internal static string TypedThisFrame = "";

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);

        public static bool GetKey(string name) => TryParse(name, out KeyCode key) && GetKey(key);
        public static bool GetKeyDown(string name) => TryParse(name, out KeyCode key) && GetKeyDown(key);
        public static bool GetKeyUp(string name) => TryParse(name, out KeyCode key) && GetKeyUp(key);

        private static bool TryParse(string name, out KeyCode key)
        {
            key = KeyCode.None;
            if (string.IsNullOrEmpty(name))
                return false;
            if (name.Length == 1 && char.IsLetterOrDigit(name[0]))
                name = char.IsDigit(name[0]) ? "Alpha" + name : name.ToUpperInvariant();
            name = name.Replace(" ", "");
            return System.Enum.TryParse(name, true, out key);
        }

        public static bool GetMouseButton(int button) => MouseHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => MouseDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => MouseUp.Contains(button);

        public static bool anyKey => Held.Count > 0 || MouseHeld.Count > 0;
        public static bool anyKeyDown => Down.Count > 0 || MouseDown.Count > 0;

        public static string inputString => TypedThisFrame;

        // Unity's mouse position has its origin at the bottom left of the screen.
        public static Vector3 mousePosition => new Vector3(MouseGui.x, Screen.height - MouseGui.y, 0f);

        // Positive y scrolls up (away from the user), as in Unity.
        public static Vector2 mouseScrollDelta => ScrollThisFrame;

        internal static void Reset()
        {
            Held.Clear();
            Down.Clear();
            Up.Clear();
            MouseHeld.Clear();
            MouseDown.Clear();
            MouseUp.Clear();
            MouseGui = new Vector2(Screen.width / 2f, Screen.height / 2f);
            ScrollThisFrame = Vector2.zero;
            TypedThisFrame = "";
        }
    }
}
