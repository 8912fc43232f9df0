// Stand-in for BepInEx's BepInDependency attribute: another plug-in that must load first.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            /// <summary>The plug-in is not loaded without the dependency.</summary>
            HardDependency = 1,
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        /// <summary>The lowest version accepted; 0.0 accepts any.</summary>
        public Version MinimumVersion { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
            MinimumVersion = new Version(0, 0);
        }

        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) : this(DependencyGUID)
        {
            MinimumVersion = new Version(MinimumDependencyVersion);
        }
    }
}
