// Stand-in for BepInEx's ConfigFile: the settings of one plug-in, kept in a BepInEx-style .cfg file.
// Save writes "[Section]" headers, "## description" and "# ..." comment lines and "Key = value" lines;
// Reload (and the constructor) reads them back. A value read for a setting that is not bound yet is kept
// as an orphan and applied when the setting is bound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        internal static readonly ManualLogSource Log = Logger.CreateLogSource("BepInEx");

        /// <summary>
        /// Nothing in this stub takes a lock, while BepInEx's ConfigFile guards binding, saving and
        /// reloading with one.
        /// </summary>
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin owner;
        private bool reloading;

        public string ConfigFilePath { get; }

        /// <summary>When true, every change of a setting and every new binding writes the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Raised after a setting of this file changed.</summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public bool ContainsKey(ConfigDefinition key) => entries.ContainsKey(key);

        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T)))
                throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system.");
            if (entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
            {
                if (existing is ConfigEntry<T> same) return same;
                throw new ArgumentException("The setting " + configDefinition + " is already bound with the type " + existing.SettingType.Name);
            }
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries.Add(configDefinition, entry);
            if (orphans.TryGetValue(configDefinition, out string text))
            {
                // The value read from the file before the setting was bound.
                orphans.Remove(configDefinition);
                bool wasReloading = reloading;
                reloading = true;
                try { entry.SetSerializedValue(text); }
                finally { reloading = wasReloading; }
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            entry = entries.TryGetValue(configDefinition, out ConfigEntryBase found) ? found as ConfigEntry<T> : null;
            return entry != null;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry) =>
            TryGetEntry(new ConfigDefinition(section, key), out entry);

        /// <summary>Writes every setting (and every orphaned value) to the file, sections in order.</summary>
        public void Save()
        {
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            using (var writer = new StreamWriter(ConfigFilePath, false, new System.Text.UTF8Encoding(false)))
            {
                if (owner != null)
                {
                    writer.WriteLine("## Settings file was created by plugin " + owner.Name + " v" + owner.Version);
                    writer.WriteLine("## Plugin GUID: " + owner.GUID);
                    writer.WriteLine();
                }
                var rows = entries.Select(e => (e.Key, Entry: e.Value, Text: (string)null))
                    .Concat(orphans.Select(o => (o.Key, Entry: (ConfigEntryBase)null, Text: o.Value)));
                foreach (var section in rows.GroupBy(r => r.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    writer.WriteLine("[" + section.Key + "]");
                    foreach (var row in section.OrderBy(r => r.Key.Key, StringComparer.Ordinal))
                    {
                        writer.WriteLine();
                        row.Entry?.WriteDescription(writer);
                        writer.WriteLine(row.Key.Key + " = " + (row.Entry != null ? row.Entry.GetSerializedValue() : row.Text));
                    }
                    writer.WriteLine();
                }
            }
        }

        /// <summary>Reads the file again: bound settings take its values, the rest are kept as orphans.</summary>
        public void Reload()
        {
            // No ConfigReloaded event is raised after the file is read, unlike BepInEx's
            // ConfigFile.
            reloading = true;
            try
            {
                orphans.Clear();
                string section = "";
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                    if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int equals = line.IndexOf('=');
                    if (equals <= 0) continue;
                    ConfigDefinition definition;
                    try { definition = new ConfigDefinition(section, line.Substring(0, equals).Trim()); }
                    catch (ArgumentException) { continue; }
                    string value = line.Substring(equals + 1).Trim();
                    if (entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                    else orphans[definition] = value;
                }
            }
            finally
            {
                reloading = false;
            }
        }

        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            if (SettingChanged != null)
            {
                var args = new SettingChangedEventArgs(changedEntry);
                // Each handler runs on its own, so one that throws is logged and does not stop the others.
                foreach (Delegate handler in SettingChanged.GetInvocationList())
                {
                    try { ((EventHandler<SettingChangedEventArgs>)handler)(sender, args); }
                    catch (Exception e) { Log.LogError("A SettingChanged handler of " + changedEntry.Definition + " failed: " + e); }
                }
            }
            if (SaveOnConfigSet && !reloading) Save();
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() =>
            entries.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
