namespace NetworkDetectiveHelper.Util.Appliance
{
    /// <summary>
    /// The alerts an appliance raises, by name. The older PlusBulletin flags carry some of the same
    /// names, which is how DailyAlert and IgnoreAlert map one to the other.
    /// </summary>
    public enum AlertType
    {
        None,
        UnauthorizedDevice,
        NewDomainUser,
        NewLocalAdministrator,
        MissingCriticalPatch,
        UnauthorizedWirelessConnection
    }
}
