/*
 * Downloads an external scan named by externalscanid from one of two transfer services chosen by
 * source. Under the repository lock it then writes the scan into the site's scans\current,
 * creating that folder if needed. Each failure path adds one error and returns before the final
 * log line, so only a success is logged as a result.
 */
using System;
using System.IO;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Fetches an external scan into the site's scans\current: parameter externalscanid names it at the
    /// backend, source says which transfer service holds it: "zone" (ZoneScanTransfer, a zip of scan
    /// files, extracted) or "aws" (AwsScanTransfer, one or more AWS scans, saved as GUID-N.aws).
    /// </summary>
    static class RetrieveExternalScan
    {
        public static void Run(Cmd cmd, Log log)
        {
            try
            {
                string scanId = "";
                // The site folder is resolved before the id is checked, so an invalid sitename is
                // reported as that exception even when the id is also missing.
                if (cmd.parameters.ContainsKey("externalscanid")) scanId = cmd.parameters["externalscanid"];
                string source = "zone";
                // Source defaults to "zone" when absent. It is lowercased but not trimmed, so "
                // aws" goes to the unknown-source error.
                if (cmd.parameters.ContainsKey("source")) source = cmd.parameters["source"].ToLower();
                string currentScansFolder = Path.Combine(SiteRepository.Folder(cmd), "scans", "current");
                if (scanId == "")
                {
                    cmd.errorList.Add("Missing externalscanid parameter.");
                    return;
                }

                log.Write("Retrieving external scan " + scanId + " from " + source + "...");
                if (source == "aws")
                {
                    byte[][] contents = null;
                    AwsScanTransferService.AwsScanTransferClient client = new AwsScanTransferService.AwsScanTransferClient();
                    // scanId is passed by ref, so the file names below use whatever value the
                    // service leaves in it after the call.
                    client.GetAwsScan(ref scanId, ref contents);
                    // A null or empty array means nothing to save, and the folder is not created.
                    if (contents == null || contents.Length == 0)
                    {
                        cmd.errorList.Add("No AWS scan to be downloaded.");
                        return;
                    }
                    lock (Work.repositoryLock)
                    {
                        MyUtility.CreateDir(currentScansFolder, 2000);
                        for (int i = 0; i < contents.Length; i++)
                        {
                            // Files are numbered from 1 in array order. Three scans for id G
                            // become G-1.aws, G-2.aws and G-3.aws, and existing files with those
                            // names are overwritten. FileIn throws if the id contains a slash or
                            // backslash.
                            File.WriteAllBytes(SiteRepository.FileIn(currentScansFolder, scanId + "-" + (i + 1) + ".aws"), contents[i]);
                        }
                    }
                    cmd.result = "Retrieved " + contents.Length + " AWS scan file(s).";
                }
                else if (source == "zone")
                {
                    byte[] bytes = null;
                    ZoneScanTransfer.svc.ZoneScanTransferClient client = new ZoneScanTransfer.svc.ZoneScanTransferClient();
                    client.GetScan(ref scanId, ref bytes);
                    if (bytes == null || bytes.Length == 0)
                    {
                        cmd.errorList.Add("No zone scan to be downloaded.");
                        return;
                    }
                    lock (Work.repositoryLock)
                    {
                        MyUtility.CreateDir(currentScansFolder, 2000);
                        // The zip's contents are unpacked straight into scans\current rather than
                        // kept as one file.
                        Zip.Extract(bytes, currentScansFolder);
                    }
                    cmd.result = "Retrieved zone scan (" + bytes.Length + " bytes).";
                }
                else
                {
                    cmd.errorList.Add("Unknown external scan source: " + source);
                    return;
                }
                log.Write(cmd.result);
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
