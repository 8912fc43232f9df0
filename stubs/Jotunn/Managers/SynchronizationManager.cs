// Stand-in for Jotunn's SynchronizationManager: server-controlled settings over the game's network.
// Settings tagged ConfigurationManagerAttributes { IsAdminOnly = true } belong to the server:
// - when a client joins, the server sends it those settings of every plug-in (Chainloader.PluginInfos);
//   the client raises OnSyncingConfiguration, applies the ones that are admin-only on its side, then
//   raises OnConfigurationSynchronized;
// - who is an admin is the game's admin list (ZNet.SetAdmin on the server, which tells the client):
//   PlayerIsAdmin follows ZNet.LocalPlayerIsAdmin, and the server takes settings only from admins;
// - SynchronizeChangedConfig sends the admin-only settings that changed since the last sync: an admin
//   client's go to the server, which applies them and passes them on to the other clients; the
//   server's own go to every client.
// Jotunn's Main plug-in calls Update every frame; it registers the routed calls on each new ZNet,
// notices clients joining and leaving and, on the server, sends its own changed settings (set in game
// or reloaded from the file) to the clients. PackConfig/ApplyConfig are the traffic itself.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace Jotunn.Managers
{
    public class SynchronizationManager
    {
        private const string ConfigRpc = "Jotunn_ConfigSync";

        private static SynchronizationManager instance;
        public static SynchronizationManager Instance => instance ??= new SynchronizationManager();

        /// <summary>Raised on a game that received settings, before they are applied.</summary>
        public static event EventHandler<SyncingConfigurationEventArgs> OnSyncingConfiguration;

        /// <summary>Raised on a game that received settings, after they are applied.</summary>
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        /// <summary>Raised when PlayerIsAdmin changes.</summary>
        public static event Action OnAdminStatusChanged;

        /// <summary>True on the server; on a client, whether the server's admin list names its player.</summary>
        public bool PlayerIsAdmin { get; private set; }

        // The text of each admin-only setting as last sent or received, to find what changed.
        private readonly Dictionary<ConfigEntryBase, string> lastSynced = new Dictionary<ConfigEntryBase, string>();
        // Server side: the clients already sent their settings.
        private readonly HashSet<long> knownPeers = new HashSet<long>();
        private ZNet seenNet;
        private ZRoutedRpc registeredOn;

        private SynchronizationManager()
        {
        }

        // ---- the frame ----

        /// <summary>Called every frame by Jotunn's Main plug-in.</summary>
        internal void Update()
        {
            ZNet net = ZNet.instance;
            if (net != seenNet)
            {
                seenNet = net;
                knownPeers.Clear();
                lastSynced.Clear();
                if (net != null && net.IsServer()) RecordBaseline();
            }
            // ZNet drops a client's admin status when it loses its server.
            SetPlayerIsAdmin(net != null && net.LocalPlayerIsAdmin());
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc != null && rpc != registeredOn)
            {
                registeredOn = rpc;
                rpc.Register<ZPackage>(ConfigRpc, RPC_Config);
            }
            if (net == null || !net.IsServer()) return;
            WatchClients(net);
            SynchronizeChangedConfig();
        }

        // A newly joined client gets every admin-only setting.
        private void WatchClients(ZNet net)
        {
            List<ZNetPeer> peers = net.GetPeers();
            foreach (ZNetPeer peer in peers)
            {
                if (!knownPeers.Add(peer.m_uid)) continue;
                Send(peer.m_uid, ConfigRpc, PackConfig(true, AdminOnlyEntries()));
            }
            knownPeers.RemoveWhere(uid => peers.All(p => p.m_uid != uid));
        }

        private void SetPlayerIsAdmin(bool isAdmin)
        {
            if (PlayerIsAdmin == isAdmin) return;
            PlayerIsAdmin = isAdmin;
            Logger.LogInfo("Admin status changed: " + (isAdmin ? "admin" : "not an admin"));
            OnAdminStatusChanged?.Invoke();
        }

        // ---- pushing changes ----

        /// <summary>
        /// Sends the admin-only settings that changed since the last sync: from an admin client to the
        /// server, from the server to every client. Nothing is sent by a non-admin client or without a link;
        /// a server without clients only takes note, as a joining client gets every setting.
        /// </summary>
        public void SynchronizeChangedConfig()
        {
            ZNet net = ZNet.instance;
            if (net == null) return;
            var changed = AdminOnlyEntries()
                .Where(e => !lastSynced.TryGetValue(e.Entry, out string text) || text != Serialize(e.Entry))
                .ToList();
            if (changed.Count == 0) return;
            int receivers = 1;
            if (net.IsServer())
            {
                List<ZNetPeer> peers = net.GetPeers();
                receivers = peers.Count;
                ZPackage pkg = PackConfig(false, changed);
                foreach (ZNetPeer peer in peers) Send(peer.m_uid, ConfigRpc, pkg);
            }
            else
            {
                ZNetPeer server = net.GetServerPeer();
                if (server == null) return;
                if (!PlayerIsAdmin)
                {
                    Logger.LogWarning("Only an admin can change the server's settings; " + changed.Count + " change(s) not sent.");
                    return;
                }
                Send(server.m_uid, ConfigRpc, PackConfig(false, changed));
            }
            foreach (var (_, entry) in changed) lastSynced[entry] = Serialize(entry);
            if (receivers > 0) Logger.LogInfo("Sent " + changed.Count + " changed admin-only setting(s).");
        }

        // ---- the traffic ----

        /// <summary>
        /// Packs the given settings: whether this is a joining client's first sync, then per setting
        /// the plug-in GUID, section, key and value text.
        /// </summary>
        public ZPackage PackConfig(bool initial, IEnumerable<(string Guid, ConfigEntryBase Entry)> entries)
        {
            var rows = entries.ToList();
            var pkg = new ZPackage();
            pkg.Write(initial);
            pkg.Write(rows.Count);
            foreach (var (guid, entry) in rows)
            {
                pkg.Write(guid);
                pkg.Write(entry.Definition.Section);
                pkg.Write(entry.Definition.Key);
                pkg.Write(Serialize(entry));
            }
            return pkg;
        }

        /// <summary>
        /// Applies a package made by PackConfig: raises OnSyncingConfiguration, sets each setting that
        /// exists here and is admin-only here, then raises OnConfigurationSynchronized. Returns the GUIDs
        /// of the plug-ins the package named that are loaded here.
        /// </summary>
        public HashSet<string> ApplyConfig(ZPackage pkg)
        {
            bool initial = pkg.ReadBool();
            int count = pkg.ReadInt();
            var rows = new List<(string Guid, ConfigDefinition Definition, string Value)>();
            for (int i = 0; i < count; i++)
            {
                string guid = pkg.ReadString();
                string section = pkg.ReadString();
                string key = pkg.ReadString();
                rows.Add((guid, new ConfigDefinition(section, key), pkg.ReadString()));
            }
            var guids = new HashSet<string>(rows.Select(r => r.Guid).Where(g => ConfigOf(g) != null));

            Raise(() => OnSyncingConfiguration?.Invoke(this, new SyncingConfigurationEventArgs(new HashSet<string>(guids))), "OnSyncingConfiguration");
            int applied = 0;
            foreach (var (guid, definition, value) in rows)
            {
                ConfigFile config = ConfigOf(guid);
                if (config == null || !config.ContainsKey(definition)) continue;
                ConfigEntryBase entry = config[definition];
                // Read after OnSyncingConfiguration, whose handlers may change the tags.
                if (!IsAdminOnly(entry)) continue;
                entry.SetSerializedValue(value);
                lastSynced[entry] = value;
                applied++;
            }
            Logger.LogDebug("Applied " + applied + " of " + rows.Count + " received setting(s)" + (initial ? " (initial sync)" : ""));
            Raise(() => OnConfigurationSynchronized?.Invoke(this, new ConfigurationSynchronizationEventArgs(new HashSet<string>(guids))), "OnConfigurationSynchronized");
            return guids;
        }

        private void RPC_Config(long sender, ZPackage pkg)
        {
            ZNet net = ZNet.instance;
            if (net == null || sender == net.GetUID()) return;
            if (!net.IsServer())
            {
                // A client takes settings only from its server.
                if (net.GetServerPeer()?.m_uid == sender) ApplyConfig(pkg);
                return;
            }
            if (!net.IsAdmin(sender))
            {
                // Refused: the client gets the server's values of what it tried to change.
                Logger.LogWarning("Settings from " + sender + " refused: that player is not an admin.");
                var tried = new HashSet<(string, string, string)>();
                pkg.ReadBool();
                int count = pkg.ReadInt();
                for (int i = 0; i < count; i++)
                {
                    tried.Add((pkg.ReadString(), pkg.ReadString(), pkg.ReadString()));
                    pkg.ReadString();
                }
                var current = AdminOnlyEntries().Where(e => tried.Contains((e.Guid, e.Entry.Definition.Section, e.Entry.Definition.Key)));
                Send(sender, ConfigRpc, PackConfig(false, current));
                return;
            }
            byte[] bytes = pkg.GetArray();
            ApplyConfig(new ZPackage(bytes));
            // Passed on to the other clients.
            foreach (ZNetPeer peer in net.GetPeers())
                if (peer.m_uid != sender) Send(peer.m_uid, ConfigRpc, new ZPackage(bytes));
        }

        // ---- helpers ----

        private static void Send(long target, string method, object argument)
        {
            ZRoutedRpc.instance?.InvokeRoutedRPC(target, method, argument);
        }

        // The server's values as its clients get them when they join.
        private void RecordBaseline()
        {
            foreach (var (_, entry) in AdminOnlyEntries()) lastSynced[entry] = Serialize(entry);
        }

        // Every admin-only setting of every loaded plug-in.
        private static IEnumerable<(string Guid, ConfigEntryBase Entry)> AdminOnlyEntries()
        {
            foreach (var info in Chainloader.PluginInfos.Values.ToList())
            {
                if (info.Instance == null) continue;
                foreach (var row in info.Instance.Config)
                    if (IsAdminOnly(row.Value)) yield return (info.Metadata.GUID, row.Value);
            }
        }

        private static bool IsAdminOnly(ConfigEntryBase entry) =>
            entry.Description.Tags.OfType<ConfigurationManagerAttributes>().FirstOrDefault() is { IsAdminOnly: true };

        private static ConfigFile ConfigOf(string guid) =>
            Chainloader.PluginInfos.TryGetValue(guid, out var info) && info.Instance != null ? info.Instance.Config : null;

        // The live value; the file's text (GetSerializedValue) may be something else on a client.
        private static string Serialize(ConfigEntryBase entry) => TomlTypeConverter.ConvertToString(entry.BoxedValue, entry.SettingType);

        // A handler that throws is logged and does not stop the sync.
        private static void Raise(Action raise, string name)
        {
            try { raise(); }
            catch (Exception e) { Logger.LogError(name + " handler failed: " + e); }
        }
    }
}
