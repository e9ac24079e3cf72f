/*
 * Pushes a collector executable to remote computers through WmiDispatcherCmdLine.exe and tracks
 * the run. Run writes settings.txt, targets.txt and excludes.txt into a folder named after the
 * dispatch type, starts the dispatcher, and polls it about once a second. It fetches progress
 * through GetWmiDispatcherStatus and finally zips the whole folder as the task result.
 * RunForDetector writes the same three files for a fixed nacmdline.exe push, with optional
 * file-scan and ABDS arguments, and hands off to WmiRunForDetector, which runs a similar
 * wait-and-status loop without zipping. BuildWmiCredList merges a primary user and password pair
 * with repeated -wmicred flags into the "wmiCred=" lines that both settings builders write.
 */
using NetworkDetectiveInspector.Threads.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility;

namespace NetworkDetectiveInspector.Threads.CollectionRunner.Collections.WmiDispatcher
{
    static class WmiDispatcherCollection
    {
        /// <summary>
        /// dispatchType chooses both the working folder and the collector settings. For example,
        /// "pushsdf" with task id 7 uses tmp\pushsdf and a result named "pushsdf-7.zip". A type not
        /// matched below gets no exeToRun line.
        /// </summary>
        public static void Run(Tasks.Task task, CollectionRunnerThread parentThread, string dispatchType)
        {
            string resultFilename = dispatchType + "-" + task.id.ToString();
            string workdir = Environment.CurrentDirectory + "\\tmp\\" + dispatchType;

            CollectionRunnerThread.StartCollectionCommonTasks(workdir, task, parentThread.log);

            List<string> flagList = new List<string>();
            if (task.parameters.ContainsKey("Flags"))
            {
                string flagString = task.parameters["Flags"];
                string[] flags = flagString.Split('|');
                foreach (string f in flags)
                    flagList.Add(f);
            }

            // ignoreSelf defaults to "true". In the listed modes it becomes "true" only when
            // -skipscanhost is among the flags, and "false" otherwise.
            string skipScanHost = "true";
            if (Work.forEvlaTroServer || Work.forRemoteDataCollector || Work.forNetworkGlueCollector || Work.forDiscoveryAgent)
            {
                skipScanHost = flagList.Contains("-skipscanhost").ToString().ToLower();
            }

            // The files are rebuilt unless the task resumes from state and both settings.txt and
            // targets.txt already exist. The existence of excludes.txt is not checked.
            if (!task.startFromState || !File.Exists(workdir + "\\settings.txt") || !File.Exists(workdir + "\\targets.txt"))
            {
                int maxworkerthreads = 50;
                string user = MyUtility.ArgGetString(flagList, "-credsuser", "");
                string pwd = MyUtility.ArgGetString(flagList, "-credsepwd", "");
                string targets = MyUtility.ArgGetString(flagList, "-computers", "");
                string excludes = MyUtility.ArgGetString(flagList, "-excludeips", "");
                List<string> wmiCredList = BuildWmiCredList(user, pwd, flagList);
                List<string> targetList = MyUtility.StringToList(targets, false);
                List<string> excludeList = MyUtility.StringToList(excludes, false);
                // settings.txt is a set of key=value lines. This first line is written for every
                // dispatch type, and the branches below add the collector-specific keys.
                string settingsContent = "selfExtractingExe=NetworkDetectiveDataCollectorNoRun.exe" + Environment.NewLine;
                if (dispatchType == "pushcdf")
                {
                    settingsContent += "exeToRun=nddc.exe" + Environment.NewLine;
                    settingsContent += "exeArgs=-local -silent -nondf" + Environment.NewLine;
                    settingsContent += "remoteExtToCollect=*.cdf" + Environment.NewLine;
                    settingsContent += "remoteDataFolder=cdf" + Environment.NewLine;
                }
                else if (dispatchType == "pushsdf")
                {
                    // For pushsdf, a -logins flag adds -logins to the sddc.exe arguments. Without
                    // it, only -common -nozip are passed.
                    bool includeloginhistory = MyUtility.ArgGetBool(flagList, "-logins", false);
                    settingsContent += "exeToRun=sddc.exe" + Environment.NewLine;
                    if (includeloginhistory)
                        settingsContent += "exeArgs=-common -nozip -logins" + Environment.NewLine;
                    else
                        settingsContent += "exeArgs=-common -nozip" + Environment.NewLine;
                    settingsContent += "remoteExtToCollect=*.sdf,*.wdf,*.ldf" + Environment.NewLine;
                }
                else if (dispatchType == "pushldf")
                {
                    settingsContent += "exeToRun=sddc.exe" + Environment.NewLine;
                    settingsContent += "exeArgs=-logins" + Environment.NewLine;
                    settingsContent += "remoteExtToCollect=*.ldf" + Environment.NewLine;
                }
                else if (dispatchType == "pushhdf")
                {
                    settingsContent += "exeToRun=hipaadc.exe" + Environment.NewLine;
                    settingsContent += "remoteExtToCollect=*.hdf" + Environment.NewLine;
                    settingsContent += "remoteDataFolder=output" + Environment.NewLine;
                }
                else if (dispatchType == "pushhdfdeep")
                {
                    settingsContent += "exeToRun=hipaadc.exe" + Environment.NewLine;
                    settingsContent += "exeArgs=-hipaadeep" + Environment.NewLine;
                    settingsContent += "remoteExtToCollect=*.hdf" + Environment.NewLine;
                    settingsContent += "remoteDataFolder=output" + Environment.NewLine;
                    // The deep variants, pushhdfdeep here and pushpcideep below, also set
                    // computertimeoutmins=180.
                    settingsContent += "computertimeoutmins=180" + Environment.NewLine;
                }
                else if (dispatchType == "pushpciquick")
                {
                    settingsContent += "exeToRun=pcidc.exe" + Environment.NewLine;
                    settingsContent += "remoteExtToCollect=*.pci" + Environment.NewLine;
                    settingsContent += "remoteDataFolder=output" + Environment.NewLine;
                }
                else if (dispatchType == "pushpcideep")
                {
                    settingsContent += "exeToRun=pcidc.exe" + Environment.NewLine;
                    settingsContent += "exeArgs=-deep" + Environment.NewLine;
                    settingsContent += "remoteExtToCollect=*.pcd" + Environment.NewLine;
                    settingsContent += "remoteDataFolder=output" + Environment.NewLine;
                    settingsContent += "computertimeoutmins=180" + Environment.NewLine;
                }
                settingsContent += "workerThreads=" + maxworkerthreads.ToString() + Environment.NewLine;
                settingsContent += "ignoreSelf=" + skipScanHost + Environment.NewLine;
                // The remote folder name carries Work.deviceId, so each device uses its own folder
                // on the targets.
                settingsContent += "remotefoldername=NetworkDetective-" + Work.deviceId + Environment.NewLine;
                foreach (string wmiCred in wmiCredList)
                {
                    settingsContent += "wmiCred=" + wmiCred + Environment.NewLine;
                }
                File.WriteAllText(workdir + "\\settings.txt", settingsContent);
                File.WriteAllLines(workdir + "\\targets.txt", targetList.ToArray());
                File.WriteAllLines(workdir + "\\excludes.txt", excludeList.ToArray());
                Thread.Sleep(2000);
            }

            parentThread.log.Write("Site Name: " + task.siteName);

            task.resultFile = workdir + "\\" + resultFilename + ".zip";
            using Process p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.RedirectStandardError = false;
            p.StartInfo.CreateNoWindow = true;
            // With UseShellExecute false, this relative FileName is resolved against the process's
            // current directory, not WorkingDirectory. That is the same base that workdir is built
            // from.
            p.StartInfo.FileName = "collectors\\wmidispatcher\\WmiDispatcherCmdLine.exe";
            p.StartInfo.Arguments = "-settings \"" + workdir + "\\settings.txt\" -targets \"" + workdir + "\\targets.txt\" -workdir \"" + workdir + "\" -excludes \"" + workdir + "\\excludes.txt\"";
            p.StartInfo.WorkingDirectory = "collectors\\wmidispatcher";
            p.Start();

            // The stopwatch starts after launch, so the elapsed time and the timeout do not
            // include the setup above.
            Stopwatch st = new Stopwatch();
            st.Start();

            TimeSpan ScanMaxLength = Work.defaultScanTimeout;
            DateTime nextStatusUpdateTime = DateTime.UtcNow.AddMinutes(2);
            bool sendEvenIfNotChanged = false;
            int statusCheckCounter = 0;
            bool keepWaiting = true;
            string lastStatus = "";

            while (keepWaiting)
            {
                // Unlike the SQL loop, an exit breaks out at once, so no final status is sent
                // after the dispatcher finishes.
                keepWaiting = !p.WaitForExit(1000);
                if (!keepWaiting)
                {
                    break;
                }

                if (DateTime.UtcNow > nextStatusUpdateTime)
                {
                    sendEvenIfNotChanged = true;
                }

                // The test uses >=, so with statusUpdateSecs of 0 or less a check runs on every
                // pass. Each check can block for about 30 seconds inside GetWmiDispatcherStatus,
                // so passes are not one second apart while a check runs.
                if (++statusCheckCounter >= Work.config.statusUpdateSecs || sendEvenIfNotChanged)
                {
                    statusCheckCounter = 0;

                    try
                    {
                        string currentStatus = GetWmiDispatcherStatus(workdir, parentThread);
                        if (currentStatus == "")
                            currentStatus = "Running";
                        // A plain "Running" means no summary was read this time. Keeping the
                        // previous counts stops the reported status from falling back to "Running"
                        // between summaries.
                        if (currentStatus == "Running" && lastStatus.Contains("Total"))
                        {
                            currentStatus = lastStatus;
                        }
                        if (currentStatus != lastStatus)
                        {
                            lastStatus = currentStatus;
                            parentThread.log.Write("Status has changed: " + currentStatus);
                            sendEvenIfNotChanged = true;
                        }

                        if (sendEvenIfNotChanged)
                        {
                            parentThread.log.Write("Time to send status to backend: " + currentStatus + ", " + sendEvenIfNotChanged.ToString());
                            string elapsed = CollectionRunnerThread.GetElapsedTime(st);
                            string statusOnly = currentStatus + " (Elapsed " + elapsed + ")";
                            // Count text such as "Total: 10, Success: 4, Failed : 1, Remaining: 5
                            // (Elapsed …)" contains no "running", so it is sent as "Running.
                            // Total: 10, …".
                            if (!statusOnly.ToLower().Contains("running"))
                            {
                                statusOnly = "Running. " + statusOnly;
                            }
                            parentThread.ChangeStatusAndStats(task, statusOnly);
                            nextStatusUpdateTime = DateTime.UtcNow.AddMinutes(2);
                        }
                        sendEvenIfNotChanged = false;
                    }
                    catch
                    {
                    }
                }

                if (st.Elapsed > ScanMaxLength)
                {
                    // The timeout breaks out without waiting for the dispatcher to exit. The flags
                    // set here drive the cancel marker below.
                    Work.CancelScans(task.id);
                    CollectionRunnerThread.collectionCanceled = true;
                    CollectionRunnerThread.collectionTimedOut = true;
                    parentThread.log.Write("Scan run time has passed its allowed time. Forcing collection cancel...");
                    break;
                }
            }

            st.Stop();

            if (CollectionRunnerThread.collectionCanceled)
            {
                // The marker is written whenever collectionCanceled is set, including by code
                // outside this method. The note is appended to the dispatcher's main log only when
                // that log exists.
                File.WriteAllText(workdir + "\\collectionWasCanceled.txt", "COLLECTION WAS CANCELED");
                try
                {
                    if (File.Exists(workdir + "\\logs\\mainLog.txt"))
                    {
                        File.AppendAllText(workdir + "\\logs\\mainLog.txt", "COLLECTION WAS CANCELED");
                    }
                }
                catch
                {
                    // Do nothing.
                }
            }

            File.WriteAllText(workdir + "\\id.txt", task.id.ToString());

            // The whole working folder, including settings, lists, logs, markers and id.txt, goes
            // into task.resultFile before it is saved for the site.
            Zip.CompressFolderWithRemovedStartingPath(task.resultFile, workdir);

            CollectionRunnerThread.SaveForSite(task, workdir, parentThread.log);

            CollectionRunnerThread.EndCollectionWrapperGeneric(task);
        }

        /// <summary>
        /// Moves the last statusSummary.txt to statusSummary-prev.txt, deletes it, and creates
        /// dumpstatus.txt if that file is absent. It then checks up to 30 times, one second apart,
        /// for a new statusSummary.txt. When the file appears, it waits two seconds more, reads the
        /// Computers, Success, Failed and Remaining fields and builds one status line from them. If
        /// no file appears or anything throws, it returns "Running".
        /// </summary>
        static string GetWmiDispatcherStatus(string workdir, CollectionRunnerThread parentThread)
        {
            string status = "Running";
            string statusFile = workdir + "\\statusSummary.txt";
            string statusFilePrev = workdir + "\\statusSummary-prev.txt";
            try
            {
                MyUtility.CopyFile(statusFile, statusFilePrev);
                MyUtility.FileDelete(statusFile);
                if (!File.Exists(workdir + "\\dumpstatus.txt"))
                {
                    File.WriteAllText(workdir + "\\dumpstatus.txt", "");
                }
                for (int i = 0; i < 30; i++)
                {
                    if (File.Exists(statusFile))
                    {
                        Thread.Sleep(2000);
                        string statusContents = File.ReadAllText(statusFile);
                        string total = MyUtility.GetStringBetween(statusContents, "Computers:", "\n").Trim();
                        string success = MyUtility.GetStringBetween(statusContents, "Success:", "\n").Trim();
                        string failed = MyUtility.GetStringBetween(statusContents, "Failed:", "\n").Trim();
                        string remaining = MyUtility.GetStringBetween(statusContents, "Remaining:", "\n").Trim();
                        // The result has the form "Total: 12, Success: 8, Failed : 1, Remaining:
                        // 3". Each value is trimmed, and an absent label contributes whatever
                        // GetStringBetween yields.
                        status = "Total: " + total + ", Success: " + success + ", Failed : " + failed + ", Remaining: " + remaining;
                        break;
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (Exception)
            {
            }
            return status;
        }

        /// <summary>
        /// Runs the same dispatcher command and status loop as Run, on a settings file already
        /// written by RunForDetector. It ends only when the process exits: there is no scan-length
        /// check, no cancel flags are set and no zip is made. Each pass adds a one-second sleep to
        /// the one-second wait.
        /// </summary>
        static void WmiRunForDetector(Tasks.Task task, CollectionRunnerThread parentThread, string workdir, string tag)
        {
            using Process p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.RedirectStandardError = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.FileName = "collectors\\wmidispatcher\\WmiDispatcherCmdLine.exe";
            p.StartInfo.Arguments = "-settings \"" + workdir + "\\settings.txt\" -targets \"" + workdir + "\\targets.txt\" -workdir \"" + workdir + "\" -excludes \"" + workdir + "\\excludes.txt\"";
            p.StartInfo.WorkingDirectory = "collectors\\wmidispatcher";
            p.Start();

            Stopwatch st = new Stopwatch();
            st.Start();

            DateTime nextStatusUpdateTime = DateTime.UtcNow.AddMinutes(2);
            bool sendEvenIfNotChanged = false;
            int statusCheckCounter = 0;
            bool keepWaiting = true;
            string lastStatus = "";

            while (keepWaiting)
            {
                keepWaiting = !p.WaitForExit(1000);
                if (!keepWaiting)
                {
                    break;
                }

                if (DateTime.UtcNow > nextStatusUpdateTime)
                {
                    sendEvenIfNotChanged = true;
                }

                if (++statusCheckCounter >= Work.config.statusUpdateSecs || sendEvenIfNotChanged)
                {
                    statusCheckCounter = 0;

                    try
                    {
                        string currentStatus = GetWmiDispatcherStatus(workdir, parentThread);
                        if (currentStatus == "")
                            currentStatus = "Running";
                        if (currentStatus == "Running" && lastStatus.Contains("Total"))
                        {
                            currentStatus = lastStatus;
                        }
                        if (currentStatus != lastStatus)
                        {
                            lastStatus = currentStatus;
                            parentThread.log.Write("Status has changed: " + currentStatus);
                            sendEvenIfNotChanged = true;
                        }

                        if (sendEvenIfNotChanged)
                        {
                            parentThread.log.Write("Time to send status to backend: " + currentStatus + ", " + sendEvenIfNotChanged.ToString());
                            string elapsed = CollectionRunnerThread.GetElapsedTime(st);
                            string statusOnly = currentStatus + " (Elapsed " + elapsed + ")";
                            if (!statusOnly.ToLower().Contains("running"))
                            {
                                // The tag names the run in the status, so a count status is sent
                                // as "Running (PUSH). Total: …".
                                statusOnly = "Running (" + tag + "). " + statusOnly;
                            }
                            parentThread.ChangeStatusAndStats(task, statusOnly);
                            nextStatusUpdateTime = DateTime.UtcNow.AddMinutes(2);
                        }
                        sendEvenIfNotChanged = false;
                    }
                    catch
                    {
                    }
                }

                // Together with WaitForExit(1000), this makes each pass take about two seconds
                // when no status check runs.
                Thread.Sleep(1000);
            }

            st.Stop();
        }

        public static void RunForDetector(Tasks.Task task, CollectionRunnerThread parentThread, ref bool didFileScanRun, string filescanday, string filescantype, string abdsSiteKey, string abdsScanId, List<string> flagList)
        {
            // The folder is fixed at Work.cwd\tmp\ndc, whatever the task type.
            string workdir = Work.cwd + "\\tmp\\ndc";
            try
            {
                // Reset first, so the caller sees false if anything fails before the day-of-week
                // check.
                didFileScanRun = false;

                string targets = MyUtility.ArgGetString(flagList, "-ipranges", "").Trim();
                string excludes = MyUtility.ArgGetString(flagList, "-excludeips", "");
                List<string> targetList = MyUtility.StringToList(targets, false);
                List<string> excludeList = MyUtility.StringToList(excludes, false);
                // Targets come from -ipranges and are written every time, with no resume check as
                // Run has.
                File.WriteAllText(workdir + "\\targets.txt", string.Join(Environment.NewLine, targetList.ToArray()));
                File.WriteAllLines(workdir + "\\excludes.txt", excludeList.ToArray());

                string fqnCredsFile = Path.Combine(workdir, "fqn-creds.txt");

                List<string> wmiCredList = new List<string>();
                // A fqn-creds.txt file in the folder takes the place of the credentials passed in
                // the flags. Its lines are used as wmiCred values directly.
                if (File.Exists(fqnCredsFile))
                {
                    wmiCredList = MyUtility.FileToList(fqnCredsFile);
                }
                else
                {
                    string backendCredUser = MyUtility.ArgGetString(flagList, "-credsuser", "");
                    string backendCredPassword = MyUtility.ArgGetString(flagList, "-credsepwd", "");
                    wmiCredList = BuildWmiCredList(backendCredUser, backendCredPassword, flagList);
                }

                // A copy is used so the caller's flagList is left unchanged. -computer and
                // -security are added before TranslatePushScanFlags runs on the copy, and
                // -detector is added after it.
                List<string> scanArgs = new List<string>(flagList);
                scanArgs.Add("-computer");
                scanArgs.Add("-security");
                NetworkDetectiveHelper.NdHelper.TranslatePushScanFlags(scanArgs);
                scanArgs.Add("-detector");

                // Check for file scan.
                try
                {
                    parentThread.log.Write("File Scan Day of Week: " + filescanday, 0, true, true);
                    parentThread.log.Write("File Scan Types: " + filescantype, 0, true, true);
                    if (filescanday != "")
                    {
                        // DayOfWeek names are the enum names, so a filescanday of "monday" matches
                        // on Mondays. An empty filescanday skips the file scan entirely.
                        if (filescanday == DateTime.Now.DayOfWeek.ToString().ToLower())
                        {
                            didFileScanRun = true;
                            parentThread.log.Write("It is the day of the week to do the file scan.", 0, true, true);
                            // These are substring tests, so a filescantype of "hipaa,pci" enables
                            // both the HIPAA and PCI arguments.
                            if (filescantype.Contains("hipaa"))
                            {
                                parentThread.log.Write("File Scan Enabled for: HIPAA", 0, true, true);
                                scanArgs.Add("-hipaadeep");
                            }
                            if (filescantype.Contains("pci"))
                            {
                                parentThread.log.Write("File Scan Enabled for: PCI", 0, true, true);
                                scanArgs.Add("-pci");
                                scanArgs.Add("deep");
                            }
                            if (filescantype.Contains("pii"))
                            {
                                parentThread.log.Write("File Scan Enabled for: PII", 0, true, true);
                                scanArgs.Add("-pii");
                            }
                        }
                        else
                        {
                            parentThread.log.Write("It is NOT the day of the week to do the file scan.", 0, true, true);
                        }
                    }
                }
                catch
                {

                }

                // ABDS arguments are added only when both the site key and the scan id are
                // non-empty.
                if (abdsSiteKey != "" && abdsScanId != "")
                {
                    scanArgs.Add("-abdssitekey");
                    scanArgs.Add(abdsSiteKey);
                    scanArgs.Add("-abdsscanid");
                    scanArgs.Add(abdsScanId);
                    parentThread.log.Write("ABDS flags added to list.");
                }

                int maxworkerthreads = 50;
                string skipScanHost = "true";

                if (Work.forEvlaTroServer || Work.forRemoteDataCollector || Work.forNetworkGlueCollector || Work.forDiscoveryAgent)
                {
                    skipScanHost = flagList.Contains("-skipscanhost").ToString().ToLower();
                }

                try
                {
                    // All arguments are joined with spaces, followed by -nozip, onto the single
                    // exeArgs line of settings.txt.
                    string scanArgsString = string.Join(" ", scanArgs.ToArray());
                    scanArgsString += " -nozip";
                    parentThread.log.Write("Local scan args: " + scanArgsString, 0, true, true);
                    string settingsContent = "selfExtractingExe=NetworkDetectiveDataCollectorNoRun.exe" + Environment.NewLine;
                    settingsContent += "exeToRun=nacmdline.exe" + Environment.NewLine;
                    settingsContent += "exeArgs=" + scanArgsString + Environment.NewLine;
                    // This push collects four output types in one run, where Run's dispatch types
                    // each collect their own extension.
                    settingsContent += "remoteExtToCollect=*.cdf,*.sdf,*.wdf,*.ldf" + Environment.NewLine;
                    settingsContent += "workerThreads=" + maxworkerthreads.ToString() + Environment.NewLine;
                    settingsContent += "ignoreSelf=" + skipScanHost + Environment.NewLine;
                    settingsContent += "remotefoldername=NetworkDetective-" + Work.deviceId + Environment.NewLine;
                    foreach (string wmiCred in wmiCredList)
                    {
                        settingsContent += "wmiCred=" + wmiCred + Environment.NewLine;
                    }

                    File.WriteAllText(workdir + "\\settings.txt", settingsContent);
                    Thread.Sleep(2000);
                    WmiRunForDetector(task, parentThread, workdir, "PUSH");
                }
                catch (Exception e)
                {
                    parentThread.log.Write(e.ToString());
                }
            }
            catch (Exception e)
            {
                parentThread.log.Write(e.ToString());
            }
        }

        /// <summary>
        /// A non-empty wmiUser adds "user=password", or "user=" when the password is empty. Each
        /// value that follows a -wmicred flag is then added once. For user "a", an empty password
        /// and flags ["-wmicred","b","-wmicred","b"], the result is ["a=", "b"].
        /// </summary>
        public static List<string> BuildWmiCredList(string wmiUser, string wmiPwd, List<string> flagList)
        {
            List<string> wmiCredList = new List<string>();

            if (wmiUser != "")
            {
                string wmiLine = wmiUser + "=";
                if (wmiPwd != "")
                {
                    wmiLine += wmiPwd;
                }
                wmiCredList.Add(wmiLine);
            }

            for (int i = 0; i < flagList.Count; i++)
            {
                try
                {
                    if (flagList[i] == "-wmicred")
                    {
                        // A trailing -wmicred with no value makes flagList[i + 1] throw, and the
                        // empty catch ignores it. A value equal to an existing entry is skipped.
                        if (!wmiCredList.Contains(flagList[i + 1]))
                        {
                            wmiCredList.Add(flagList[i + 1]);
                        }
                        // Skips past the value just consumed, so it is not examined as a flag
                        // itself.
                        i++;
                    }
                }
                catch
                {

                }
            }

            return wmiCredList;
        }
    }
}
