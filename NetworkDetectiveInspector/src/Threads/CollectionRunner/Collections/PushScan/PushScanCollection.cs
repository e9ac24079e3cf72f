/*
 * Runs one push scan task by starting an external collector process and turning its work folder
 * into the task's result zip. Run prepares the work folder and picks the collector: RFTDC if
 * enabled and present, otherwise the WMI dispatcher. For the dispatcher it first writes targets,
 * excludes and settings files built from the task's pipe-separated flags. While the process runs,
 * Run polls it once a second, asks GetWmiDispatcherStatus for the summary counts, reports them,
 * and enforces a timeout. Run and GetWmiDispatcherStatus share files in the work folder, and Run
 * shares the static cancel and timeout flags on CollectionRunnerThread. After the process ends, a
 * zero success count or a cancel marks the run as failed before the folder is zipped and handed
 * on.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Utility;

namespace NetworkDetectiveInspector.Threads.CollectionRunner.Collections.PushScan
{
    static class PushScanCollection
    {

        /// <summary>
        /// The same override file is read twice: once for the per-computer timeout in minutes
        /// (default 1 hour, range 1 to 160) and once for the whole collector run in hours.
        /// </summary>
        private static string timeoutOverrideFile = "push-timeout.txt";

        /// <summary>
        /// Runs the scan for one task, blocking until the collector exits or times out, and always
        /// leaves task.resultFile set to the zip path inside the work folder.
        /// </summary>
        public static void Run(Tasks.Task task, CollectionRunnerThread parentThread)
        {
            string dataCollectorTempName = "pushscan-" + task.id.ToString();

            string workdir = Environment.CurrentDirectory + @"\tmp\pushscan";
            // The zip at this path is what marks a finished collection: a task restarted from
            // state returns early when it already exists.
            task.resultFile = workdir + @"\" + dataCollectorTempName + ".zip";

            /* Make sure a previously ran scan actually finished, if not we will start fresh */
            if (task.startFromState == true)
            {
                if (System.IO.File.Exists(task.resultFile))
                {
                    parentThread.log.Write("Result file already exists, no need to redo collection.");
                    return;
                }
                else
                {
                    parentThread.log.Write("Started from state, cleaning work folder for fresh start.");
                    // A resumed task without a result zip had its earlier run interrupted, so the
                    // work folder is emptied and recreated rather than reused.
                    MyUtility.DeleteDir(workdir, 2000);
                    MyUtility.CreateDir(workdir, 2000);
                }
            }

            bool abortCollectionNow = false; /* for when we detect an early problem, no point in going further */
            CollectionRunnerThread.StartCollectionCommonTasks(workdir, task, parentThread.log);

            // RFTDC is used only when Version.useRftdc is set and the executable is actually
            // present; in every other case the collector stays WMIDISPATCHER.
            string rftdcExe = Path.Combine(Work.cwd, "collectors", "rftdc", "rftdc.exe");
            string collector = "WMIDISPATCHER";
            if (Version.useRftdc)
            {
                if (File.Exists(rftdcExe))
                {
                    parentThread.log.Write("RFTDC is enabled.");
                    collector = "RFTDC";
                }
                else
                {
                    parentThread.log.Write("RFTDC is enabled but missing exe. Using NDDC instead.");
                }
            }

            /* Build the Command Line Args List */
            List<string> cmdlineArgs = new List<string>();

            // Flags is one pipe-separated string, and each piece becomes one argument in order.
            // For example "A|B" gives ["A","B"], and "A||B" also keeps an empty string between
            // them.
            if (task.parameters.ContainsKey("Flags"))
            {
                string flagVal = task.parameters["Flags"];
                string[] flags = flagVal.Split(new[] { '|' });
                foreach (string flag in flags)
                {
                    cmdlineArgs.Add(flag);
                }
            }

            parentThread.log.Write("Site Name: " + task.siteName);
            // Only the dispatcher path needs the targets, excludes and settings files; RFTDC
            // receives the raw flag list on its command line instead.
            if (collector != "RFTDC")
            {
                // The files are rebuilt unless the task was resumed from state and both
                // settings.txt and targets.txt already exist, so a resumed run keeps its earlier
                // settings.
                if (!(task.startFromState == true && File.Exists(workdir + @"\settings.txt") == true) ||
                    !File.Exists(workdir + @"\targets.txt"))
                {
                    /* Get a Timeout Value for Each Remote Machine */
                    TimeSpan remoteComputerTimeoutMins = Work.GetTimeSpanFromFile(timeoutOverrideFile, new TimeSpan(1, 0, 0), 1, 160, "minutes");
                    int mins = (int)remoteComputerTimeoutMins.TotalMinutes;

                    /* Compute Worker Threads */
                    int workerThreads = 50;

                    /* Get the Credentials to use in the Creds List */
                    string wmiusername = MyUtility.ArgGetString(cmdlineArgs, "-credsuser", "");
                    string wmipassword = MyUtility.ArgGetString(cmdlineArgs, "-credsepwd", "");

                    string targets = MyUtility.ArgGetString(cmdlineArgs, "-computers", "");
                    string excludeIpsStr = MyUtility.ArgGetString(cmdlineArgs, "-excludeips", "");

                    List<string> wmiCredList = WmiDispatcher.WmiDispatcherCollection.BuildWmiCredList(wmiusername, wmipassword, cmdlineArgs);

                    // Defaults to true; in the four listed modes it becomes "true" or "false"
                    // depending only on whether -skipscanhost was among the flags.
                    string ignoreSelfStr = "true";//want to always scan nd-dc-detect / nd-dc-collector
                    if ((Work.forEvlaTroServer || Work.forRemoteDataCollector || Work.forNetworkGlueCollector) || Work.forDiscoveryAgent)
                    {
                        ignoreSelfStr = cmdlineArgs.Contains("-skipscanhost").ToString().ToLower();
                    }

                    // Translation happens only on this path, so the RFTDC command line built below
                    // uses the untranslated flags.
                    NetworkDetectiveHelper.NdHelper.TranslatePushScanFlags(cmdlineArgs);

                    /* always go network onlybwill override other nac args */
                    cmdlineArgs.Add("-pushtool");

                    /* Create String From Command Line Args - Same Method */
                    string finalNdNacCmdParamsStr = String.Join(" ", cmdlineArgs.ToArray());
                    parentThread.log.Write("Translated Flags: " + finalNdNacCmdParamsStr); /* log cmd line args */

                    /* Write out target file */
                    List<string> targetList = MyUtility.StringToList(targets, false);
                    // Both lists are written even when empty, because the dispatcher command line
                    // always names targets.txt and excludes.txt.
                    List<string> excludeIpsList = MyUtility.StringToList(excludeIpsStr, false);
                    File.WriteAllLines(workdir + @"\targets.txt", targetList.ToArray());
                    File.WriteAllLines(workdir + @"\excludes.txt", excludeIpsList.ToArray());

                    /* Create Settings.txt File */
                    string settingsFileData = @"selfExtractingExe=NetworkDetectiveDataCollectorNoRun.exe" + Environment.NewLine;
                    settingsFileData += @"exeToRun=nacmdline.exe" + Environment.NewLine;
                    settingsFileData += @"exeArgs=" + finalNdNacCmdParamsStr + Environment.NewLine;
                    settingsFileData += @"remoteExtToCollect=*.zip" + Environment.NewLine;
                    settingsFileData += @"workerThreads=" + workerThreads.ToString() + Environment.NewLine;
                    settingsFileData += @"ignoreSelf=" + ignoreSelfStr + Environment.NewLine;
                    // The device id in the remote folder name keeps each device's files in its own
                    // folder on the remote computers.
                    settingsFileData += @"remotefoldername=NetworkDetective-" + Work.deviceId + Environment.NewLine;
                    settingsFileData += @"computertimeoutmins=" + mins.ToString() + Environment.NewLine;

                    // One wmiCred line is written per entry in the credential list, in list order.
                    foreach (string item in wmiCredList)
                    {
                        settingsFileData += @"wmiCred=" + item + Environment.NewLine;
                    }
                    File.WriteAllText(workdir + @"\settings.txt", settingsFileData);

                }
            }

            /* Run Data Collector */
            using Process remoteScan = new Process();
            remoteScan.StartInfo.UseShellExecute = false;
            remoteScan.StartInfo.RedirectStandardOutput = false;
            remoteScan.StartInfo.RedirectStandardError = false;
            remoteScan.StartInfo.CreateNoWindow = true;

            if (collector == "RFTDC")
            {
                remoteScan.StartInfo.FileName = rftdcExe;
                remoteScan.StartInfo.Arguments = String.Format("-pushonly -workdir \"{0}\" {1} -outbase {2}", workdir, String.Join(" ", cmdlineArgs.ToArray()), dataCollectorTempName);
                remoteScan.StartInfo.WorkingDirectory = Path.Combine(Work.cwd, "collectors", "rftdc");
            }
            else
            {
                remoteScan.StartInfo.FileName = @"collectors\wmidispatcher\WmiDispatcherCmdLine.exe";
                // Every path passed here is quoted because the work folder is under the current
                // directory and may contain spaces.
                remoteScan.StartInfo.Arguments = "-settings \"" + workdir + @"\settings.txt"" -targets """ + workdir + @"\targets.txt"" -workdir """ + workdir + @""" -excludes """ + workdir + @"\excludes.txt" + "\"";
                remoteScan.StartInfo.WorkingDirectory = @"collectors\wmidispatcher";
            }
            remoteScan.Start();

            /* Start a Stopwatch to track running time */
            Stopwatch sw = new Stopwatch();
            sw.Start();

            /* Send Status to Portal "Scan Started" */
            if (task.startFromState == false && AdminMessages.WantScanAdminMsg(task) == true)
            {
                List<string> types = GetPushTypesForAdminMsg(task);
                string pushdescrip = string.Format("PUSH Scan (ref #{0})", task.id);
                if (types.Count > 0)
                {
                   pushdescrip = string.Format("PUSH Scan (ref #{0}, File Scan: {1})", task.id, string.Join(",", types));
                }
                AdminMessages.AdminMessageWrapper(task.id.ToString(), task.siteName, task.name, "Scan Started", pushdescrip, parentThread.log);
            }

            /* Should we Use an Overriden Collector Timeout value? */
            TimeSpan collectorTimeout = Work.GetTimeSpanFromFile(timeoutOverrideFile, Work.defaultScanTimeout, 1, 160, "hours");
            parentThread.log.Write("Timeout Value: " + collectorTimeout.ToString());

            /* Wait for Scan to Finish */
            DateTime forceStatusUpdate = DateTime.UtcNow.AddMinutes(2);
            bool statusNeedsUpdateNow = false;
            int statusCounter = 0;
            bool stillRunning = true;
            string wmiDispatcherStatus = "";
            while (stillRunning)
            {
                // WaitForExit(1000) makes each loop pass last about a second, so statusCounter
                // counts roughly seconds. A status check that waits for a reply can stretch one
                // pass to about 30 seconds.
                stillRunning = !remoteScan.WaitForExit(1000);
                if (!stillRunning) break; // succeeded in waiting for exit

                /* Two minutes in we need to force a status update */
                if (DateTime.UtcNow > forceStatusUpdate)
                {
                    statusNeedsUpdateNow = true;
                }

                /* Check Status of Collection Running */
                if ((statusCounter += 1) >= Work.config.statusUpdateSecs | statusNeedsUpdateNow == true)
                {
                    statusCounter = 0;

                    try
                    {
                        string currentStatus = GetWmiDispatcherStatus(workdir, parentThread);
                        if (currentStatus == "") currentStatus = "Running";
                        // A plain "Running" means no new summary arrived in time, so the last
                        // known counts are kept rather than replacing them with a less specific
                        // status.
                        if (currentStatus == "Running" && wmiDispatcherStatus.Contains("Total"))
                        {
                            currentStatus = wmiDispatcherStatus;
                        }
                        if (currentStatus != wmiDispatcherStatus)
                        {
                            wmiDispatcherStatus = currentStatus;
                            parentThread.log.Write("Status has changed: " + currentStatus);
                            statusNeedsUpdateNow = true;
                        }
                        if (statusNeedsUpdateNow == true)
                        {
                            parentThread.log.Write("Time to send status to backend: " + currentStatus + ", " + statusNeedsUpdateNow);
                            string elapsed = CollectionRunnerThread.GetElapsedTime(sw);
                            string statusText = currentStatus + " (Elapsed " + elapsed + ")";
                            // Summary strings such as "Total: 10, Success: 4, Failed : 1,
                            // Remaining: 5 (Elapsed …)" lack the word, so they get the "Running. "
                            // prefix.
                            if (!statusText.ToLower().Contains("running"))
                            {
                                statusText = "Running. " + statusText;
                            }
                            parentThread.ChangeStatusAndStats(task, statusText);
                            forceStatusUpdate = DateTime.UtcNow.AddMinutes(2);
                        }
                        // Cleared whether or not anything was sent, so only the next change or the
                        // next two-minute deadline triggers another push.
                        statusNeedsUpdateNow = false;
                    }
                    catch
                    {
                        /* Ulimately Does Not Matter, Status is only Cosmetic */
                    }
                }
                /* Check Status of Collection Running */

                /* Has Collection Timeout? */
                if (sw.Elapsed > collectorTimeout)
                {
                    /* Requriements for Killing the Collector */
                    Work.CancelScans(task.id);
                    CollectionRunnerThread.collectionCanceled = true;
                    CollectionRunnerThread.collectionTimedOut = true;
                    parentThread.log.Write("Scan run time has passed its allowed time. Forcing collection cancel...");
                    break;
                }
                /* Has Collection Timeout? */
            }

            /* Stop Stopwatch */
            sw.Stop();

            /* MAXSCANS == 0 check */
            try
            {
                /* this file can be statusSummary.txt or its statusSummary-prev.txt copy */
                string wmiStatus = workdir + @"\statusSummary.txt";
                string wmiStatusPrev = workdir + @"\statusSummary-prev.txt";
                // GetWmiDispatcherStatus deletes statusSummary.txt after copying it, so the last
                // summary may survive only in the -prev copy.
                if (!File.Exists(wmiStatus) && File.Exists(wmiStatusPrev))
                {
                    wmiStatus = wmiStatusPrev;
                }
                if (File.Exists(wmiStatus))
                {
                    string text = File.ReadAllText(wmiStatus);
                    string successConns = MyUtility.GetStringBetween(text, "Success:", "\n").Trim();
                    if (successConns == "0")
                    {
                        parentThread.log.Write("No results found on any requested remote machines.");
                        CollectionRunnerThread.CreateFailedResultFile(parentThread.log, task, workdir, "Unable to scan any remote computers");
                        abortCollectionNow = true;
                    }
                }
            }
            catch
            {
            }
            /* MAXSCANS == 0 check */

            if (CollectionRunnerThread.collectionCanceled)
            {
                File.WriteAllText(workdir + @"\collectionWasCanceled.txt", "COLLECTION WAS CANCELED");
                CollectionRunnerThread.CreateFailedResultFile(parentThread.log, task, workdir, "Scan was canceled.");
                abortCollectionNow = true;
                try
                {
                    if (File.Exists(workdir + @"\logs\mainLog.txt"))
                    {
                        File.AppendAllText(workdir + @"\logs\mainLog.txt", "COLLECTION WAS CANCELED");
                    }
                }
                catch
                {
                }
            }

            // id.txt is written just before zipping so the archive records which task produced it.
            File.WriteAllText(workdir + @"\id.txt", task.id.ToString());

            /* Zip the Output Folder */
            Utility.Zip.CompressFolderWithRemovedStartingPath(task.resultFile, workdir);

            /* final status comes from RunCollection (task.adminMsg) */
            if (abortCollectionNow)
            {
                // A null adminMsg tells RunCollection that no "Scan Completed" message is sent for a
                // failed or canceled run. The failure message comes from CreateFailedResultFile
                // instead.
                task.adminMsg = null;
            }
            else
            {

                /* status message data */
                if (AdminMessages.WantScanAdminMsg(task) == true)
                {
                    List<string> types = GetPushTypesForAdminMsg(task);
                    string pushdescrip = string.Format("PUSH Scan (ref #{0}): Scan completed successfully.", task.id);
                    if (types.Count > 0)
                    {
                        pushdescrip = string.Format("PUSH Scan (ref #{0}, File Scan: {1}): Scan completed successfully.", task.id, string.Join(",", types));
                    }
                    task.adminMsg = AdminMessages.CreateAdminMsg(workdir + @"\admin-msg.txt", task.id.ToString(), task.siteName, task.name, "Scan Completed", pushdescrip);
                }
            }
            // Saving and ending the collection run for every outcome, failed or not, so the failed
            // result file also goes through the normal hand-off.
            CollectionRunnerThread.SaveForSite(task, workdir, parentThread.log);

            CollectionRunnerThread.EndCollectionWrapperGeneric(task);

            // A failed or canceled run's work folder is also kept for troubleshooting, after the
            // normal end-of-collection steps.
            if (abortCollectionNow)
            {
                CollectionRunnerThread.SaveScanForTroubleshooting(task, workdir);
            }
        }

        /// <summary>
        /// Asks for a fresh status summary and returns it as one line of counts. It returns
        /// "Running" when no summary appears within about 30 seconds or when any step throws.
        /// </summary>
        private static string GetWmiDispatcherStatus(string workdir, CollectionRunnerThread parentThread)
        {
            string results = "Running";
            string statusFile = workdir + @"\statusSummary.txt"; // was wmidispatcher-status.txt
            string prevStatusFile = workdir + @"\statusSummary-prev.txt";
            
            try
            {
                // The current summary is copied to statusSummary-prev.txt and then deleted, so
                // only a newly written file counts as a reply. The copy leaves the end-of-run
                // check in Run something to read if no new file appears.
                Utility.MyUtility.CopyFile(statusFile, prevStatusFile);
                Utility.MyUtility.FileDelete(statusFile);
                // The empty dumpstatus.txt is created only if it is absent, and before polling
                // starts, so a new summary can appear while the loop waits.
                if (!File.Exists(workdir + @"\dumpstatus.txt"))
                {
                    File.WriteAllText(workdir + @"\dumpstatus.txt", "");
                }
                // Polls once a second for up to 30 tries for a new statusSummary.txt, which bounds
                // how long a status check can stall the wait loop in Run.
                for (int i = 0; i < 30; i++)
                {
                    if (File.Exists(statusFile))
                    {
                        // Waits two seconds after the file appears before reading it, so a file
                        // still being written is less likely to be read in part.
                        System.Threading.Thread.Sleep(2000);
                        string text = File.ReadAllText(statusFile);
                        string total = Utility.MyUtility.GetStringBetween(text, "Computers:", "\n").Trim();
                        string success = Utility.MyUtility.GetStringBetween(text, "Success:", "\n").Trim();
                        string failed = Utility.MyUtility.GetStringBetween(text, "Failed:", "\n").Trim();
                        string remaining = Utility.MyUtility.GetStringBetween(text, "Remaining:", "\n").Trim();
                        // For example, lines "Computers: 10", "Success: 4", "Failed: 1" and
                        // "Remaining: 5" give "Total: 10, Success: 4, Failed : 1, Remaining: 5".
                        // Any label that is not found leaves its field as whatever
                        // GetStringBetween returns.
                        results = "Total: " + total + ", Success: " + success + ", Failed : " + failed + ", Remaining: " + remaining;
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception)
            {
            }
            return results;
        }

        /// <summary>
        /// Builds the file-scan label for the admin messages, returning at most one entry, or an
        /// empty list when neither the site type nor the flags name a scan.
        /// </summary>
        private static List<string> GetPushTypesForAdminMsg(Tasks.Task task)
        {
            // Keys are compared against the lowercased SITETYPE value, so they must stay
            // lowercase.
            Dictionary<string, string> map = new Dictionary<string, string>() {
                { "hipaa", "HIPAA" },
                { "cyberinsurance", "CI" },
                { "nist", "NIST" },
                { "cmmc", "CMMC" },
                { "ukgdpr", "UKGDPR" }
            };
            /* do we have some type? */
            List<string> flags = CollectionRunnerThread.GetFlagListFromTask(task);
            List<string> results = new List<string>();
            string sitetype = MyUtility.GetKeyNoncase(task.siteParameters, "SITETYPE").ToLower();
            // A known site type always produces a label. Either deep flag makes it Deep, so a
            // "hipaa" site with -hipaadeep gives "HIPAA Deep", and without a deep flag it gives
            // "HIPAA Quick".
            if (map.ContainsKey(sitetype))
            {
                /* site type wins */
                if (MyUtility.ArgHave(flags, "-gdprdeep") || MyUtility.ArgHave(flags, "-hipaadeep"))
                {
                    results.Add(string.Format("{0} Deep", map[sitetype]));
                }
                else
                {
                    results.Add(string.Format("{0} Quick", map[sitetype]));
                }
            }
            else
            {
                // Without a mapped site type only the GDPR flags count, and -gdprdeep takes
                // precedence when both it and -gdprquick are present.
                if (MyUtility.ArgHave(flags, "-gdprdeep"))
                {
                    results.Add("GDPR Deep");
                }
                else if (MyUtility.ArgHave(flags, "-gdprquick"))
                {
                    results.Add("GDPR Quick");
                }
            }
            return results;
        }

    }
}
