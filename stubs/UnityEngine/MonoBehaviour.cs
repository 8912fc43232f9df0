// Stand-in for Unity's MonoBehaviour: a scripted behaviour. The stand-in keeps every live one so that the
// frame loop (Frames.Run) can send Start, Update and OnGUI to it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Live behaviours that have woken, in the order they woke.
        internal static readonly List<MonoBehaviour> All = new List<MonoBehaviour>();

        internal static void Register(MonoBehaviour mono)
        {
            if (!All.Contains(mono))
                All.Add(mono);
        }

        internal static void Unregister(MonoBehaviour mono) => All.Remove(mono);
    }
}
