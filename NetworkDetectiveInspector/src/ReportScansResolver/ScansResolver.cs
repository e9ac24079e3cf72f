/*
 * Gathers scan files from the configured connectors in two steps.
 * GetAvailableScanInfoFromConnectors lists, for each connector id, the recent files the label
 * setting accepts, and DownloadScansFromConnectors fetches those lists into the site's
 * scans\downloads folder. Both steps build a new AwsHelper per connector over the shared
 * IReporterTransfer, using the stored credentials, cipher and domain. Errors are logged per
 * connector, so one failing connector does not stop the others.
 */
using System;
using System.Collections.Generic;
using NetworkDetectiveHelper.Service.ReporterTransfer.Interfaces;
using NetworkDetectiveInspector.Threads.Reporter;
using ReportScansResolver.Model;
using Utility;

namespace ReportScansResolver
{
    /// <summary>
    /// Lists and downloads the connectors' files through IReporterTransfer, into the site's scans\downloads
    /// (labeled files under a folder of their label).
    /// </summary>
    public class ScansResolver
    {
        private List<string> connectorIdList;
        private string baseFolder;
        private string reportUser;
        private string reportPwd;
        private string cipher;
        private string domain;
        private LabelSetting labelSetting;
        private IReporterTransfer reporterTransfer;

        public ScansResolver(List<string> connectorIds, string baseFolder, string user, string pwd, string siteName, string accountId, string cipher, string domain, LabelSetting labelSetting, IReporterTransfer reporterTransfer)
        {
            this.connectorIdList = connectorIds;
            this.baseFolder = baseFolder;
            this.reportUser = user;
            this.reportPwd = pwd;
            this.cipher = cipher;
            this.domain = domain;
            this.labelSetting = labelSetting;
            this.reporterTransfer = reporterTransfer;
        }

        public string GetDownloadFolder()
        {
            // Joined with backslashes, so the path is Windows-style.
            return baseFolder + "\\scans\\downloads";
        }

        /// <summary>Per connector, the files of the last daysBack days that the label setting wants.</summary>
        public Dictionary<string, List<ScanFileMetaData>> GetAvailableScanInfoFromConnectors(int daysBack, Log log)
        {
            string downloadFolder = GetDownloadFolder();
            Dictionary<string, List<ScanFileMetaData>> cidFiles = new Dictionary<string, List<ScanFileMetaData>>();

            try
            {
                // The folder is created before any listing, so the later download step has a
                // destination.
                MyUtility.CreateDir(downloadFolder, 2000);
                log.Write("  Checking for connector files...");

                foreach (string cid in connectorIdList)
                {
                    try
                    {
                        log.Write("  Checking Connector ID: " + cid);
                        // The empty list goes in before the lookup, so a connector whose lookup
                        // throws still appears, with no files. A repeated connector id makes Add
                        // throw; that is logged and the repeat is not queried.
                        cidFiles.Add(cid, new List<ScanFileMetaData>());

                        AwsHelper aws = new AwsHelper(cid, reporterTransfer, cipher, domain, log);
                        cidFiles[cid] = aws.GetConnectorFilesCacheData(daysBack, log, reportUser, reportPwd, labelSetting);
                    }
                    catch (Exception ex)
                    {
                        log.Write(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }

            return cidFiles;
        }

        /// <summary>Downloads the listed files into the download folder; returns, per connector, the ones downloaded.</summary>
        public Dictionary<string, List<ScanFileMetaData>> DownloadScansFromConnectors(Dictionary<string, List<ScanFileMetaData>> cidFiles, Log log)
        {
            string downloadFolder = GetDownloadFolder();
            Dictionary<string, List<ScanFileMetaData>> downloaded = new Dictionary<string, List<ScanFileMetaData>>();

            try
            {
                log.Write("Downloading scans from the given Connector IDs...");
                foreach (string cid in cidFiles.Keys)
                {
                    try
                    {
                        log.Write("  Processing Connector ID: " + cid);

                        AwsHelper aws = new AwsHelper(cid, reporterTransfer, cipher, domain, log);
                        // Assigned only after the download call returns, so a connector whose
                        // download throws is missing from the result rather than present with an
                        // empty list.
                        downloaded[cid] = aws.DownloadWantedConnectorFiles(cidFiles[cid], downloadFolder, log, reportUser, reportPwd);
                    }
                    catch (Exception ex)
                    {
                        log.Write(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }

            log.Write("Finished downloading everything available for all Connectors.");
            return downloaded;
        }
    }
}
