/*
 * Copies the log folder and audit.s3db into a per-thread staging folder under tmp, zips the copy
 * and sends the bytes to LogTransfer's PutLog under the device id. It then deletes the zip, and
 * the result reports the uploaded size.
 */
using System;
using System.IO;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Zips the service's logs (current and previous), the task status files and audit.s3db,
    /// and uploads the zip through LogTransfer.
    /// </summary>
    static class GetLogs
    {
        public static void Run(Cmd cmd, string threadId)
        {
            try
            {
                // The device id and thread id in the name keep concurrent workers from overwriting
                // each other's zip.
                string zipFile = "tmp\\" + Work.deviceId + "-logs-" + threadId + ".zip";
                BuildGetLogsZip(zipFile, "tmp\\getlogs-" + threadId);
                byte[] bytes = File.ReadAllBytes(zipFile);
                LogTransferService.LogTransferClient client = new LogTransferService.LogTransferClient();
                client.PutLog(Work.deviceId, bytes);
                // The zip is deleted only after PutLog returns. If PutLog throws, the catch
                // records the message and the file stays in tmp.
                MyUtility.FileDelete(zipFile);
                cmd.result = "Logs uploaded (" + bytes.Length + " bytes).";
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }

        public static void BuildGetLogsZip(string zipFile, string extraDir)
        {
            // Clearing the staging folder first removes anything left over from an earlier run
            // with the same thread id.
            MyUtility.DeleteDir(extraDir);
            MyUtility.CreateDir(extraDir);
            // The zip is built from copies, so it reads a fixed snapshot rather than files the
            // service may still be writing.
            MyUtility.CopyDirectory(Path.Combine(Program.applicationPath, "log"), Path.Combine(extraDir, "log"));
            MyUtility.CopyFile(Path.Combine(Program.applicationPath, "audit.s3db"), Path.Combine(extraDir, "audit.s3db"));
            MyUtility.FileDelete(zipFile);
            Zip.CompressFolderWithRemovedStartingPath(zipFile, extraDir);
            MyUtility.DeleteDir(extraDir);
        }
    }
}
