using System;
using System.Collections.Generic;
using NetworkDetectiveHelper.Service.ReporterTransfer.Interfaces;
using ReportScansResolver.Model;
using Utility;

namespace ReportScansResolver
{
    /// <summary>
    /// Lists and downloads the connectors' files through IReporterTransfer. Shape only until issue 12.
    /// </summary>
    public class ScansResolver
    {
        public ScansResolver(List<string> connectorIds, string baseFolder, string user, string pwd, string siteName, string accountId, string cipher, string domain, LabelSetting labelSetting, IReporterTransfer reporterTransfer)
        {
            throw new NotImplementedException("issue 12: ScansResolver");
        }

        public Dictionary<string, List<ScanFileMetaData>> GetAvailableScanInfoFromConnectors(int daysBack, Log log)
        {
            throw new NotImplementedException("issue 12: ScansResolver.GetAvailableScanInfoFromConnectors");
        }

        public string GetDownloadFolder()
        {
            throw new NotImplementedException("issue 12: ScansResolver.GetDownloadFolder");
        }

        public Dictionary<string, List<ScanFileMetaData>> DownloadScansFromConnectors(Dictionary<string, List<ScanFileMetaData>> files, Log log)
        {
            throw new NotImplementedException("issue 12: ScansResolver.DownloadScansFromConnectors");
        }
    }
}
