using Microsoft.Win32;

namespace ComplianceMonitorDetective.DataMiners
{
    /// <summary>
    /// Pattern: a setting of the device installation restrictions policy, e.g. DenyDeviceIDs. The value is the
    /// setting, followed by the entries of its list (the subkey of the same name), comma-separated.
    /// </summary>
    public class DeviceInstallationMiner : IDataMiner
    {
        private const string restrictionsKey = @"SOFTWARE\Policies\Microsoft\Windows\DeviceInstall\Restrictions";

        public string Mine(string checkPattern)
        {
            return RegistryValueMiner.ReadValue(RegistryHive.LocalMachine, restrictionsKey, checkPattern, checkPattern);
        }
    }
}
