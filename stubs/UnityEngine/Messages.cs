// Stand-in part of Unity's scripting runtime: finds a behaviour's message methods (Awake, Start, Update,
// OnGUI, OnEnable, OnDisable, OnDestroy ...) by reflection, non-public included, and calls them. An exception
// in a message is logged and does not stop the frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, message), out MethodInfo found))
                    return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                {
                    found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (found != null)
                        break;
                }
                Cache[(type, message)] = found;
                return found;
            }
        }

        internal static bool Has(Behaviour target, string message) => Find(target.GetType(), message) != null;

        internal static void Send(Behaviour target, string message)
        {
            MethodInfo method = Find(target.GetType(), message);
            if (method == null)
                return;
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Frames.Report(e.InnerException ?? e, target);
            }
        }
    }
}
