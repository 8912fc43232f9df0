// Stand-in for Unity's GUIUtility: control ids, keyboard/hot control, per-control state objects, and
// conversion between GUI and screen points.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIUtility
    {
        private static readonly Dictionary<(Type, int), object> States = new Dictionary<(Type, int), object>();
        internal static int NextControlId = 1;

        public static int keyboardControl { get; set; }
        public static int hotControl { get; set; }

        public static int GetControlID(FocusType focus) => NextControlId++;

        public static int GetControlID(int hint, FocusType focus) => NextControlId++;

        public static int GetControlID(FocusType focus, Rect position) => NextControlId++;

        public static int GetControlID(int hint, FocusType focus, Rect position) => NextControlId++;

        public static object GetStateObject(Type t, int controlID)
        {
            if (!States.TryGetValue((t, controlID), out object state))
                States[(t, controlID)] = state = Activator.CreateInstance(t);
            return state;
        }

        public static object QueryStateObject(Type t, int controlID) =>
            States.TryGetValue((t, controlID), out object state) ? state : null;

        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => GUI.LocalToScreen(guiPoint);

        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) => GUI.ScreenToLocal(screenPoint);

        public static Rect GUIToScreenRect(Rect guiRect) => GUI.LocalToScreen(guiRect);

        public static Rect ScreenToGUIRect(Rect screenRect)
        {
            Vector2 a = GUI.ScreenToLocal(screenRect.min);
            Vector2 b = GUI.ScreenToLocal(screenRect.max);
            return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        public static void ExitGUI() => throw new ExitGUIException();

        internal static void Reset()
        {
            States.Clear();
            keyboardControl = 0;
            hotControl = 0;
            NextControlId = 1;
        }
    }

    public sealed class ExitGUIException : Exception
    {
    }
}
