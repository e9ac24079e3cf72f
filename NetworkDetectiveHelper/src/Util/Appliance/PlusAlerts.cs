using System;
using System.Collections.Generic;

namespace NetworkDetectiveHelper.Util.Appliance
{
    /// <summary>
    /// A site's alert configuration (the root of alert.config): the policies applied to the site
    /// by name, e.g. ABDSScan.
    /// </summary>
    [Serializable]
    public class PlusAlerts
    {
        public List<string> AppliedPoliciesEx = new List<string>();
    }
}
