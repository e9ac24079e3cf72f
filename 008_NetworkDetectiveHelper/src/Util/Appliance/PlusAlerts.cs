using System.Collections.Generic;

namespace NetworkDetectiveHelper.Util.Appliance
{
    /// <summary>
    /// A site's alert configuration (the root of alert.config). Its other members come with issue 10.
    /// </summary>
    public class PlusAlerts
    {
        public List<string> AppliedPoliciesEx = new List<string>();
    }
}
