/*
 * Reads registry values as text for RegistryValueMiner rules and, through ReadValue, for
 * DeviceInstallationMiner. Mine splits the pattern into hive, key path and value name; ReadValue
 * opens the key in the 64-bit view, and Format turns each value into a string.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace ComplianceMonitorDetective.DataMiners
{
    /// <summary>
    /// Pattern "HIVE\key path:value name", e.g. HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\Personalization:NoLockScreenCamera.
    /// The value as text; empty when the key or value is missing.
    /// </summary>
    public class RegistryValueMiner : IDataMiner
    {
        /// <summary>
        /// Both full hive names and their short forms are accepted, in any letter case.
        /// </summary>
        private static readonly Dictionary<string, RegistryHive> hives = new Dictionary<string, RegistryHive>(StringComparer.OrdinalIgnoreCase)
        {
            { "HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine }, { "HKLM", RegistryHive.LocalMachine },
            { "HKEY_CURRENT_USER", RegistryHive.CurrentUser }, { "HKCU", RegistryHive.CurrentUser },
            { "HKEY_USERS", RegistryHive.Users }, { "HKU", RegistryHive.Users }
        };

        public string Mine(string checkPattern)
        {
            // For HKLM\SOFTWARE\X:Y, the colon splits off the value name Y and the slash splits
            // the hive HKLM from the key path SOFTWARE\X. A pattern without either, or with an
            // unknown hive, throws, and Collect logs that rule and leaves it out.
            int colon = checkPattern.IndexOf(':');
            string keyPath = checkPattern.Substring(0, colon);
            int slash = keyPath.IndexOf('\\');
            return ReadValue(hives[keyPath.Substring(0, slash)], keyPath.Substring(slash + 1), checkPattern.Substring(colon + 1), null);
        }

        /// <summary>
        /// The value of the key, followed, when listKey names a subkey of it, by that subkey's values.
        /// </summary>
        internal static string ReadValue(RegistryHive hive, string keyPath, string valueName, string listKey)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (RegistryKey key = baseKey.OpenSubKey(keyPath))
            {
                if (key == null)
                    return string.Empty;
                // A missing value formats as empty, so with a list the result can begin with a
                // comma.
                var parts = new List<string> { Format(key.GetValue(valueName)) };
                using (RegistryKey list = listKey == null ? null : key.OpenSubKey(listKey))
                    if (list != null)
                        foreach (string name in list.GetValueNames())
                            parts.Add(Format(list.GetValue(name)));
                return string.Join(",", parts);
            }
        }

        private static string Format(object value)
        {
            // Multi-string values are comma-joined, and binary ones become hyphen-separated hex
            // pairs such as 01-0A.
            if (value is string[] strings)
                return string.Join(",", strings);
            if (value is byte[] bytes)
                return BitConverter.ToString(bytes);
            return value?.ToString() ?? string.Empty;
        }
    }
}
