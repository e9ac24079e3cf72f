using System;
using ReportScansResolver.Model;

namespace NetworkDetectiveInspector.Threads.Reporter
{
    /// <summary>
    /// A file_cache row for one connector file. FromScanMeta is a shape until issue 12.
    /// </summary>
    public class CacheFile
    {
        public string Label = "";
        public string FileNameOnly = "";
        public string DownloadName = "";
        public DateTime LastModifiedUtc;
        public bool wanted = false;

        public static CacheFile FromScanMeta(ScanFileMetaData meta)
        {
            throw new NotImplementedException("issue 12: CacheFile.FromScanMeta");
        }
    }
}
