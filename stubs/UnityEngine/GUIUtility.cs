// Stand-in for Unity's GUIUtility: control ids, the keyboard control, and the per-control state objects
// (none is made here, so a query finds none).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIUtility
    {
        private static readonly Dictionary<(Type, int), object> States = new Dictionary<(Type, int), object>();
        internal static int NextControlId = 1;

        public static int keyboardControl { get; set; }

        public static int GetControlID(FocusType focus) => NextControlId++;

        public static object QueryStateObject(Type t, int controlID) =>
            States.TryGetValue((t, controlID), out object state) ? state : null;
    }
}
