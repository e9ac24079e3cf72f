/*
 * Handles the file-to-inspector command. It downloads a file through the scan transfer service,
 * using the command id, and routes it by file name, compared case-insensitively. Report, alert and
 * export config files get the command and site parameters spliced in by AddExtraParamsToConfig and
 * are written as <id>.config into a queue folder. Assessment and sync-scan zip archives are
 * extracted into the site's scans\current folder in the repository. Every write into the
 * repository or the queues happens under Work.repositoryLock. IsInsideRepository confirms that a
 * site-derived path resolves inside the repository before anything is created or deleted. Outcomes
 * are reported through cmd.result, cmd.errorList and cmd.skipSendingResults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    static class FileToInspector
    {
        static string reportQueue = "tmp\\reporter\\queue";
        static string alertQueue = "tmp\\alerter\\queue";
        /// <summary>
        /// Points at the same folder as reportQueue, so export configs are queued alongside report
        /// configs.
        /// </summary>
        static string exportQueue = "tmp\\reporter\\queue";
        public static void Run(Cmd cmd, Utility.Log log, int threadId)
        {
            try
            {
                // The command id serves as the scan id for the download and as the queued config's
                // file name; for example, id 42 gives 42.config.
                string scanId = cmd.id + "";
                string filename = "";
                if (cmd.parameters.ContainsKey("filename")) filename = cmd.parameters["filename"];
                string siteName = "";
                if (cmd.parameters.ContainsKey("sitename")) siteName = cmd.parameters["sitename"];

                log.Write("Downloading file...");

                byte[] bytes = null;
                // get the file.
                ScanTransferService.ScanTransferClient client = new ScanTransferService.ScanTransferClient();
                string scanId2 = scanId;
                // Both arguments are passed by ref. bytes stays null unless the service assigns
                // it, which leads to the "No bytes to be downloaded." result below.
                client.GetScan(ref scanId2, ref bytes);


                if(bytes != null) {
                    log.Write("Filename: " + filename);
                    log.Write("Byte Count: " + bytes.Length);

                    if(filename.ToLower() == "reportschedule.config")
                    {
                        log.Write("File for: Reporting");
                        // The closing tag passed here must match the file's root element;
                        // otherwise no parameters are appended and the file is queued unchanged.
                        string xml = AddExtraParamsToConfig(cmd, bytes, "</ScheduledReport>");
                        lock (Work.repositoryLock)
                        {
                            if (Directory.Exists(reportQueue) == false)
                            {
                                Utility.MyUtility.CreateDir(reportQueue, 2000);
                            }
                            string filePath = reportQueue + "\\" + scanId + ".config";
                            File.WriteAllText(filePath, xml);
                        }
                        cmd.result = "Requested";
                    }
                    else if (filename.ToLower() == "alert.config")
                    {
                        log.Write("File for: Alerting");
                        string xml = AddExtraParamsToConfig(cmd, bytes, "</PlusAlerts>");
                        lock (Work.repositoryLock)
                        {
                            if (Directory.Exists(alertQueue) == false)
                            {
                                Utility.MyUtility.CreateDir(alertQueue, 2000);
                            }
                            string filePath = alertQueue + "\\" + scanId + ".config";
                            File.WriteAllText(filePath, xml);
                        }
                        cmd.result = "Requested";
                    }
                    else if (filename.ToLower() == "exportticket.config" ||
                        filename.ToLower() == "exportconfiguration.config" ||
                        filename.ToLower() == "exportcontacts.config")
                    {
                        log.Write("File for: Exporting");
                        // Export configs are given the same ScheduledReport closing tag as report
                        // configs.
                        string xml = AddExtraParamsToConfig(cmd, bytes, "</ScheduledReport>");
                        lock (Work.repositoryLock)
                        {
                            if (Directory.Exists(exportQueue) == false)
                            {
                                Utility.MyUtility.CreateDir(exportQueue, 2000);
                            }
                            string filePath = exportQueue + "\\" + scanId + ".config";
                            File.WriteAllText(filePath, xml);
                        }
                        cmd.result = "Requested";
                    }
                    else if(filename.ToLower() == "assessmentfiles.zip") 
                    {
                        log.Write("File for: Assessment");
                        log.Write("Waiting on repository lock...");

                        lock(Work.repositoryLock) {
                            log.Write("Got repository lock.");
                            try {
                                // Backslashes in repositoryBase are converted to the platform
                                // separator before combining. siteName comes straight from the
                                // command parameters, and an empty one places the folder directly
                                // under the repository base.
                                string currentScansFolder = Path.Combine(Work.repositoryBase.Replace('\\', Path.DirectorySeparatorChar), siteName, "scans", "current");
                                log.Write("Current Scans Folder: " + currentScansFolder);

                                // Rejects site names such as "..\other" that would climb out of
                                // the repository, before any folder is created.
                                if (!IsInsideRepository(currentScansFolder))
                                {
                                    throw new IOException("Site name does not resolve to a folder inside the repository.");
                                }

                                if(Directory.Exists(currentScansFolder) == false) {
                                    Utility.MyUtility.CreateDir(currentScansFolder, 2000);
                                }

                                log.Write("Extracting zip file...");
                                Utility.Zip.Extract(bytes, currentScansFolder);
                            } catch(Exception err) {
                                log.Write(err.Message);
                                cmd.errorList.Add(err.Message);
                            }
                        }
                        // On success the result body is left out of the backend report; if
                        // anything failed, the error text is still sent.
                        cmd.skipSendingResults = cmd.errorList.Count == 0;
                    }
                    else if (filename.ToLower() == "syncscans.zip")
                    {
                        log.Write("File for: Sync Scans");
                        log.Write("Waiting on repository lock...");

                        lock (Work.repositoryLock)
                        {
                            log.Write("Got repository lock.");
                            try
                            {
                                string currentScansFolder = Path.Combine(Work.repositoryBase.Replace('\\', Path.DirectorySeparatorChar), siteName, "scans", "current");
                                log.Write("Current Scans Folder: " + currentScansFolder);

                                if (!IsInsideRepository(currentScansFolder))
                                {
                                    throw new IOException("Site name does not resolve to a folder inside the repository.");
                                }

                                // Sync replaces the folder wholesale: the existing current scans
                                // are deleted, then after a two-second pause the folder is
                                // recreated and the archive is extracted into it.
                                if (Directory.Exists(currentScansFolder) == true)
                                {
                                    Utility.MyUtility.DeleteDir(currentScansFolder);
                                    Thread.Sleep(2000);
                                }
                                Utility.MyUtility.CreateDir(currentScansFolder, 2000);

                                log.Write("Extracting zip file...");
                                Utility.Zip.Extract(bytes, currentScansFolder);
                            }
                            catch (Exception err)
                            {
                                log.Write(err.Message);
                                cmd.errorList.Add(err.Message);
                            }
                        }
                        cmd.skipSendingResults = cmd.errorList.Count == 0;
                    }
                    else
                    {
                        cmd.result = "Not sure what the file is related to.";
                    }
                }
                else
                {
                    cmd.result = "No bytes to be downloaded.";
                }

            } catch(Exception err) {
                // Covers failures outside the per-branch handlers, such as the download itself,
                // and reports the message both as the result and as an error.
                cmd.result = err.Message;
                cmd.errorList.Add(err.Message);
            }
        }
        /// <summary>
        /// Combining the base with a dummy "x" and taking the directory name yields the base's full
        /// path without a trailing separator. One separator is then appended so a sibling such as
        /// C:\repo2 does not match the root C:\repo\. For example, with base C:\repo\, the folder
        /// C:\repo\..\evil\scans\current normalizes to C:\evil\scans\current and fails the prefix
        /// test. The comparison ignores case.
        /// </summary>
        private static bool IsInsideRepository(string folder)
        {
            string root = Path.GetDirectoryName(Path.GetFullPath(Path.Combine(Work.repositoryBase.Replace('\\', Path.DirectorySeparatorChar), "x")));
            root = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(folder).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Cuts the XML at the first occurrence of endingXmlTag, then appends a TaskCmdParams block
        /// and a TaskSiteParams block with one element per parameter and re-adds the closing tag.
        /// Parameter keys are used as element names, values are HTML-encoded, and anything after
        /// the tag is dropped. If the tag is missing or sits at position 0, the text is returned
        /// unchanged. Example: "&lt;ScheduledReport&gt;&lt;A/&gt;&lt;/ScheduledReport&gt;" with
        /// parameter format=pdf gains "  &lt;TaskCmdParams&gt;", "
        /// &lt;format&gt;pdf&lt;/format&gt;", "  &lt;/TaskCmdParams&gt;" and an empty
        /// TaskSiteParams block before "&lt;/ScheduledReport&gt;".
        /// </summary>
        private static string AddExtraParamsToConfig(Cmd cmd, byte[] bytes, string endingXmlTag)
        {
            string xml = Encoding.UTF8.GetString(bytes);
            try
            {
                int st = xml.IndexOf(endingXmlTag);
                if (st > 0)
                {
                    xml = xml.Substring(0, st);
                    xml = xml + "  <TaskCmdParams>" + Environment.NewLine;
                    if (cmd.parameters != null)
                    {
                        foreach (KeyValuePair<string, string> param in cmd.parameters)
                        {
                            xml = xml + "    <" + param.Key + ">" + System.Web.HttpUtility.HtmlEncode(param.Value) + "</" + param.Key + ">" + Environment.NewLine;
                        }
                    }
                    xml = xml + "  </TaskCmdParams>" + Environment.NewLine;

                    xml = xml + "  <TaskSiteParams>" + Environment.NewLine;
                    if (cmd.siteParameters != null)
                    {
                        foreach (KeyValuePair<string, string> param in cmd.siteParameters)
                        {
                            xml = xml + "    <" + param.Key + ">" + System.Web.HttpUtility.HtmlEncode(param.Value) + "</" + param.Key + ">" + Environment.NewLine;
                        }
                    }
                    xml = xml + "  </TaskSiteParams>" + Environment.NewLine;
                    xml = xml + endingXmlTag;
                }
            }
            catch { }

            return xml;
        }
    }
}
