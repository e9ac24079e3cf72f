using System;

namespace ReportScansResolver.Model
{
    /// <summary>
    /// One file a connector lists: where it comes from, its label and time, and its name in the
    /// download folder.
    /// </summary>
    public class ScanFileMetaData
    {
        public string ConnectorId = "";
        public string FileName = "";
        public string Label = "";
        public DateTime LastModifiedUtc;
        public string DownloadName = "";
    }
}
