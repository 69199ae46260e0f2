// Stand-in for the maker's framework: registry access that returns null instead of throwing.
using System;
using Common.Core.Filtration;
using Microsoft.Win32;

namespace Common.WinInterop.Helpers
{
    public static class RegistryHelper
    {
        public static RegistryKey SafeOpenSubKey(RegistryKey key, string name, bool writable)
        {
            try
            {
                return key == null ? null : key.OpenSubKey(name, writable);
            }
            catch
            {
                return null;
            }
        }

        public static RegistryKey SafeCreateSubKey(RegistryKey key, string name)
        {
            try
            {
                return key == null ? null : key.CreateSubKey(name);
            }
            catch
            {
                return null;
            }
        }

        public static object SafeGetValue(RegistryKey key, string name, object defaultValue = null, RegistryValueOptions options = RegistryValueOptions.None)
        {
            try
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue, options);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>Returns the first subkey whose values match the filter, or null.</summary>
        public static RegistryKey FindSubKey(RegistryKey key, bool writable, FilterExpression filter)
        {
            if (key == null)
                return null;
            foreach (var name in key.GetSubKeyNames())
            {
                var subKey = SafeOpenSubKey(key, name, writable);
                if (subKey == null)
                    continue;
                if (filter.Evaluate(valueName => SafeGetValue(subKey, valueName)))
                    return subKey;
                subKey.Close();
            }
            return null;
        }
    }
}
