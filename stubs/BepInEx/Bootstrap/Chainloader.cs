// Stand-in for BepInEx's Chainloader: the host hands it plug-in assemblies. Each [BepInPlugin] class is
// registered in PluginInfos, put on a new GameObject (AddComponent, which runs its Awake) and returned.
// Plug-ins load after the plug-ins they depend on; one whose hard dependency is missing or too old is
// skipped, as BepInEx does. Unload destroys a plug-in's GameObject (running its OnDestroy).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("BepInEx");
        private static readonly List<string> loadOrder = new List<string>();

        /// <summary>The loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static List<BaseUnityPlugin> LoadPlugins(IEnumerable<Assembly> assemblies)
        {
            var waiting = new List<PluginInfo>();
            foreach (Assembly assembly in assemblies)
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                    var metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata == null) continue;
                    if (PluginInfos.ContainsKey(metadata.GUID) || waiting.Any(w => w.Metadata.GUID == metadata.GUID))
                    {
                        Log.LogWarning("Skipping [" + metadata.Name + "] because a plugin with the GUID " + metadata.GUID + " is already loaded.");
                        continue;
                    }
                    waiting.Add(MakeInfo(type, metadata));
                }

            var loaded = new List<BaseUnityPlugin>();
            while (waiting.Count > 0)
            {
                // Next: a plug-in none of whose dependencies is still waiting to load.
                PluginInfo next = waiting.FirstOrDefault(w => w.Dependencies.All(d => waiting.All(o => o.Metadata.GUID != d.DependencyGUID)));
                if (next == null)
                {
                    foreach (PluginInfo stuck in waiting)
                        Log.LogError("Skipping [" + stuck + "] because its dependencies form a cycle.");
                    break;
                }
                waiting.Remove(next);
                BaseUnityPlugin plugin = LoadOne(next);
                if (plugin != null) loaded.Add(plugin);
            }
            return loaded;
        }

        private static BaseUnityPlugin LoadOne(PluginInfo info)
        {
            // Only hard dependencies and their versions are checked here; BepInEx also skips a
            // plug-in that declares a BepInIncompatibility with a loaded plug-in, which this stub
            // does not.
            var missing = info.Dependencies
                .Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0)
                .Where(d => !PluginInfos.TryGetValue(d.DependencyGUID, out PluginInfo there) || there.Instance == null ||
                            (there.Metadata.Version != null && there.Metadata.Version < d.MinimumVersion))
                .Select(d => d.DependencyGUID + " (v" + d.MinimumVersion + " or newer)")
                .ToList();
            if (missing.Count > 0)
            {
                Log.LogError("Could not load [" + info + "] because it has missing dependencies: " + string.Join(", ", missing));
                return null;
            }

            Log.LogInfo("Loading [" + info + "]");
            PluginInfos[info.Metadata.GUID] = info;
            // Each plug-in gets its own GameObject here, whereas BepInEx adds every plug-in to one
            // shared manager object.
            var holder = new GameObject(info.Metadata.Name);
            try
            {
                var plugin = (BaseUnityPlugin)holder.AddComponent(info.PluginType);
                loadOrder.Add(info.Metadata.GUID);
                return plugin;
            }
            catch (Exception e)
            {
                Log.LogError("Error loading [" + info + "]: " + e);
                PluginInfos.Remove(info.Metadata.GUID);
                info.Instance = null;
                UnityEngine.Object.DestroyImmediate(holder);
                return null;
            }
        }

        /// <summary>Destroys the plug-in's GameObject, which runs its OnDestroy, and forgets it.</summary>
        public static bool Unload(string guid)
        {
            if (!PluginInfos.TryGetValue(guid, out PluginInfo info)) return false;
            BaseUnityPlugin plugin = info.Instance;
            try
            {
                if (plugin != null) UnityEngine.Object.DestroyImmediate(plugin.gameObject);
            }
            catch (Exception e)
            {
                Log.LogError("Error unloading [" + info + "]: " + e);
            }
            info.Instance = null;
            PluginInfos.Remove(guid);
            loadOrder.Remove(guid);
            Log.LogInfo("Unloaded [" + info + "]");
            return true;
        }

        /// <summary>Unloads every plug-in, the last loaded first.</summary>
        public static void UnloadAll()
        {
            foreach (string guid in Enumerable.Reverse(loadOrder.ToList())) Unload(guid);
            foreach (string guid in PluginInfos.Keys.ToList()) Unload(guid);
        }

        internal static PluginInfo MakeInfo(Type type, BepInPlugin metadata) => new PluginInfo
        {
            Metadata = metadata,
            Dependencies = type.GetCustomAttributes<BepInDependency>().ToList(),
            PluginType = type,
        };
    }
}
