/*
 * Wraps one connector's id, the transfer service and its cipher and domain values.
 * GetConnectorFilesCacheData lists the connector's files and keeps the ones the label setting
 * wants, each with a DownloadName of label plus bare file name. DownloadWantedConnectorFiles then
 * fetches those into a folder and returns only the ones that were written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NetworkDetectiveHelper.Service.ReporterTransfer.Interfaces;
using ReportScansResolver.Model;
using Utility;

namespace NetworkDetectiveInspector.Threads.Reporter
{
    /// <summary>
    /// Lists and downloads one connector's files through the ReporterTransfer service.
    /// </summary>
    public class AwsHelper
    {
        /// <summary>
        /// These values are fixed at construction and sent with every ListConnectorFiles and
        /// GetConnectorFile call, together with the user and password given per call.
        /// </summary>
        private string connectorId;
        private IReporterTransfer transfer;
        private string cipher;
        private string domain;

        public AwsHelper(string connectorId, IReporterTransfer transfer, string cipher, string domain, Log log)
        {
            this.connectorId = connectorId;
            this.transfer = transfer;
            this.cipher = cipher;
            this.domain = domain;
        }

        /// <summary>The connector's files of the last daysBack days that the label setting wants; each downloads to label\name.</summary>
        public List<ScanFileMetaData> GetConnectorFilesCacheData(int daysBack, Log log, string user, string pwd, LabelSetting labelSetting)
        {
            List<ScanFileMetaData> files = new List<ScanFileMetaData>();
            // A null listing is treated as no files.
            foreach (ConnectorFile f in transfer.ListConnectorFiles(cipher, domain, user, pwd, connectorId, daysBack) ?? new ConnectorFile[0])
            {
                // Null labels become empty and are trimmed before IsWanted. GetFileName strips any
                // directory part of the name. For example, label " prod " and "a/b/x.json" become
                // "prod" and "x.json", downloaded as prod\x.json.
                string label = (f.Label ?? "").Trim();
                string name = Path.GetFileName(f.FileName ?? "");
                // A file whose name is empty after stripping is skipped like an unwanted one.
                if (name == "" || !labelSetting.IsWanted(label))
                {
                    log.Write("    Not wanted: " + Path.Combine(label, name));
                    continue;
                }

                log.Write("    Listed: " + Path.Combine(label, name) + " (" + f.LastModifiedUtc.ToString("s") + ")");
                // Label and FileName keep the service's label and bare name, which are what
                // GetConnectorFile is later asked for. DownloadName is only the local path.
                files.Add(new ScanFileMetaData() { ConnectorId = connectorId, FileName = name, Label = label, LastModifiedUtc = f.LastModifiedUtc, DownloadName = Path.Combine(label, name) });
            }

            return files;
        }

        /// <summary>Downloads the files into folder (by DownloadName, dated LastModifiedUtc); returns the ones downloaded.</summary>
        public List<ScanFileMetaData> DownloadWantedConnectorFiles(List<ScanFileMetaData> files, string folder, Log log, string user, string pwd)
        {
            List<ScanFileMetaData> downloaded = new List<ScanFileMetaData>();
            foreach (ScanFileMetaData file in files)
            {
                // Each file has its own try, so one failed download is logged and the rest still
                // run. The returned list holds only the files that were written.
                try
                {
                    log.Write("    Downloading: " + file.DownloadName);
                    byte[] data = transfer.GetConnectorFile(cipher, domain, user, pwd, connectorId, file.Label, file.FileName);
                    // Backslashes in the folder are converted to the platform separator before the
                    // DownloadName is appended.
                    string path = Path.Combine(folder.Replace('\\', Path.DirectorySeparatorChar), file.DownloadName);
                    // This creates the label subfolder. With an empty label the file lands
                    // directly in the folder.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, data);
                    // Stamping the write time with the connector's LastModifiedUtc makes the local
                    // file carry the source's change time rather than the download time.
                    File.SetLastWriteTimeUtc(path, file.LastModifiedUtc);
                    downloaded.Add(file);
                }
                catch (Exception ex)
                {
                    log.Write("    " + ex.Message);
                }
            }

            return downloaded;
        }
    }
}
