#nullable disable
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace CyriTra.ConfigSync
{
    /// <summary>
    /// Server-owned gameplay configuration override. When the server's Enabled value is true,
    /// all binders of a mod receive one atomic admin-only sync from its server. Client files,
    /// disk changes, and client pushes cannot override the server or admin copy. When Enabled
    /// is false, each client receives its own disk defaults for those binders while its Enabled
    /// row remains locked to the server. The override is deliberately session-memory only; a
    /// client never writes the server's values back into its file.
    /// </summary>
    internal sealed class ServerConfigSync : IDisposable
    {
        private static Harmony hooks;
        private static readonly List<ServerConfigSync> instances = new List<ServerConfigSync>();
        internal static Func<float> Clock = () => Time.realtimeSinceStartup;
        private readonly ConfigFile config;
        private readonly string guid;
        private readonly Dictionary<ConfigEntryBase, ConfigurationManagerAttributes> gameplay =
            new Dictionary<ConfigEntryBase, ConfigurationManagerAttributes>();
        private readonly Dictionary<ConfigEntryBase, object> local = new Dictionary<ConfigEntryBase, object>();
        private readonly Dictionary<ConfigEntryBase, object> remote = new Dictionary<ConfigEntryBase, object>();
        private readonly Dictionary<ConfigurationManagerAttributes, (bool Admin, bool? Write, bool? Default)> originalTags =
            new Dictionary<ConfigurationManagerAttributes, (bool, bool?, bool?)>();
        private bool client;
        private bool ready;
        private bool receiving;
        private bool writing;
        private bool leaving;
        private bool disposed;
        private bool remoteEnabled = true;
        public ConfigEntry<bool> Enabled { get; }
        /// <summary>True while this client is in a session whose server has overridden gameplay settings.</summary>
        public bool IsServerControlled => client && (!ready || remoteEnabled);
        private static bool PlayerIsAdmin => SynchronizationManager.Instance.PlayerIsAdmin;
        public event Action Applied;
        /// <summary>
        /// Binds the ServerSync row and attaches this plugin's admin-only binders. Nothing hooks or
        /// synchronizes until all of those binds exist — call this after binding them, and
        /// <see cref="Refresh"/> for any group bound later. <see cref="Dispose"/> detaches it.
        /// </summary>
        public static ServerConfigSync Attach(BepInEx.BaseUnityPlugin plugin)
        {
            ServerConfigSync sync = new ServerConfigSync(plugin.Config, plugin.Info.Metadata.GUID);
            // Bind the push accessor while Jotunn's absence remains recoverable; once hooks below
            // execute, every runtime outcome is a bool and never escapes a Harmony patch.
            FindPush();
            bool installedHooks = false;
            try
            {
                // Patches are shared by all instances and installed only by the first Attach.
                if (hooks == null)
                {
                    hooks = new Harmony(plugin.Info.Metadata.GUID + ".computer-config-sync");
                    installedHooks = true;
                    hooks.Patch(AccessTools.Method(typeof(ZNet), "Start"),
                        prefix: new HarmonyMethod(typeof(ServerConfigSync), nameof(BeforeStart)) { priority = Priority.First });
                    hooks.Patch(AccessTools.Method(typeof(ZNet), "OnDestroy"),
                        prefix: new HarmonyMethod(typeof(ServerConfigSync), nameof(BeforeDestroy)) { priority = Priority.First },
                        postfix: new HarmonyMethod(typeof(ServerConfigSync), nameof(AfterDestroy)) { priority = Priority.Last });
                    hooks.Patch(AccessTools.Method(typeof(ConfigEntryBase), "GetSerializedValue"),
                        postfix: new HarmonyMethod(typeof(ServerConfigSync), nameof(AfterSerialize)) { priority = Priority.Last });
                    // Jotunn pushes admin edits only from its own config window's destroy hook,
                    // so an open settings menu could pick up another admin's push later with no
                    // cue. Ride the per-frame ZNet update to push while the menu is still open.
                    hooks.Patch(AccessTools.Method(typeof(ZNet), "Update"),
                        postfix: new HarmonyMethod(typeof(ServerConfigSync), nameof(AfterNetUpdate)));
                }
                return sync;
            }
            catch
            {
                // Unpatch only what this call installed; earlier instances still rely on existing
                // hooks.
                if (installedHooks)
                {
                    hooks?.UnpatchSelf();
                    hooks = null;
                }
                sync.Dispose();
                throw;
            }
        }
        internal ServerConfigSync(ConfigFile config, string guid)
        {
            // One policy per ConfigFile. A second would chain a second serializer and a second
            // revert handler on the same entries.
            if (instances.Any(p => p.config == config))
                throw new InvalidOperationException("Config already has a server sync policy.");
            this.config = config;
            this.guid = guid;
            Enabled = config.Bind("ServerSync", "Enabled", true,
                new ConfigDescription("Server-owned policy. True enforces server gameplay settings; false lets each player use local gameplay settings. Change on the host/server and reload its config. Client values cannot override the server policy.",
                null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            // Refresh skips Enabled, so its tag is remembered separately.
            Refresh();
            RememberTags(Tags(Enabled));
            config.SettingChanged += EntryChanged;
            instances.Add(this);
            SynchronizationManager.OnSyncingConfiguration += BeforeSync;
            SynchronizationManager.OnConfigurationSynchronized += AfterSync;
            SynchronizationManager.OnAdminStatusChanged += AdminChanged;
        }
        /// <summary>Recaptures admin-only binders. Call after gameplay/AzothRelic binders exist and before connecting.</summary>
        public void Refresh()
        {
            // BeginSession takes the local snapshot only for entries known at join, so an entry
            // added mid-session has no local key, and local[entry] would throw.
            if (client) throw new InvalidOperationException("Bind gameplay settings before connecting.");
            foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> binder in config)
            {
                ConfigEntryBase entry = binder.Value;
                if (entry == Enabled || gameplay.ContainsKey(entry)) continue;
                ConfigurationManagerAttributes tag = Tags(entry);
                // Only entries whose first ConfigurationManagerAttributes tag is admin-only are
                // synced; untagged entries are ignored.
                if (tag is { IsAdminOnly: true }) { gameplay.Add(entry, tag); RememberTags(tag); }
            }
        }
        internal void BeginSession(bool isClient)
        {
            client = isClient;
            ready = false;
            receiving = false;
            leaving = false;
            local.Clear();
            remote.Clear();
            remoteEnabled = true;
            foreach (ConfigEntryBase entry in gameplay.Keys)
                local[entry] = entry.BoxedValue;
            local[Enabled] = Enabled.BoxedValue;
            SetTags(true);
        }
        private void BeforeSync(object sender, SyncingConfigurationEventArgs args)
        {
            if (!client || leaving) return;
            receiving = true;
            // In local mode the entries hold the player's values, and the incoming sync is about
            // to overwrite them. Capture them now so AfterSync can restore them.
            if (ready && !remoteEnabled)
            {
                foreach (ConfigEntryBase entry in gameplay.Keys)
                    local[entry] = entry.BoxedValue;
            }
            SetTags(true);
            // Before the incoming data lands, put the last settled server values back on every
            // entry. Otherwise rows the push leaves out would still hold local values when
            // AfterSync copies all entries into remote.
            Write(() =>
            {
                if (ready)
                {
                    Enabled.Value = remoteEnabled;
                    foreach (KeyValuePair<ConfigEntryBase, object> row in remote)
                        row.Key.BoxedValue = row.Value;
                }
            });
        }
        private void AfterSync(object sender, ConfigurationSynchronizationEventArgs args)
        {
            if (!client)
            {
                // AdminOnly entries are file values on their own server. Tell their mod to
                // re-apply them; non-admin entries are local values and need nothing.
                if (args.UpdatedPluginGUIDs.Contains(guid)) Notify();
                return;
            }
            // Skip syncs BeforeSync ignored and any that arrive during teardown.
            if (!receiving || leaving) return;
            // Another plugin's sync, or a cancelled push. Undo the prelude written in BeforeSync.
            if (!args.UpdatedPluginGUIDs.Contains(guid))
            {
                if (ready)
                {
                    // A cancelled push still raises this event. If Enabled is present, restore
                    // its settled mode before ordinary binder events can capture an old mode.
                    if (!remoteEnabled)
                        Write(() => { foreach (ConfigEntryBase entry in gameplay.Keys) entry.BoxedValue = local[entry]; });
                    SetTags(remoteEnabled);
                }
                receiving = false;
                return;
            }
            // Enabled now holds the value the sync just applied.
            remoteEnabled = Enabled.Value;
            foreach (ConfigEntryBase entry in gameplay.Keys)
                remote[entry] = entry.BoxedValue;
            ready = true;
            // Local mode: the server copy is recorded above, then the player's own values go back
            // on the entries.
            if (!remoteEnabled)
                Write(() => { foreach (ConfigEntryBase entry in gameplay.Keys) entry.BoxedValue = local[entry]; });
            SetTags(remoteEnabled);
            receiving = false;
            Notify();
        }
        private void EntryChanged(object sender, SettingChangedEventArgs args)
        {
            // Own writes, a sync in progress and teardown all raise SettingChanged. Without the
            // writing check, the revert writes below would re-enter this handler.
            if (writing || leaving || receiving) return;
            ConfigEntryBase entry = args.ChangedSetting;
            if (entry != Enabled && !gameplay.ContainsKey(entry)) return;
            if (client)
            {
                // Before the first sync, the local value remains the join snapshot. Afterwards:
                // server mode owns gameplay; local mode owns and never sends this client's copy.
                if (!ready) return;
                if (entry == Enabled)
                {
                    // The Enabled row belongs to the server; a user change is refused and the
                    // settled value restored.
                    Write(() => Enabled.Value = remoteEnabled);
                }
                else if (remoteEnabled && PlayerIsAdmin)
                {
                    // The admin's edit becomes the new server value and is pushed after PushDelay.
                    remote[entry] = entry.BoxedValue;
                    SchedulePush();
                }
                else if (remoteEnabled)
                {
                    // A non-admin edit in server mode is reverted to the server value.
                    Write(() => entry.BoxedValue = remote[entry]);
                }
                else
                {
                    // A local-mode edit is kept as the player's value for disconnect and
                    // serialization.
                    local[entry] = entry.BoxedValue;
                }
            }
            Notify();
        }
        private void AdminChanged() { if (client && ready && !leaving) SetTags(remoteEnabled); }
        private void SetTags(bool synchronizeGameplay)
        {
            foreach (KeyValuePair<ConfigEntryBase, ConfigurationManagerAttributes> row in gameplay)
            {
                // On a server or host the rows always stay admin-only. On a client they stay
                // admin-only only while the server's mode enforces its values.
                row.Value.IsAdminOnly = !client | synchronizeGameplay;
                // Only non-admin clients in server mode are locked; an admin's edits are kept and
                // pushed.
                if (client) row.Value.ReadOnly = synchronizeGameplay && !PlayerIsAdmin;
            }
            ConfigurationManagerAttributes enabledTag = Tags(Enabled);
            enabledTag.IsAdminOnly = true;
            // Always read-only on a client: the settled server policy already applied when this
            // row rendered, and a client's own toggle must not change the real config file.
            if (client) enabledTag.ReadOnly = true;
        }
        private static ConfigurationManagerAttributes Tags(ConfigEntryBase entry) =>
            entry.Description.Tags.OfType<ConfigurationManagerAttributes>().FirstOrDefault();
        private void RememberTags(ConfigurationManagerAttributes tag)
        {
            if (!originalTags.ContainsKey(tag))
                originalTags.Add(tag, (tag.IsAdminOnly, tag.ReadOnly, tag.HideDefaultButton));
        }
        private void RestoreTags()
        {
            foreach (KeyValuePair<ConfigurationManagerAttributes, (bool, bool?, bool?)> row in originalTags)
            {
                row.Key.IsAdminOnly = row.Value.Item1;
                row.Key.ReadOnly = row.Value.Item2;
                row.Key.HideDefaultButton = row.Value.Item3;
            }
        }
        /// <summary>
        /// Can be nested: the previous flag is restored, so an inner Write cannot clear the guard
        /// early. Saving is paused so session values are never written to disk through BepInEx's
        /// auto-save.
        /// </summary>
        private void Write(Action action)
        {
            bool wasWriting = writing;
            bool autoSave = config.SaveOnConfigSet;
            writing = true;
            config.SaveOnConfigSet = false;
            try { action(); }
            finally
            {
                config.SaveOnConfigSet = autoSave;
                writing = wasWriting;
            }
        }
        internal void BeginDisconnect()
        {
            // Called on ZNet.OnDestroy before destruction: a server policy must not write local edits.
            // A pending user edit is abandoned rather than delivered over a session that has
            // already stopped syncing, which would otherwise land in the local file unreported.
            pushPending = false;
            if (!client) return;
            // Capture edits made in local mode before teardown, since EndDisconnect writes local
            // back onto the entries.
            if (ready && !remoteEnabled)
            {
                foreach (ConfigEntryBase entry in gameplay.Keys)
                    local[entry] = entry.BoxedValue;
            }
            leaving = true;
            SetTags(true);
        }
        internal void EndDisconnect()
        {
            // Only now, after syncing has stopped, do the entries get the player's values back,
            // inside Write so nothing is saved.
            if (client) Write(() => { foreach (KeyValuePair<ConfigEntryBase, object> row in local) row.Key.BoxedValue = row.Value; });
            client = false;
            ready = false;
            leaving = false;
            receiving = false;
            RestoreTags();
            local.Clear();
            remote.Clear();
            Notify();
        }
        /// <summary>
        /// On a client, every serialization of a synced entry, including the file save, writes the
        /// join snapshot rather than the live session value, so server values never reach the
        /// player's file. In settled local mode the live value is the player's own, so it is
        /// written as is.
        /// </summary>
        internal string SerializeLocal(ConfigEntryBase entry, string original)
        {
            if (!client || !local.TryGetValue(entry, out object value)) return original;
            if (ready && !remoteEnabled && !receiving && !writing && !leaving && entry != Enabled)
                value = entry.BoxedValue;
            return TomlTypeConverter.ConvertToString(value, entry.SettingType);
        }
        private static MethodInfo pushMethod;
        private static bool pushChecked;
        private static bool pushMissingLogged;
        private static bool pushPending;
        private static float pushDue;
        /// <summary>Delays in-settings admin pushes from keystroke cadence without delaying save.</summary>
        public const float PushDelay = 0.5f;

        private static MethodInfo FindPush()
        {
            // The lookup result, including null, is cached, so the warning appears once.
            if (pushChecked) return pushMethod;
            pushChecked = true;
            pushMethod = AccessTools.Method(typeof(SynchronizationManager), "SynchronizeChangedConfig");
            if (pushMethod == null)
                Jotunn.Logger.LogWarning("ServerConfigSync: Jotunn's config push (SynchronizeChangedConfig) was not found; in-game admin edits sync when the config window closes.");
            return pushMethod;
        }

        /// <summary>Pushes admin-window edits without closing the window; harmless without a valid admin/push API.</summary>
        public static bool PushAdminChanges()
        {
            // Cleared first, so a refused or failed push is not retried every frame.
            pushPending = false;
            if (!PlayerIsAdmin || !instances.Any(p => p.client && p.ready && !p.leaving)) return false;
            try
            {
                MethodInfo method = FindPush();
                if (method == null)
                {
                    if (!pushMissingLogged)
                    {
                        pushMissingLogged = true;
                        Jotunn.Logger.LogError("ServerConfigSync: Jotunn config push not found; admin edits stay local until the config window closes.");
                    }
                    return false;
                }
                method.Invoke(SynchronizationManager.Instance, null);
                return true;
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogError("ServerConfigSync admin push failed: " + e);
                return false;
            }
        }

        private static void SchedulePush()
        {
            pushPending = true;
            // Each edit moves the deadline. For example, edits at 10.0 and 10.3 produce a single
            // push at 10.8.
            pushDue = Clock() + PushDelay;
        }

        internal static void AfterNetUpdate()
        {
            if (pushPending && Clock() >= pushDue) PushAdminChanges();
        }

        private void Notify()
        {
            if (Applied == null) return;
            // Handlers run one by one, so a throwing handler does not skip the rest.
            foreach (Action handler in Applied.GetInvocationList().Cast<Action>())
            {
                try { handler(); }
                catch (Exception e)
                {
                    Jotunn.Logger.LogError("ServerConfigSync apply callback failed for " + guid +
                        " (" + (handler.Method.DeclaringType?.FullName ?? "?") + "): " + e);
                }
            }
        }
        private static void BeforeStart(ZNet __instance)
        {
            // Iterate a copy, because handlers may add or remove instances.
            foreach (ServerConfigSync sync in instances.ToArray()) sync.BeginSession(!__instance.IsServer());
        }
        private static void BeforeDestroy()
        {
            foreach (ServerConfigSync sync in instances.ToArray()) sync.BeginDisconnect();
        }
        private static void AfterDestroy()
        {
            foreach (ServerConfigSync sync in instances.ToArray()) sync.EndDisconnect();
        }
        private static void AfterSerialize(ConfigEntryBase __instance, ref string __result)
        {
            // Results are chained; only an instance holding a snapshot for this entry changes the
            // string.
            foreach (ServerConfigSync sync in instances)
                __result = sync.SerializeLocal(__instance, __result);
        }
        public void Dispose()
        {
            if (disposed) return;
            // Do not save session values back under server authority or admin rows.
            BeginDisconnect();
            EndDisconnect();
            disposed = true;
            config.SettingChanged -= EntryChanged;
            SynchronizationManager.OnSyncingConfiguration -= BeforeSync;
            SynchronizationManager.OnConfigurationSynchronized -= AfterSync;
            SynchronizationManager.OnAdminStatusChanged -= AdminChanged;
            instances.Remove(this);
            // The last instance removes the shared patches.
            if (instances.Count == 0)
            {
                hooks?.UnpatchSelf();
                hooks = null;
            }
        }
    }
}
