using System;
using System.Collections.Generic;

namespace NetworkDetectiveHelper.Merger
{
    /// <summary>
    /// Merges the pushed computers' files into a scan. Shape only until issue 10.
    /// </summary>
    public class MergeEngine
    {
        public List<string> _logEntries = new List<string>();

        public MergeEngine(string workdir, string mergeOption, string mergeDomain)
        {
            throw new NotImplementedException("issue 10: MergeEngine");
        }

        public void MergeNow()
        {
            throw new NotImplementedException("issue 10: MergeEngine.MergeNow");
        }

        public void MergeFileScannerData(string dir)
        {
            throw new NotImplementedException("issue 10: MergeEngine.MergeFileScannerData");
        }
    }
}
