/*
 * Polls a queue folder for alert configuration files and, for each one, runs an external alert
 * generator against copies of a site's current and previous scan folders. StartThread fills the
 * static paths, opens the log and loops every two seconds while running is true, calling
 * ProcessAlertQueue only when the generator executable exists. ProcessAlertQueue takes one config
 * per call, copies the scan folders into a shared work area under alertLocker, runs the generator
 * while sending stats, then reports email failures and rolls the scan folders forward. The paths
 * are static and empty until StartThread sets them, so the queue methods depend on it having run
 * first.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Net;

using Utility;


namespace NetworkDetectiveInspector.Threads.Alerter
{
    public class AlerterThread
    {
        /// <summary>
        /// Cleared by Stop; the loop checks it once per pass, so it exits only after the current
        /// pass and its sleep.
        /// </summary>
        public bool running = true;
        /// <summary>
        /// Obtained in StartThread and handed to every Work.SendStats call made by this thread.
        /// </summary>
        NetworkDetectiveInspector.com.evlatro.go.fmit_na_ws ws = null;

        /// <summary>
        /// Static and shared by every instance; each StartThread call rebuilds them from Work.cwd.
        /// </summary>
        static string alerterExe = "";
        static string alertQueue = "";

        /// <summary>
        /// Scratch area that is wiped and rebuilt for each alert; workNdz and workNdzp sit inside
        /// it, so only one alert at a time may prepare it.
        /// </summary>
        static string workBase = "";
        static string workNdz = "";
        static string workNdzp = "";

        /// <summary>
        /// Guards both the queue listing and the preparation of workBase; being public and static,
        /// any code can lock on it.
        /// </summary>
        public static object alertLocker = new object();

        private Thread thread;
        private Utility.Log log;


        #region thread methods


        /// <summary>
        /// Clears running so the polling loop ends, then aborts the worker thread; any exception
        /// raised along the way is ignored.
        /// </summary>
        public void Stop()
        {
            try
            {
                log.Write("Asked to stop running.");
                running = false;
                thread.Abort();
            }
            catch { }
        }


        public void Start()
        {
            // The new thread is a foreground thread, the default for Thread.
            thread = new Thread(new ThreadStart(this.StartThread));
            thread.Start();
        }


        public void StartThread()
        {
            // Work.cwd must already be set, since every path here is built from it.
            alerterExe = Work.cwd + "\\alerter\\AlertGenerator.exe";
            alertQueue = Work.cwd + "\\tmp\\alerter\\queue";

            workBase = Work.cwd + "\\tmp\\alerter\\work";
            workNdz = workBase + "\\current";
            workNdzp = workBase + "\\previous";

            // The log is created on the worker thread, not in Start.
            log = new Log(Program.applicationPath + "\\log", "alerter.dbg");
            log.PreviousDirectory = Program.applicationPath + "\\log\\previous";
            log.LogsToKeep = Work.config.logsToKeep;
            log.Open();

            log.Write("Version: " + Version.version);
            log.Write("Device ID: " + Work.deviceId);

            log.Write("Entering main flow...");
            ws = Work.GetFmitNaWs();

            // Each branch sets its own flag and clears the other, so a state is logged once per
            // change: many passes with the executable present give one line, and removing it later
            // gives one "does not support" line.
            bool isAlertNotSupportedLogged = false; // flag to prevent log flooding
            bool isAlertSupportedLogged = false;

            // Created up front because ProcessAlertQueue returns at once when the queue folder is
            // missing.
            MyUtility.CreateDir(alertQueue);

            while (running)
            {
                try
                {
                    // Checked on every pass, so the executable can appear or vanish while the
                    // thread runs.
                    if (System.IO.File.Exists(alerterExe))
                    {
                        if (isAlertSupportedLogged == false)
                        {
                            log.Write("This NDA supports Alert Generation.");
                            isAlertSupportedLogged = true;
                        }

                        isAlertNotSupportedLogged = false;

                        ProcessAlertQueue();
                    }
                    else
                    {
                        if (isAlertNotSupportedLogged == false)
                        {
                            log.Write("This NDA does not support Alert Generation.");
                            isAlertNotSupportedLogged = true;
                        }

                        isAlertSupportedLogged = false; // reset main flag in case NDA gets updated to support alert gen
                    }
                }
                catch { }

                // At most one config is handled per pass, so three queued configs take at least
                // three passes.
                Thread.Sleep(2000);
            }
        }


        #endregion


        /// <summary>
        /// Lists *.config files under alertLocker and returns whichever path the listing yields
        /// first, or "" when there are none; the loop returns on its first iteration. The lock
        /// covers only the listing and does not reserve the file.
        /// </summary>
        public string GetNextAlertCfg()
        {
            lock (alertLocker)
            {
                string[] files = System.IO.Directory.GetFiles(alertQueue, "*.config");

                for (int i = 0; i < files.Length; i++)
                {
                    return files[i];
                }
            }

            return "";
        }


        /// <summary>
        /// Handles one queued config end to end; in every branch that gets past the opening checks,
        /// the config is removed from the queue so it is not picked up again.
        /// </summary>
        public void ProcessAlertQueue()
        {
            if (!System.IO.Directory.Exists(alertQueue)) return;

            string alertCfg = GetNextAlertCfg();

            if (alertCfg != "")
            {
                bool isReady = false;
                string alertCfgFileName = "";
                string alertCfgName = "";

                try
                {
                    log.Write("Alert Config: " + alertCfg);

                    alertCfgFileName = new FileInfo(alertCfg).Name;
                    // This name labels the alert's output folder and its audit entries.
                    alertCfgName = MyUtility.GetStringBefore(alertCfgFileName, ".");
                    string text = System.IO.File.ReadAllText(alertCfg);
                    string siteName = MyUtility.GetStringBetween(text, "<SiteName>", "<");
                    // Decoded because the raw text still carries XML entity escapes such as &amp;.
                    siteName = WebUtility.HtmlDecode(siteName);
                    log.Write("  Site Name: " + siteName);
                    string isWeekly = MyUtility.GetStringBetween(text, "<IsWeekly>", "<");
                    log.Write("  Is Weekly: " + isWeekly);
                    text = "";

                    // gather email setting info
                    XElement cfgDoc = XElement.Load(alertCfg);
                    // Loaded from the same config and used only after the run, when email failures
                    // are reported.
                    AdminMessageSettings adminMessageSettings = new AdminMessageSettings();
                    adminMessageSettings.Load(cfgDoc);
                    SmtpSettings smtpSettings = new SmtpSettings();
                    smtpSettings.Load(cfgDoc, false);

                    string currentScan = Work.repositoryBase + siteName + "\\scans\\current";
                    string previousScan = Work.repositoryBase + siteName + "\\scans\\previous-alerting-daily";
                    string previousScan2 = Work.repositoryBase + siteName + "\\scans\\previous-alerting-daily2";

                    // Compared in lower case, so "True" or "TRUE" selects the weekly folders; any
                    // other value, empty included, keeps the daily ones.
                    if (isWeekly.ToLower() == "true")
                    {
                        previousScan = Work.repositoryBase + siteName + "\\scans\\previous-alerting-weekly";
                        previousScan2 = Work.repositoryBase + siteName + "\\scans\\previous-alerting-weekly2";
                    }

                    string outDir = Work.repositoryBase + siteName + "\\alerts\\" + alertCfgName;
                    string logFile = outDir + "\\log.txt";

                    // prepare for the first previous scan
                    if (!System.IO.Directory.Exists(previousScan))
                    {
                        // On a site's first alert the previous folder is created empty so the copy
                        // below has a source.
                        MyUtility.CreateDir(previousScan, 2000);
                    }

                    Audit.StartAlert(alertCfgName, "Running", siteName);

                    log.Write("  Waiting on alerter lock...");

                    // workBase is shared by all instances, so preparing it takes the same lock as
                    // the queue listing.
                    lock (alertLocker)
                    {
                        try
                        {
                            log.Write("  Got alerter lock.");

                            MyUtility.CreateDir(currentScan, 2000);
                            MyUtility.CreateDir(previousScan, 2000);

                            log.Write("  Creating tmp work folder...");
                            if (System.IO.Directory.Exists(workBase))
                            {
                                // An old work area is removed and the code pauses two seconds
                                // before recreating it.
                                MyUtility.DeleteDir(workBase);
                                System.Threading.Thread.Sleep(2000);
                            }
                            MyUtility.CreateDir(workBase, 2000);

                            log.Write("  Creating alert folder...");
                            // Clearing the output folder replaces any results from an earlier run
                            // of the same alert.
                            if (System.IO.Directory.Exists(outDir))
                            {
                                MyUtility.DeleteDir(outDir);
                                System.Threading.Thread.Sleep(2000);
                            }
                            MyUtility.CreateDir(outDir, 2000);

                            log.Write("  Copying current scan folder...");
                            MyUtility.CopyDirectory(currentScan, workNdz);

                            log.Write("  Copying previous scan folder...");
                            MyUtility.CopyDirectory(previousScan, workNdzp);

                            // Reached only if every step above succeeded; an exception is logged
                            // and leaves this false.
                            isReady = true;
                        }
                        catch (Exception e) { log.Write(e.Message); }

                        log.Write("  Released on alerter lock.");
                    }

                    if (isReady)
                    {
                        bool generated = false;
                        try
                        {
                            log.Write("  Launching alerter...");

                            using Process p = new Process();
                            // Shell execution must be off for the output streams to be redirected.
                            p.StartInfo.UseShellExecute = false;
                            p.StartInfo.RedirectStandardOutput = true;
                            p.StartInfo.RedirectStandardError = true;
                            p.StartInfo.CreateNoWindow = true;

                            p.StartInfo.FileName = Work.cwd + "\\alerter\\AlertGenerator.exe";
                            // Paths are quoted so spaces in site or alert names survive argument
                            // parsing.
                            p.StartInfo.Arguments = "-xml \"" + alertCfg + "\" ";
                            p.StartInfo.Arguments += "-ndz \"" + workNdz + "\" ";
                            p.StartInfo.Arguments += "-ndzp \"" + workNdzp + "\" ";
                            p.StartInfo.Arguments += "-outdir \"" + outDir + "\" ";
                            p.StartInfo.Arguments += "-log \"" + logFile + "\" ";

                            if (Work.forEvlaTroServer)
                            {
                                p.StartInfo.Arguments += "-rfsharebase \"" + Work.cwd + "\" ";
                            }

                            p.StartInfo.WorkingDirectory = Work.cwd + "\\alerter";

                            // The device id is passed unquoted.
                            p.StartInfo.Arguments += "-deviceid " + Work.deviceId + " ";

                            if (System.IO.File.Exists("proxy.settings"))
                            {
                                p.StartInfo.Arguments += "-proxy \"" + Work.proxyFile + "\" ";
                            }

                            p.Start();
                            // Both streams are read while the generator runs, so it never blocks
                            // on a full pipe.
                            var outputRead = p.StandardOutput.ReadToEndAsync();
                            var errorRead = p.StandardError.ReadToEndAsync();

                            // Stats go out right after launch and then every two minutes: a five
                            // minute run sends them at about 0, 2 and 4 minutes.
                            Work.SendStats(ws, log);

                            DateTime heartbeatTime = DateTime.UtcNow;
                            heartbeatTime = heartbeatTime.AddMinutes(2);
                            bool isRunning = true;
                            while (isRunning)
                            {
                                // WaitForExit(1000) returns true once the process has exited, so
                                // the loop polls once a second.
                                isRunning = !p.WaitForExit(1000);

                                if (DateTime.UtcNow > heartbeatTime)
                                {
                                    Work.SendStats(ws, log);
                                    heartbeatTime = DateTime.UtcNow.AddMinutes(2);
                                }
                            }

                            // Result blocks until each stream has been read to its end.
                            string output = outputRead.Result;
                            string error = errorRead.Result;

                            System.IO.File.WriteAllText(outDir + "\\stdout.txt", output);
                            System.IO.File.WriteAllText(outDir + "\\stderr.txt", error);

                            log.Write("  Alert generator finished.");
                            // Set only when launching, waiting and writing the output files all
                            // succeed.
                            generated = true;
                        }
                        catch (Exception e) { log.Write(e.Message); }

                        // Recorded as finished even when the generator run threw.
                        Audit.FinishAlert(alertCfgName, "Finished");

                        // check for errors while sending emails
                        try
                        {
                            log.Write("  Checking for failures during the sending of emails...");

                            // A line with exactly one tab becomes a key and value; other lines are
                            // skipped, and a repeated key makes Add throw, which the inner catch
                            // ignores, so the first entry wins.
                            string sendEmailErrorsFile = outDir + "\\sendEmailErrors.txt";
                            if (File.Exists(sendEmailErrorsFile))
                            {
                                Dictionary<string, string> emailErrors = new Dictionary<string, string>();
                                string[] lines = File.ReadAllLines(sendEmailErrorsFile);
                                foreach (string line in lines)
                                {
                                    try
                                    {
                                        string[] parts = line.Split('\t');
                                        if (parts.Length == 2)
                                        {
                                            emailErrors.Add(parts[0], parts[1]);
                                        }
                                    }
                                    catch { }
                                }
                                AdminMessages.NotificationError(siteName, alertCfgName, smtpSettings, adminMessageSettings, log, emailErrors, outDir);
                            }
                            else
                            {
                                log.Write("  No errors found.");
                            }
                        }
                        catch (Exception e)
                        {
                            log.Write(e.Message);
                        }
                        
                        // Without a generator run the previous scans stay, so their changes are
                        // alerted next time.
                        if (generated)
                        try
                        {
                            log.Write("  Updating previous2 folder files...");
                            // Order matters: previous must be copied into previous2 before it is
                            // overwritten from the current copy, or both would end up holding the
                            // current scan.
                            Work.UpdatePreviousFolderFiles(previousScan, previousScan2);

                            log.Write("  Updating previous folder files...");
                            // Uses workNdz, the copy made under the lock, so previous holds
                            // exactly the scan the generator compared.
                            Work.UpdatePreviousFolderFiles(workNdz, previousScan);
                            
                            log.Write("  Update complete.");
                        }
                        catch (Exception e) { log.Write(e.Message); }

                        // The config is kept with the alert's results and then deleted from the
                        // queue.
                        MyUtility.CopyFile(alertCfg, outDir + "\\" + alertCfgFileName);

                        MyUtility.FileDelete(alertCfg);
                    }
                    else
                    {
                        // The copy step failed, so the generator never ran and the scan folders
                        // are left as they were.
                        log.Write("  FAILED to copy current and previous scan folders.");

                        MyUtility.CopyFile(alertCfg, outDir + "\\" + alertCfgFileName);

                        File.WriteAllText(outDir + "\\error.txt", "FAILED to copy current and previous scan folders.");
                        Audit.FinishAlert(alertCfgName, "Failed");

                        MyUtility.FileDelete(alertCfg);
                    }
                }
                catch (Exception e)
                {
                    log.Write(e.Message);

                    // The relative troubleshoot path resolves against the process working
                    // directory; deleting the config stops a failing file from being retried on
                    // every pass.
                    MyUtility.CopyFile(alertCfg, "troubleshoot\\alerter\\" + alertCfgFileName);

                    MyUtility.FileDelete(alertCfg);

                    Audit.AddIssue(alertCfgName, "alerter", e.Message);
                }

                // Sent after each config handled, whatever the outcome.
                Work.SendStats(ws, log);
            }
        }
    }
}
