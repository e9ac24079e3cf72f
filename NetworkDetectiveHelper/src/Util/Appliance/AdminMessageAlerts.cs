using System;

namespace NetworkDetectiveHelper.Util.Appliance
{
    /// <summary>
    /// Which admin messages a site wants, as bits of the site parameter AdminMessageAlerts. Each bit
    /// has two names: 008 uses the first, 009 the second.
    /// </summary>
    [Flags]
    public enum AdminMessageAlerts
    {
        ScanComplete = 1,
        ScanCompletion = ScanComplete,
        ScanFailed = 2,
        FailedScans = ScanFailed,
        NotificationError = 4,
        EmailNotificationError = NotificationError
    }
}
