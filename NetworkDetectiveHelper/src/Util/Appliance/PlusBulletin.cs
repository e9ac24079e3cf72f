using System;

namespace NetworkDetectiveHelper.Util.Appliance
{
    /// <summary>The older flag form of the selected alerts; each name is also an AlertType name.</summary>
    [Flags]
    public enum PlusBulletin
    {
        UnauthorizedDevice = 1,
        NewDomainUser = 2,
        NewLocalAdministrator = 4
    }
}
