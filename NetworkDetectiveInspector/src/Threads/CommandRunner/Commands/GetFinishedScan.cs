/*
 * Reads one file from the site's scans\current folder, chosen by the filename parameter, and
 * uploads its bytes through CommandRunnerThread.UploadData under the command's id, logging to the
 * worker's own log file.
 */
using System;
using System.IO;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Uploads one finished scan of the site (parameter filename, as ListFinishedScans names it)
    /// through ScanTransfer under the command's id.
    /// </summary>
    static class GetFinishedScan
    {
        public static void Run(Cmd cmd, string threadId)
        {
            try
            {
                string filename = "";
                // A missing parameter leaves the name empty, which FileIn rejects with an
                // exception. Names containing a slash or backslash, or made only of dots, are
                // rejected the same way, so the file always lies directly in scans\current.
                if (cmd.parameters.ContainsKey("filename")) filename = cmd.parameters["filename"];
                string file = SiteRepository.FileIn(Path.Combine(SiteRepository.Folder(cmd), "scans", "current"), filename);
                byte[] bytes;
                lock (Work.repositoryLock)
                {
                    // The existence check and the read share one lock, so the file cannot be
                    // replaced between them. The upload happens outside the lock.
                    if (!File.Exists(file))
                    {
                        cmd.errorList.Add("No such finished scan: " + filename);
                        return;
                    }
                    bytes = File.ReadAllBytes(file);
                }
                string error = CommandRunnerThread.UploadData(bytes, cmd.id, SiteRepository.WorkerLog(threadId));
                if (error != "")
                {
                    cmd.errorList.Add(error);
                    return;
                }
                cmd.result = "Uploaded " + filename + " (" + bytes.Length + " bytes).";
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
