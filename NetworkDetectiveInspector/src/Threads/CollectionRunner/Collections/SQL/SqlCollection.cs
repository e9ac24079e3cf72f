/*
 * Runs a SQL collection by launching ssdc.exe as a child process, waiting for it while reporting
 * status, and packaging its output into a zip result. Flags from the task's "Flags" parameter,
 * plus fixed output-base and auth arguments, are written to run.settings in the working folder,
 * and the child reads that file through "-file run.settings". While the child runs, a loop polls
 * once per second, pushes a status through the parent thread, and sets the shared cancel and
 * timeout flags on CollectionRunnerThread once the default scan timeout passes. Afterwards, a
 * failure reported in connectionresult.txt is logged and added as an audit issue, and the output
 * files are zipped, saved for the site and the collection is ended.
 */
using NetworkDetectiveInspector.Threads.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Utility;

namespace NetworkDetectiveInspector.Threads.CollectionRunner.Collections.SQL
{
    static class SqlCollection
    {
        public static void Run(Tasks.Task task, CollectionRunnerThread parentThread)
        {
            // The base name comes from the task id, so id 42 gives "sqlscan-42", which becomes
            // "sqlscan-42.ddf" for the data file and "sqlscan-42.zip" for the result.
            string resultFilename = "sqlscan-" + task.id.ToString();
            string workdir = Environment.CurrentDirectory + "\\tmp\\sqldc";

            Stopwatch st = new Stopwatch();
            st.Start();

            List<string> flagList = new List<string>();
            if (task.parameters.ContainsKey("Flags"))
            {
                string flagString = task.parameters["Flags"];
                // The parameter is pipe-separated, so "a|b|c" gives three entries. The fixed
                // -outbase and -auth pairs are appended after these, and ArgGetString reads the
                // same list further down.
                string[] flags = flagString.Split('|');
                foreach (string f in flags)
                    flagList.Add(f);
            }
            flagList.Add("-outbase");
            flagList.Add(resultFilename);
            flagList.Add("-auth");
            flagList.Add("sql");

            CollectionRunnerThread.StartCollectionCommonTasks(workdir, task, parentThread.log);

            // When resuming from saved state with an existing run.settings, that file is kept as
            // it is. Otherwise it is rewritten with one flag per line.
            if (!task.startFromState || !File.Exists(workdir + "\\run.settings"))
            {
                File.WriteAllText(workdir + "\\run.settings", string.Join(Environment.NewLine, flagList.ToArray()));
            }
            string db = workdir + "\\" + resultFilename + ".ddf";

            task.resultFile = workdir + "\\" + resultFilename + ".zip";

            parentThread.log.Write("Configuring SSDC for collection...");
            parentThread.log.Write("Site Name: " + task.siteName);

            // These values are used only for the log message below, and a missing flag yields "".
            string user = MyUtility.ArgGetString(flagList, "-user", "");
            string server = MyUtility.ArgGetString(flagList, "-server", "");
            string port = MyUtility.ArgGetString(flagList, "-port", "");

            try
            {
                parentThread.log.Write("Starting SQL collection to " + server + ":" + port + " with user " + user + "...");
                using Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = false;
                p.StartInfo.RedirectStandardError = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.FileName = Work.cwd + "\\collectors\\sqldc\\ssdc.exe";
                // run.settings and connectionresult.txt are passed as bare names together with
                // -workdir. The child's working directory is the collector folder, not workdir.
                p.StartInfo.Arguments = "-file run.settings -workdir \"" + workdir + "\" -testfile connectionresult.txt";
                p.StartInfo.WorkingDirectory = Work.cwd + "\\collectors\\sqldc";
                parentThread.log.Write("Starting SSDC collection...");
                p.Start();
                parentThread.log.Write("Waiting on SSDC to finish...");

                // statusCheckCounter counts one-second waits. nextStatusUpdateTime forces a status
                // send at least every two minutes, even when nothing has changed.
                int statusCheckCounter = 0;
                bool keepWaiting = true;
                TimeSpan ScanMaxLength = Work.defaultScanTimeout;
                DateTime nextStatusUpdateTime = DateTime.UtcNow.AddMinutes(2);
                bool sendEvenIfNotChanged = false;
                string lastStatus = "";
                while (keepWaiting)
                {
                    // WaitForExit returns true once the child has exited, so keepWaiting becomes
                    // false and the loop ends after this pass's status and timeout checks.
                    keepWaiting = !p.WaitForExit(1000);

                    if (DateTime.UtcNow > nextStatusUpdateTime)
                    {
                        sendEvenIfNotChanged = true;
                    }

                    // The test uses ==, so with statusUpdateSecs of 30 it fires on the 30th pass.
                    // Because the counter starts at 1, a value of 0 or less never matches, and
                    // then only the two-minute timer triggers a send.
                    if (++statusCheckCounter == Work.config.statusUpdateSecs || sendEvenIfNotChanged)
                    {
                        statusCheckCounter = 0;

                        // The status is always the literal "running", so it differs from
                        // lastStatus only on the first check. After that, a send happens only when
                        // the two-minute timer has passed.
                        string currentStatus = "running";
                        if (currentStatus != lastStatus)
                        {
                            lastStatus = currentStatus;
                            parentThread.log.Write("Status: " + currentStatus);
                            sendEvenIfNotChanged = true;
                        }

                        if (sendEvenIfNotChanged)
                        {
                            string elapsed = CollectionRunnerThread.GetElapsedTime(st);
                            string statusOnly = currentStatus + " (Elapsed " + elapsed + ")";
                            parentThread.ChangeStatusAndStats(task, statusOnly);
                            nextStatusUpdateTime = DateTime.UtcNow.AddMinutes(2);
                        }
                        // Cleared here, so the next send again needs either a status change or the
                        // timer.
                        sendEvenIfNotChanged = false;
                    }

                    // On timeout, the scans are canceled and the static flags are set. The
                    // packaging step below reads collectionCanceled to add the canceled marker
                    // file.
                    if (st.Elapsed > ScanMaxLength)
                    {
                        Work.CancelScans(task.id);
                        CollectionRunnerThread.collectionCanceled = true;
                        CollectionRunnerThread.collectionTimedOut = true;
                        parentThread.log.Write("Scan run time has passed its allowed time. Forcing collection cancel...");
                        break;
                    }
                }

                try
                {
                    // Report errors.
                    if (File.Exists(workdir + "\\connectionresult.txt"))
                    {
                        string[] lines = File.ReadAllLines(workdir + "\\connectionresult.txt");
                        // The first line decides whether the run failed, and the remaining lines
                        // become the message. An empty file makes lines[0] throw, which the empty
                        // catch swallows.
                        if (lines[0].Contains("FAILED"))
                        {
                            string message = "";
                            for (int i = 1; i < lines.Length; i++)
                            {
                                message += lines[i] + Environment.NewLine;
                            }
                            message = message.Trim();
                            parentThread.log.Write("Scan failed:" + Environment.NewLine + message);
                            Audit.AddIssue(task.id.ToString(), "sqlscan", message);
                        }
                    }
                }
                catch
                {

                }

                List<string> inputFiles = new List<string>();
                inputFiles.Add(db);
                inputFiles.Add(workdir + "\\errorEvents.log");
                inputFiles.Add(workdir + "\\info.log");
                inputFiles.Add(workdir + "\\run.settings");
                inputFiles.Add(workdir + "\\statusEvents.log");
                inputFiles.Add(workdir + "\\connectionresult.txt");
                inputFiles.Add(workdir + "\\collection.txt");
                inputFiles.Add(workdir + "\\nda-id.txt");
                // A cancel, whether from the timeout above or set elsewhere, adds a marker file.
                // The no-results marker is added only when the run was not canceled and no .ddf
                // exists.
                if (CollectionRunnerThread.collectionCanceled)
                {
                    File.WriteAllText(workdir + "\\collectionWasCanceled.txt", "COLLECTION WAS CANCELED");
                    inputFiles.Add(workdir + "\\collectionWasCanceled.txt");
                }
                else
                {
                    if (!File.Exists(db))
                    {
                        File.WriteAllText(workdir + "\\noResultsFound.txt", "NO RESULTS WERE FOUND");
                        inputFiles.Add(workdir + "\\noResultsFound.txt");
                    }
                }

                Zip.Compress(task.resultFile, inputFiles, workdir + "\\ziptmp");

                // The zip at task.resultFile is written before SaveForSite and
                // EndCollectionWrapperGeneric run.
                CollectionRunnerThread.SaveForSite(task, workdir, parentThread.log);

                CollectionRunnerThread.EndCollectionWrapperGeneric(task);
                parentThread.log.Write("SSDC finished.");
            }
            catch (Exception e)
            {
                // Any exception from launching, waiting or packaging is only logged. Because
                // EndCollectionWrapperGeneric sits inside the try, it is skipped in that case.
                parentThread.log.Write(e.ToString());
            }
            st.Stop();
        }
    }
}
