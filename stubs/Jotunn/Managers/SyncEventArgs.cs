// Stand-in for the event arguments of Jotunn's config sync: raised before (Syncing) and after
// (Synchronized) received settings are applied, naming the plug-ins whose settings came in.
using System;
using System.Collections.Generic;

namespace Jotunn.Managers
{
    public class SyncingConfigurationEventArgs : EventArgs
    {
        public HashSet<string> UpdatedPluginGUIDs { get; }

        public SyncingConfigurationEventArgs(HashSet<string> updatedPluginGUIDs)
        {
            UpdatedPluginGUIDs = updatedPluginGUIDs;
        }
    }

    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public HashSet<string> UpdatedPluginGUIDs { get; }

        public ConfigurationSynchronizationEventArgs(HashSet<string> updatedPluginGUIDs)
        {
            UpdatedPluginGUIDs = updatedPluginGUIDs;
        }
    }
}
