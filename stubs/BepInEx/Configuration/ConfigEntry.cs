// Stand-in for BepInEx's ConfigEntry<T>: a typed setting. Setting Value clamps it to the acceptable
// values and, when it really changed, raises this entry's and the file's SettingChanged (and saves).
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            value = ClampValue(defaultValue);
        }

        public T Value
        {
            get => value;
            set
            {
                T clamped = ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(this.value, clamped)) return;
                this.value = clamped;
                RaiseOwnEvent();
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        // Each handler runs on its own, so one that throws is logged and does not stop the others.
        private void RaiseOwnEvent()
        {
            if (SettingChanged == null) return;
            foreach (Delegate handler in SettingChanged.GetInvocationList())
            {
                try { ((EventHandler)handler)(this, EventArgs.Empty); }
                catch (Exception e) { ConfigFile.Log.LogError("A SettingChanged handler of " + Definition + " failed: " + e); }
            }
        }
    }
}
