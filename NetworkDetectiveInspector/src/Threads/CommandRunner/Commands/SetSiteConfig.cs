using System;
using System.IO;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Writes the site's configuration (the file the backend holds for this command, fetched through
    /// ScanTransfer) as site.cfg in the site's repository folder, where the Reporter reads it.
    /// </summary>
    static class SetSiteConfig
    {
        public static void Run(Cmd cmd, Log log, string threadId)
        {
            try
            {
                string siteFolder = SiteRepository.Folder(cmd);
                log.Write("Downloading site configuration...");
                byte[] bytes = null;
                ScanTransferService.ScanTransferClient client = new ScanTransferService.ScanTransferClient();
                string scanId = cmd.id + "";
                client.GetScan(ref scanId, ref bytes);
                if (bytes == null || bytes.Length == 0)
                {
                    cmd.errorList.Add("No site configuration to be downloaded.");
                    return;
                }
                lock (Work.repositoryLock)
                {
                    MyUtility.CreateDir(siteFolder, 2000);
                    File.WriteAllBytes(Path.Combine(siteFolder, "site.cfg"), bytes);
                }
                log.Write("Wrote " + Path.Combine(siteFolder, "site.cfg") + " (" + bytes.Length + " bytes).");
                cmd.result = "Site configuration saved.";
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
