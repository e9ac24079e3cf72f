using System;
using System.Collections.Generic;
using Utility;

namespace NetworkDetectiveInspector.Threads.Reporter
{
    /// <summary>
    /// Lists and downloads a connector's files. Shape only until issue 12.
    /// </summary>
    public class AwsHelper
    {
        public AwsHelper(string connectorId, Log log)
        {
            throw new NotImplementedException("issue 12: AwsHelper");
        }

        public List<CacheFile> GetConnectorFilesCacheData(int daysBack, Log log, string user, string pwd, LabelSetting labelSetting)
        {
            throw new NotImplementedException("issue 12: AwsHelper.GetConnectorFilesCacheData");
        }

        public void DownloadWantedConnectorFiles(List<CacheFile> files, string folder, Log log, string siteName, string accountId, string user, string pwd)
        {
            throw new NotImplementedException("issue 12: AwsHelper.DownloadWantedConnectorFiles");
        }
    }
}
