// Stand-in for BepInEx's ConfigDefinition: the section and key that name a setting in a .cfg file.
using System;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Check(section, nameof(section), "[]");
            Check(key, nameof(key), "=");
            Section = section;
            Key = key;
        }

        // Text that would break the file's "[Section]" and "Key = value" lines is refused.
        private static void Check(string text, string name, string forbidden)
        {
            if (text == null) throw new ArgumentNullException(name);
            if (text.Trim() != text) throw new ArgumentException("Cannot start or end with whitespace: " + text, name);
            if (text.Length == 0) throw new ArgumentException("Cannot be empty", name);
            if (text.StartsWith("#", StringComparison.Ordinal)) throw new ArgumentException("Cannot start with #: " + text, name);
            if (text.IndexOfAny(("\n\r\t\\\"'" + forbidden).ToCharArray()) >= 0)
                throw new ArgumentException("Contains a character not allowed in a config file: " + text, name);
        }

        public bool Equals(ConfigDefinition other) =>
            other != null && string.Equals(Section, other.Section, StringComparison.Ordinal) && string.Equals(Key, other.Key, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);

        public override int GetHashCode() => (Section, Key).GetHashCode();

        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);

        public override string ToString() => Section + "." + Key;
    }
}
