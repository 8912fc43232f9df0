// Stand-in for BepInEx's PluginInfo: what the chain loader knows of a loaded plug-in.
using System.Collections.Generic;

namespace BepInEx
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; }
        /// <summary>The live plug-in component; null once it is unloaded.</summary>
        public BaseUnityPlugin Instance { get; internal set; }
        internal System.Type PluginType { get; set; }

        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }
}
