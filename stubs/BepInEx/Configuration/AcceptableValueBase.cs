// Stand-in for BepInEx's AcceptableValueBase: limits the values a setting may take.
using System;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public Type ValueType { get; }

        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        /// <summary>The nearest acceptable value to the given one.</summary>
        public abstract object Clamp(object value);

        /// <summary>The comment line written above the setting in the .cfg file.</summary>
        public abstract string ToDescriptionString();
    }
}
