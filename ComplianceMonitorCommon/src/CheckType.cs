/*
 * Lists the kinds of compliance check; None is the zero default.
 */
namespace ComplianceMonitorCommon
{
    public enum CheckType
    {
        None,
        Policy,
        RegistryValue,
        DeviceInstallation,
        FileExistance,
        OpenPorts,
        Auditpol
    }
}
