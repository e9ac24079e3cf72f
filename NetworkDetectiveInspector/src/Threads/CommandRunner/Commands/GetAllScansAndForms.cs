/*
 * Collects the site's current scan files and its form files, zips them in memory under the
 * repository lock and uploads the zip through CommandRunnerThread.UploadData under the command's
 * id. The lock is held only while the files are listed and read into the zip, so the upload does
 * not block other repository commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Uploads all of the site's current scans (scans\current, as scans/NAME) and its forms (the
    /// site's forms folder, as forms/NAME) in one zip, through ScanTransfer under the command's id.
    /// </summary>
    static class GetAllScansAndForms
    {
        public static void Run(Cmd cmd, Log log, string threadId)
        {
            try
            {
                // Throws on a missing, blank, all-dot or slash-containing sitename; the catch
                // below turns that into the command's error.
                string siteFolder = SiteRepository.Folder(cmd);
                List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
                byte[] bytes;
                lock (Work.repositoryLock)
                {
                    // Each entry is a relative path under the site folder, and its first part
                    // becomes the zip prefix. For example, { "scans", "current" } reads
                    // scans\current and names an entry scans/a.zip, while { "forms" } gives
                    // forms/x.
                    foreach (string[] sub in new string[][] { new string[] { "scans", "current" }, new string[] { "forms" } })
                    {
                        string folder = Path.Combine(siteFolder, Path.Combine(sub));
                        // A missing folder adds nothing. If both folders are missing, an empty zip
                        // is still built and uploaded.
                        if (!Directory.Exists(folder)) continue;
                        files.AddRange(new DirectoryInfo(folder).GetFiles().OrderBy(f => f.Name).Select(f => new KeyValuePair<string, string>(sub[0] + "/" + f.Name, f.FullName)));
                    }
                    log.Write("Zipping " + files.Count + " scan and form file(s)...");
                    bytes = SiteRepository.Zip(files);
                }
                string error = CommandRunnerThread.UploadData(bytes, cmd.id, log);
                // UploadData reports success as an empty string. Any other text is its error, and
                // the result stays empty.
                if (error != "")
                {
                    cmd.errorList.Add(error);
                    return;
                }
                // The result is the count and size line followed by one zip entry name per line,
                // in the order they were added.
                cmd.result = "Uploaded " + files.Count + " file(s) (" + bytes.Length + " bytes)." + Environment.NewLine + string.Join(Environment.NewLine, files.Select(f => f.Key).ToArray());
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
