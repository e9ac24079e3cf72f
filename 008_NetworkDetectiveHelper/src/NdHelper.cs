using System;
using System.Collections.Generic;

namespace NetworkDetectiveHelper
{
    /// <summary>
    /// Shape only until issue 11.
    /// </summary>
    public static class NdHelper
    {
        /// <summary>Turns the service's scan flags into the collector's, in place.</summary>
        public static void TranslatePushScanFlags(List<string> flags)
        {
            throw new NotImplementedException("issue 11: NdHelper.TranslatePushScanFlags");
        }
    }
}
