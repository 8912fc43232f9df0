// Stand-in for the event arguments of Jotunn's config sync: raised before (Syncing) and after
// (Synchronized) received settings are applied, naming the plug-ins whose settings came in.
using System;
using System.Collections.Generic;

namespace Jotunn.Managers
{
    public class SyncingConfigurationEventArgs : EventArgs
    {
        /// <summary>True for the settings a server sends when a client joins.</summary>
        public bool InitialSynchronization { get; }
        public HashSet<string> UpdatedPluginGUIDs { get; }

        public SyncingConfigurationEventArgs(bool initialSynchronization, HashSet<string> updatedPluginGUIDs)
        {
            InitialSynchronization = initialSynchronization;
            UpdatedPluginGUIDs = updatedPluginGUIDs;
        }
    }

    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
        /// <summary>True for the settings a server sends when a client joins.</summary>
        public bool InitialSynchronization { get; }
        public HashSet<string> UpdatedPluginGUIDs { get; }

        public ConfigurationSynchronizationEventArgs(bool initialSynchronization, HashSet<string> updatedPluginGUIDs)
        {
            InitialSynchronization = initialSynchronization;
            UpdatedPluginGUIDs = updatedPluginGUIDs;
        }
    }
}
