/*
 * Holds a scan file's label, file name, download name and UTC modification time, copied from its
 * metadata.
 */
using System;
using ReportScansResolver.Model;

namespace NetworkDetectiveInspector.Threads.Reporter
{
    /// <summary>
    /// A file_cache row for one connector file.
    /// </summary>
    public class CacheFile
    {
        public string Label = "";
        public string FileNameOnly = "";
        public string DownloadName = "";
        public DateTime LastModifiedUtc;

        public static CacheFile FromScanMeta(ScanFileMetaData meta)
        {
            // Only Label turns null into ""; the other fields are copied as given.
            return new CacheFile() { Label = meta.Label ?? "", FileNameOnly = meta.FileName, DownloadName = meta.DownloadName, LastModifiedUtc = meta.LastModifiedUtc };
        }
    }
}
