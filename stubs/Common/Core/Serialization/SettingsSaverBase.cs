// Stand-in for the maker's framework: loads and saves a settings object.
using System;

namespace Common.Core.Serialization
{
    public abstract class SettingsSaverBase
    {
        /// <summary>Returns the stored settings of the given type, or null when there are none or they cannot be read.</summary>
        public abstract object LoadSettings(Type settingsType, object context);

        public abstract bool SaveSettings(object settings, object context);
    }
}
