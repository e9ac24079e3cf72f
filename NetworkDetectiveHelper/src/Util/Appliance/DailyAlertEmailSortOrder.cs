/*
 * The order a daily alert email lists entries in: by alert type or by computer.
 */
namespace NetworkDetectiveHelper.Util.Appliance
{
    public enum DailyAlertEmailSortOrder
    {
        ByAlertType,
        ByComputer
    }
}
