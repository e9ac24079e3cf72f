/*
 * Two enums number the detector policies. DetectorPolicyType holds 23 policies at values 0 to 22.
 * DetectorPolicyTypeEx repeats those names at the same values and adds more policies from 23 to
 * 38. Because the shared part lines up, an integer or a cast from one type names the same policy
 * in the other for 0 to 22. A DetectorPolicyTypeEx value above 22 cast to DetectorPolicyType has
 * no name, so Enum.IsDefined returns false and ToString gives the digits.
 */
using System;

using System.Windows.Forms;
using System.ServiceModel;
using System.Xml.Serialization;

namespace NetworkDetectiveHelper.Util.Appliance.DetectorPolicies
{
    /// <summary>
    /// Each member has an explicit value, so a stored integer maps back to the same policy; the XML
    /// form (XmlSerializer, as DailyAlert is saved) holds the names, so neither numbers nor names may change.
    /// </summary>
    [Serializable]
    public enum DetectorPolicyType
    {
        /// <summary>
        /// Values run from 0 in steps of one with no gaps, so 22 is the highest defined member, and
        /// DetectorPolicyTypeEx matches this numbering member for member.
        /// </summary>
        AuthorizeNewDevicesAddToRestrictedNetworks = 0,

        ChangesOnLockedDownComputersStrictlyControlled = 1,

        DetectNetworkChangesToInternalNetworks = 2,

        DetectNetworkChangesToInternalWirelessNetworks = 3,

        InstallCriticalPatchesForDmzComputersWithin30Days = 4,

        InstallCriticalPatchesForNetworkComputersWithin30Days = 5,

        InvestigateSuspiciousLogonsByUser = 6,

        InvestigateSuspiciousLogonsToComputer = 7,

        OnlyAuthorizedWirelessNetworks = 8,

        OnlyConnectToAuthorizedPrinters = 9,

        RemediateHighSeverityInternalVulnerabilities = 10,

        RemediateMediumSeverityInternalVulnerabilities = 11,

        RestrictAccessToAccountingComputers = 12,

        RestrictAccessToAdminOnlyRestrictedComputersToITAdministrators = 13,

        RestrictAccessToBusinessOwnerComputers = 14,

        RestrictAccessToComputersContainingEphiToAuthorizedUsers = 15,

        RestrictAccessToSystemsInCdeToAuthorizedUsers = 16,

        RestrictInternetAccessForComputers = 17,

        RestrictITAdministrativeAccessToMinimumNecessary = 18,

        RestrictUsersNotAuthorizedToLogIntoMultipleComputers = 19,

        StrictlyControlNewLocalAdministrators = 20,

        StrictlyControlNewUsersToDomain = 21,

        UsersShouldOnlyAccessAuthorizedSystem = 22
    }

    /// <summary>
    /// The first 23 members must stay identical in name and value to DetectorPolicyType, or the
    /// casts between the two enums stop naming the same policy; for example,
    /// (DetectorPolicyType)DetectorPolicyTypeEx.OnlyAuthorizedWirelessNetworks is 8,
    /// OnlyAuthorizedWirelessNetworks.
    /// </summary>
    public enum DetectorPolicyTypeEx
    {
        AuthorizeNewDevicesAddToRestrictedNetworks = 0,

        ChangesOnLockedDownComputersStrictlyControlled = 1,

        DetectNetworkChangesToInternalNetworks = 2,

        DetectNetworkChangesToInternalWirelessNetworks = 3,

        InstallCriticalPatchesForDmzComputersWithin30Days = 4,

        InstallCriticalPatchesForNetworkComputersWithin30Days = 5,

        InvestigateSuspiciousLogonsByUser = 6,

        InvestigateSuspiciousLogonsToComputer = 7,

        OnlyAuthorizedWirelessNetworks = 8,

        OnlyConnectToAuthorizedPrinters = 9,

        RemediateHighSeverityInternalVulnerabilities = 10,

        RemediateMediumSeverityInternalVulnerabilities = 11,

        RestrictAccessToAccountingComputers = 12,

        RestrictAccessToAdminOnlyRestrictedComputersToITAdministrators = 13,

        RestrictAccessToBusinessOwnerComputers = 14,

        RestrictAccessToComputersContainingEphiToAuthorizedUsers = 15,

        RestrictAccessToSystemsInCdeToAuthorizedUsers = 16,

        RestrictInternetAccessForComputers = 17,

        RestrictITAdministrativeAccessToMinimumNecessary = 18,

        RestrictUsersNotAuthorizedToLogIntoMultipleComputers = 19,

        StrictlyControlNewLocalAdministrators = 20,

        StrictlyControlNewUsersToDomain = 21,

        UsersShouldOnlyAccessAuthorizedSystem = 22,

        /// <summary>
        /// Values from 23 on exist only in this enum and have no named counterpart in
        /// DetectorPolicyType.
        /// </summary>
        StrictlyControlClearingOfEventLogs = 23,

        StrictlyControlUsersRemovedFromDomain = 24,

        EnableScreenLockOnSensitiveComputer = 25,

        EnableScreenLockForSensitiveUser = 26,

        StrictlyControlDnsOnLockedDownNetworks = 27,

        StrictlyControlChangesToGpo = 28,

        StrictlyControlChangesToDefaultGpo = 29,

        OnlyStorePiiOnSensitiveComputer = 30,

        StrictlyControlNewUserProfiles = 31,

        OnlyStoreEphiOnDesignatedSystems = 32,

        OnlyStoreCardholderDataOnDesignatedSystems = 33,

        /// <summary>
        /// Values 34 to 38 continue the same unbroken sequence, and the trailing comma after the
        /// last member is allowed by C#.
        /// </summary>
        ABDSScan = 34,

        UnitrendsBackupAllWindowsServers = 35,

        UnitrendsBackupAllHyperVServers = 36,

        UnitrendsBackupAllVMwareServers = 37,

        UnitrendsBackupFailed = 38,
    }
}
