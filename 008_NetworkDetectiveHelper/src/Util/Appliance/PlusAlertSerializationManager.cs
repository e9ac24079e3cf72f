using System;

namespace NetworkDetectiveHelper.Util.Appliance
{
    /// <summary>
    /// Shape only until issue 10.
    /// </summary>
    public class PlusAlertSerializationManager
    {
        public static PlusAlerts BytesToPlusAlerts(byte[] bytes)
        {
            throw new NotImplementedException("issue 10: PlusAlertSerializationManager.BytesToPlusAlerts");
        }
    }
}
