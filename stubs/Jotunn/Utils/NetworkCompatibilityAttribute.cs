// Stand-in for Jotunn's NetworkCompatibility attribute: a plug-in declares whether both sides of a
// connection must have it and how closely their versions must match.
using System;

namespace Jotunn.Utils
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }

        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }
    }

    /// <summary>Which side of a connection must have the plug-in.</summary>
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod,
    }

    /// <summary>How much of the version number must match on both sides.</summary>
    public enum VersionStrictness
    {
        Patch,
    }
}
