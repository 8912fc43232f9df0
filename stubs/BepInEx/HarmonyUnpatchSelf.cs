// Stand-in for HarmonyX's Harmony.UnpatchSelf, which BepInEx ships and Lib.Harmony lacks: removes every
// patch of this Harmony id. Two games may run in one process, each in its own AssemblyLoadContext, sharing
// one 0Harmony and the same ids, so only methods declared in this game's own load context are unpatched.
using System;
using System.Linq;
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyUnpatchSelf
    {
        // AssemblyLoadContext is not part of netstandard2.1, so the runtime's GetLoadContext is found by name.
        private static readonly MethodInfo GetLoadContext =
            (typeof(object).Assembly.GetType("System.Runtime.Loader.AssemblyLoadContext")
             ?? Type.GetType("System.Runtime.Loader.AssemblyLoadContext, System.Runtime.Loader"))
            ?.GetMethod("GetLoadContext", new[] { typeof(Assembly) });

        public static void UnpatchSelf(this Harmony harmony)
        {
            object own = ContextOf(typeof(HarmonyUnpatchSelf).Assembly);
            foreach (MethodBase method in Harmony.GetAllPatchedMethods().ToList())
            {
                Assembly declaring = method.DeclaringType?.Assembly ?? method.Module.Assembly;
                if (!Equals(ContextOf(declaring), own)) continue;
                Patches info = Harmony.GetPatchInfo(method);
                if (info != null && info.Owners.Contains(harmony.Id))
                    harmony.Unpatch(method, HarmonyPatchType.All, harmony.Id);
            }
        }

        // Null on a runtime without load contexts, where every assembly counts as the same context.
        private static object ContextOf(Assembly assembly) => GetLoadContext?.Invoke(null, new object[] { assembly });
    }
}
