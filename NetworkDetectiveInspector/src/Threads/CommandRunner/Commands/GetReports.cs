/*
 * Resolves the reportfolder parameter to a subfolder of the site's reports folder and zips its
 * report files (ListReports.ReportFiles) in memory under the repository lock. It then uploads the
 * zip through CommandRunnerThread.UploadData under the command's id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Uploads one of the site's report sets (parameter reportfolder, as ListReports names it): its
    /// report files in a zip, through ScanTransfer under the command's id.
    /// </summary>
    static class GetReports
    {
        public static void Run(Cmd cmd, Log log, string threadId)
        {
            try
            {
                string reportFolder = "";
                // A missing parameter leaves the name empty, and FileIn throws "Invalid file
                // name", which the catch records. A name with a slash or backslash is rejected the
                // same way.
                if (cmd.parameters.ContainsKey("reportfolder")) reportFolder = cmd.parameters["reportfolder"];
                string folder = SiteRepository.FileIn(Path.Combine(SiteRepository.Folder(cmd), "reports"), reportFolder);
                byte[] bytes;
                lock (Work.repositoryLock)
                {
                    if (!Directory.Exists(folder))
                    {
                        cmd.errorList.Add("No such report set: " + reportFolder);
                        return;
                    }
                    // Entries are named by bare file name, so the zip is flat, in name order, and
                    // holds only files with a reportExts extension.
                    List<KeyValuePair<string, string>> files = ListReports.ReportFiles(new DirectoryInfo(folder)).Select(f => new KeyValuePair<string, string>(f.Name, f.FullName)).ToList();
                    log.Write("Zipping " + files.Count + " report(s) of " + reportFolder + "...");
                    bytes = SiteRepository.Zip(files);
                }
                string error = CommandRunnerThread.UploadData(bytes, cmd.id, log);
                // An empty string from UploadData means success. Anything else is recorded as the
                // error, with no result.
                if (error != "")
                {
                    cmd.errorList.Add(error);
                    return;
                }
                cmd.result = "Uploaded " + reportFolder + " (" + bytes.Length + " bytes).";
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
