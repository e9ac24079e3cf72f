/*
 * Runs one network, HIPAA, PCI or prescan data collection task from start to finish. Run turns the
 * task's pipe-separated Flags into a run.ndp file in a per-scan work folder, optionally obtains
 * ABDS site and scan ids, then starts the NDDC, RFTDC or KPROBE collector and polls it until it
 * exits, reporting status. After the collector ends, the other methods check for failures, zip
 * partial output, run the detector push and merge steps, merge ABDS results, copy files to the
 * site repository under a lock and queue an admin message. State is shared through the static
 * prevStatus, the CollectionRunnerThread cancel and timeout flags, and Work's static settings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility;
using SQLiteHelper;

using UnitrendsUtil;

using NetworkDetectiveInspector.Threads.Tasks;
using NetworkDetectiveInspector.Abds;

namespace NetworkDetectiveInspector.Threads.CollectionRunner.Collections.NDF
{
    /// <summary>
    /// Does network data collection task.
    /// </summary>
    static class NdfCollection
    {
        /// <summary>
        /// Last status line written to the log. Run resets it at the start of each call, and the
        /// poll loop compares against it so a status is logged and pushed only when it changes.
        /// Being static, it is shared by every call.
        /// </summary>
        static string prevStatus = "Running";

        /// <summary>
        /// Wildcard patterns passed to Directory.GetFiles and to the folder copy and delete helpers
        /// in detector runs. They pick the collector output that replaces the repository copy and
        /// goes into the final zip. The "*.unitrends" entry matches the files written by
        /// DoUnitrendsFlow.
        /// </summary>
        static List<string> ndfWantedExts = new List<string>() { "*.sdf", "*.wdf", "*.ldf", "*.xml", "*.rsop", "*.unitrends" };

        /// <summary>
        /// Main entry point of network data collection. Task was already locked by CollectionRunnerThread when going in here.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="parentThread"></param>
        /// <param name="scanType"></param>
        public static void Run(Tasks.Task task, CollectionRunnerThread parentThread, string scanType)
        {
            // Set before any validation, so the early return for empty flags still leaves the task
            // marked at level 1.
            task.detectorLevel = 1;
            prevStatus = "Running";

            string adminMsgScanDetails = "Network Data Collection (ref #" + task.id.ToString() + ")";
            string outbase = "ndscan-" + task.id.ToString();
            // Default work folder. The scan-type branches and the prescan branch replace it.
            // Values computed from it before those branches, such as rLogPath and the first
            // resultFile, keep the tmp\ndc location.
            string workdir = Environment.CurrentDirectory + "\\tmp\\ndc";
            string generalResultsString = "Scan completed successfully.";
            // Only the RFTDC branch re-points this to run.log inside the final workdir. Otherwise
            // it stays under tmp\ndc even for HIPAA, PCI or prescan folders.
            string rLogPath = Path.Combine(workdir, "ndfRun.log");

            // Provisional value only. Once outbase and workdir are final, one of the three
            // branches after the prescan check reassigns it. It matters only if Run returns early
            // for an empty Flags parameter.
            task.resultFile = workdir + "\\" + outbase + ".ndf";

            // Set to true by ProcessNdfFailures when it has already sent a failure admin message.
            // Near the end this suppresses the queued completion message and triggers
            // SaveScanForTroubleshooting.
            var skipQueuedAdminMsg = false;

            // Drives both the "Elapsed" text in status updates and the scan timeout check inside
            // the poll loop.
            var timer = new Stopwatch(); // TIMER
            timer.Start();

            // Each scan type gets its own outbase prefix and work folder, so later file names
            // follow the pattern <workdir>\<outbase>.s3db, e.g. tmp\hdc\hdscan-12.s3db for task
            // 12.
            if (scanType == "hipaa")
            {
                //HIPAA
                outbase = "hdscan-" + task.id.ToString();
                workdir = Environment.CurrentDirectory + "\\tmp\\hdc";
            }
            else if (scanType == "pci")
            {
                //PCI
                outbase = "pciscan-" + task.id.ToString();
                workdir = Environment.CurrentDirectory + "\\tmp\\pci";
            }

            // Only consumed when a detector failure is reported through AdminMessages.FailedScan
            // in ProcessNdfFailures.
            var forSds = Work.IsForSdsVersion2(task);

            var flags = new List<string>();

            // Flags arrive as a single string separated by '|'. Each piece becomes its own list
            // element, so an option and its value sit side by side, e.g.
            // "-netthreads|20|-skippush" gives ["-netthreads","20","-skippush"].
            if (task.parameters.ContainsKey("Flags"))
            {
                var flagstring = task.parameters["Flags"];
                var flagParts = flagstring.Split(new char[] { '|' });
                foreach (var flag in flagParts)
                    flags.Add(flag);
            }

            // Splitting even an empty string yields one element, so this branch is taken only when
            // the Flags key is missing entirely.
            if (flags.Count < 1)
            {
                CollectionRunnerThread.CreateFailedResultFile(parentThread.log, task, workdir, "Invalid config. Flags parameter is empty.");
                return;
            }
            else
            {
                // Determine if SDS
                task.forItGlue = flags.Contains("-itglue");

                // Compared later against the lower-cased DayOfWeek name, so it must be a full
                // English day such as "monday" to ever match.
                var filescanDay = Utility.MyUtility.ArgGetString(flags, "-filescanday", "").ToLower();
                var fileScanTypes = Utility.MyUtility.ArgGetString(flags, "-filescantype", "");

                // GetValueFromDictionary returns "" when the key is absent, so ToUpper is always
                // called on a string.
                var applianceType = Utility.MyUtility.GetValueFromDictionary(task.siteParameters, "APPLIANCE_TYPE", "").ToUpper();

                if (scanType == "network")
                {
                    // Detector mode applies only to network scans. It is switched on by the
                    // -detector flag or by the site's APPLIANCE_TYPE equal to DET.
                    if (flags.Contains("-detector") || applianceType == "DET")
                    {
                        task.forDetector = true;
                    }
                }

                // The run-time limit applies only to detector runs that do not send scan admin
                // messages. The poll loop compares timer.Elapsed against Work.defaultScanTimeout.
                task.scanTimeoutEnabled = task.forDetector && !AdminMessages.WantScanAdminMsg(task);
                parentThread.log.Write("Scan Timeout Enabled (24 hours): " + task.scanTimeoutEnabled.ToString());

                // A prescan swaps to its own folder and prefix. It produces a zip that is built
                // after the collector exits from prescan.s3db and the log files.
                if (scanType == "network" && flags.Contains("-prescan"))
                {
                    parentThread.log.Write("Scan requested as a prescan only.");
                    outbase = "prescan-" + task.id.ToString();
                    workdir = Environment.CurrentDirectory + "\\tmp\\prescan";
                    task.resultFile = workdir + "\\" + outbase + ".zip";

                    task.forPrescan = true;
                }

                // The forItGlue check comes first, so a prescan with -itglue still ends with an
                // .s3db result file even though forPrescan stays true. AddToUniqueList keeps
                // -fornda from being added twice.
                if (task.forItGlue)
                {
                    Utility.MyUtility.AddToUniqueList(flags, "-fornda");
                    task.resultFile = workdir + "\\" + outbase + ".s3db";
                }
                else if (task.forPrescan)
                {
                    task.resultFile = workdir + "\\" + outbase + ".zip";
                }
                else
                {
                    task.resultFile = workdir + "\\" + outbase + ".ndf";
                }

                // Resuming from saved state: if the result file is already there, Run returns at
                // once and skips every later step, including EndCollectionWrapperGeneric.
                // Otherwise the work folder is wiped so the collector starts clean. forItGlue runs
                // never take this path.
                if (task.startFromState && !task.forItGlue)
                {
                    if (File.Exists(task.resultFile))
                    {
                        parentThread.log.Write("Result file already exists, no need to redo collection.");
                        return;
                    }
                    else
                    {
                        parentThread.log.Write("Started from state, cleaning work folder for fresh start.");
                        // Deleting the folder also removes any earlier run.ndp and ABDS text
                        // files, so the resume checks for those files further down find nothing
                        // after this point.
                        MyUtility.DeleteDir(workdir, 2000);
                        MyUtility.CreateDir(workdir, 2000);
                    }
                }

                if (task.forPrescan)
                {
                    // Changes the label used in the "Scan Started", "Scan Completed" and "Scan
                    // Failed" admin messages.
                    adminMsgScanDetails = "Pre-scan Collection (ref #" + task.id.ToString() + ")";
                }

                // Common parms
                flags.Add("-outbase");
                flags.Add(outbase);

                // -overrideapprun is added only when none of the four Work deployment modes is
                // set. The scan-server mode gets -forscanserver instead, and the other three modes
                // get neither flag.
                if (!Work.forEvlaTroServer && !Work.forRemoteDataCollector && !Work.forNetworkGlueCollector && !Work.forDiscoveryAgent)
                {
                    flags.Add("-overrideapprun");
                }
                else if (Work.forEvlaTroServer)
                {
                    flags.Add("-forscanserver");
                }

                // Default thread counts (100 network, 50 computer, 50 MBSA) are added only when
                // the flags name none of the four thread options. If any one is present, no
                // defaults are added for the others.
                if (!flags.Contains("-threads") && !flags.Contains("-mbsathreads") && !flags.Contains("-netthreads") && !flags.Contains("-computerthreads"))
                {
                    flags.Add("-netthreads");
                    flags.Add("100");

                    flags.Add("-computerthreads");
                    flags.Add("50");

                    flags.Add("-mbsathreads");
                    flags.Add("50");
                }

                // PCI scans always ask the collector for detailed PCI output. This is separate
                // from the "-pci deep" file scan argument RFTDC may receive below.
                if (scanType == "pci")
                {
                    flags.Add("-pci");
                    flags.Add("detailed");
                }

                // Read now, before ABDS and other flags are appended. It only matters in the
                // detector push section.
                var skipPush = flags.Contains("-skippush");

                // Called before the ABDS and collector steps, with the final workdir, so every
                // later file lands in that folder.
                CollectionRunnerThread.StartCollectionCommonTasks(workdir, task, parentThread.log);

                string abdsKey = "";
                string abdsId = "";
                string abdsScanId = "";

                // IDs supplied with the task. They can be replaced by the service lookups below,
                // and when all three are non-empty they are passed to the collector even if no
                // ABDS run is scheduled today.
                try
                {
                    abdsKey = Utility.MyUtility.GetValueFromDictionary(task.parameters, "ABDSSiteKey", "").Trim();
                    abdsId = Utility.MyUtility.GetValueFromDictionary(task.parameters, "ABDSSiteId", "").Trim();
                    abdsScanId = Utility.MyUtility.GetValueFromDictionary(task.parameters, "ABDSScanId", "").Trim();
                }
                catch { }

                // True only when the site's ALERTCONFIG lists the "ABDSScan" policy. Without that
                // policy ABDS is neither run nor merged from earlier results.
                var gotAbdsAppliedPolicy = false;

                try
                {
                    if (task.siteParameters != null)
                    {
                        // ALERTCONFIG is Base64 text holding serialized alert settings. A decode
                        // or deserialize error is logged and leaves the flag false.
                        var plusPoliciesB64 = Utility.MyUtility.GetValueFromDictionary(task.siteParameters, "ALERTCONFIG", "");
                        if (plusPoliciesB64 != "")
                        {
                            var plusPolicies = Convert.FromBase64String(plusPoliciesB64);
                            NetworkDetectiveHelper.Util.Appliance.PlusAlerts plusAlerts = NetworkDetectiveHelper.Util.Appliance.PlusAlertSerializationManager.BytesToPlusAlerts(plusPolicies);
                            // Only the first exact, case-sensitive match matters, so the loop
                            // breaks on it.
                            foreach (var policy in plusAlerts.AppliedPoliciesEx)
                            {
                                try
                                {
                                    if (policy == "ABDSScan")
                                    {
                                        gotAbdsAppliedPolicy = true;
                                        break;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch(Exception x)
                {
                    parentThread.log.Write(x.ToString());
                }

                // abdsRun means a fresh ABDS scan is pursued now. skippedAbds later tells
                // ProcessAbds to merge the previous results stored in the repository instead.
                var abdsRun = false;
                var skippedAbds = false;

                // Prescans never run or merge ABDS. For other scans the policy must be applied
                // first.
                if (!task.forPrescan & gotAbdsAppliedPolicy)
                {
                    // A licensed site runs ABDS on every scan, whatever -abdsday says.
                    if (MyUtility.GetKeyNoncase(task.siteParameters, "ABDS_Licensed").ToLower() == "true")
                    {
                        parentThread.log.Write("ABDS is licensed, forcing ABDS run.");
                        abdsRun = true;
                    }
                    else
                    {
                        // Unlicensed sites run ABDS only on the named weekday, e.g.
                        // "-abdsday|friday" matches when DayOfWeek is Friday. Any other day marks
                        // it skipped so old results are merged.
                        var abdsDay = Utility.MyUtility.ArgGetString(flags, "-abdsday", "").ToLower();
                        if (abdsDay == DateTime.Now.DayOfWeek.ToString().ToLower())
                        {
                            abdsRun = true;
                        }
                        if (!abdsRun)
                        {
                            skippedAbds = true;
                        }
                    }
                }

                // Any exception in this block is logged and leaves abdsRun as it was. ProcessAbds
                // then treats a missing scan id as "no results" and falls back to the old ones.
                if (abdsRun)
                {
                    // it's ABDS day or got a new run from the RDCE
                    try
                    {
                        parentThread.log.Write("ABDS was requested for today, calling WS to get latest ABDS Agent...");
                        // Refreshes the local agent before the site lookup; a failure there is
                        // logged inside the wrapper and does not stop this block.
                        GetAbdsAgentWrapper(parentThread.log);
                        // When an earlier response file exists, the id and key are parsed from it
                        // instead of calling the service again.
                        if (File.Exists(workdir + "\\abds-get-site.txt"))
                        {
                            parentThread.log.Write("ABDS Get site file already exist (usually when run from state), parsing for site id and key...");
                            var content = File.ReadAllText(workdir + "\\abds-get-site.txt");
                            // Plain text extraction rather than JSON parsing, e.g. {"id": 42,
                            // "key": "abc"} gives id "42" and key "abc". The key pattern needs
                            // exactly one space after the colon.
                            abdsId = Utility.MyUtility.GetStringBetween(content, "\"id\":", ",").Trim();
                            abdsKey = Utility.MyUtility.GetStringBetween(content, "\"key\": \"", "\"").Trim();
                        }
                        else
                        {
                            // The wrapper clears both ref values first, so they stay empty if
                            // every attempt fails.
                            parentThread.log.Write("Calling WS to get ABDS Site data...");
                            GetAbdsSiteWrapper(workdir, parentThread.log, ref abdsId, ref abdsKey);
                        }

                        // Only whether the key is set is logged, never its value.
                        parentThread.log.Write("ABDS Site Key: " + (abdsKey == "" ? "(none)" : "(set)"));
                        parentThread.log.Write("ABDS Site ID: " + abdsId);

                        // Without both values the ABDS part is dropped for this run and old
                        // results are merged later.
                        if (abdsKey == "" || abdsId == "")
                        {
                            parentThread.log.Write("Failed to get ABDS Site Key and ID, skipping ABDS collection part of scan.");
                            abdsRun = false;
                            skippedAbds = true;
                        }
                        else
                        {
                            // The scan id comes from abds-add-scan.txt when that file exists.
                            // Otherwise it keeps the value from the task's ABDSScanId parameter.
                            if (File.Exists(workdir + "\\abds-add-scan.txt"))
                            {
                                parentThread.log.Write("ABDS Add Scan file already exist (usually when run from state), parsing for site id and key...");
                                var content = File.ReadAllText(workdir + "\\abds-add-scan.txt");
                                abdsScanId = Utility.MyUtility.GetStringBetween(content, "\"id\":", ",").Trim();
                            }

                            parentThread.log.Write("ABDS Scan ID: " + abdsScanId);

                            // An empty scan id also turns the run into a merge of old results.
                            if (abdsScanId == "")
                            {
                                parentThread.log.Write("Failed to get ABDS Scan ID, skipping ABDS collection part of scan.");
                                abdsRun = false;
                                skippedAbds = true;
                            }
                            else
                            {
                                // Appends the three ids as "Name:value" lines to the shared state
                                // file under Work.cwd, e.g. "ABDSScanId:77".
                                var toSave = new List<string>();
                                toSave.Add("ABDSSiteId:" + abdsId);
                                toSave.Add("ABDSSiteKey:" + abdsKey);
                                toSave.Add("ABDSScanId:" + abdsScanId);
                                File.AppendAllLines(Work.cwd + "\\state\\collection.txt", toSave.ToArray());
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        parentThread.log.Write(x.ToString());
                    }
                }

                // The collector gets ABDS options only when key, site id and scan id are all
                // known, whether they came from the task or from the lookups above.
                if (abdsKey != "" && abdsId != "" && abdsScanId != "")
                {
                    flags.Add("-abdssitekey");
                    flags.Add(abdsKey);
                    flags.Add("-abdsscanid");
                    flags.Add(abdsScanId);
                    parentThread.log.Write("ABDS flags added to list.");
                }

                // A fresh run always writes run.ndp and sends "Scan Started". A resumed run with
                // an existing run.ndp keeps that file and does not resend the message.
                if (!task.startFromState || !File.Exists(workdir + "\\run.ndp"))
                {
                    // One list element per line, so each option name and each value sits on its
                    // own line of run.ndp.
                    File.WriteAllText(workdir + "\\run.ndp", string.Join(Environment.NewLine, flags.ToArray()));

                    // Admin Message: Network Scan Started
                    if (AdminMessages.WantScanAdminMsg(task))
                    {
                        AdminMessages.AdminMessageWrapper(task.id.ToString(), task.siteName, "nddc", "Scan Started", adminMsgScanDetails, parentThread.log, "");
                    }
                }

                // If Unitrends Backup is found (MBSA), collect measurement data now
                DoUnitrendsFlow(flags, parentThread.log, workdir);

                var forFileScanner = false;

                string kprobeExe = Path.Combine(Work.cwd, "collectors", "kprobe", "kprobe.exe");
                string rftdcExe = Path.Combine(Work.cwd, "collectors", "rftdc", "rftdc.exe");

                // NDDC is the default collector. RFTDC is used only when it is enabled and its exe
                // exists. The glue-collector check below then overrides either choice with KPROBE,
                // keeping any RFTDC arguments already added.
                var localDcModeName = "NDDC";
                var localDcArgs = new List<string>();
                if (Version.useRftdc)
                {
                    // A missing RFTDC exe silently falls back to NDDC with no extra arguments.
                    if (File.Exists(rftdcExe))
                    {
                        parentThread.log.Write("RFTDC is enabled.");
                        localDcModeName = "RFTDC";

                        localDcArgs.Add("-security");

                        // RFTDC writes run.log in the final workdir, so cancel and no-result
                        // markers are appended there.
                        rLogPath = System.IO.Path.Combine(workdir, "run.log");

                        try
                        {
                            parentThread.log.Write("File Scan Day of Week: " + filescanDay, 0, true, true);
                            parentThread.log.Write("File Scan Types: " + fileScanTypes, 0, true, true);
                            // File scan arguments are added only on the configured weekday. Type
                            // matching is by substring, so "hipaa,pii" adds -hipaadeep and -pii
                            // but not the PCI pair.
                            if (filescanDay != "")
                            {
                                if (filescanDay == DateTime.Now.DayOfWeek.ToString().ToLower())
                                {
                                    forFileScanner = true;
                                    parentThread.log.Write("It is the day of the week to do the file scan.", 0, true, true);

                                    // forFileScanner set here later decides whether repository
                                    // file-scanner data is replaced with this run's CDFs or merged
                                    // from earlier runs.
                                    if (fileScanTypes.Contains("hipaa"))
                                    {
                                        parentThread.log.Write("File Scan Enabled for: HIPAA", 0, true, true);
                                        localDcArgs.Add("-hipaadeep");
                                    }
                                    if (fileScanTypes.Contains("pci"))
                                    {
                                        parentThread.log.Write("File Scan Enabled for: PCI", 0, true, true);
                                        localDcArgs.Add("-pci");
                                        localDcArgs.Add("deep");
                                    }
                                    if (fileScanTypes.Contains("pii"))
                                    {
                                        parentThread.log.Write("File Scan Enabled for: PII", 0, true, true);
                                        localDcArgs.Add("-pii");
                                    }
                                }
                                else
                                {
                                    parentThread.log.Write("It is NOT the day of the week to do the file scan.", 0, true, true);
                                }
                            }

                            // RFTDC also gets the ABDS options on its command line. This needs
                            // only key and scan id, unlike the run.ndp check above, which also
                            // needs the site id.
                            if (abdsKey != "" && abdsScanId != "")
                            {
                                localDcArgs.Add("-abdssitekey");
                                localDcArgs.Add(abdsKey);
                                localDcArgs.Add("-abdsscanid");
                                localDcArgs.Add(abdsScanId);
                                parentThread.log.Write("ABDS flags added to list.");
                            }

                        }
                        catch { }
                    }
                    else
                    {
                        parentThread.log.Write("RFTDC is enabled but missing exe. Using NDDC instead.");
                    }
                }

                // kprobe setting
                if (Work.forNetworkGlueCollector)
                {
                    // Glue collector mode always uses KPROBE and marks the call with -gluerun.
                    localDcModeName = "KPROBE";
                    localDcArgs.Add("-gluerun");
                }

                parentThread.log.Write("Configuring " + localDcModeName + " for collection...");
                parentThread.log.Write("Site Name: " + task.siteName);

                // Stays null unless the impersonated start succeeds. The next block then starts
                // the collector under the current account.
                Process p = null;

                // Records that an impersonated start was tried, so its failure can be logged
                // before the fallback.
                var gotCreds = false;

                // Executable and working folder follow the mode name, e.g. RFTDC runs
                // collectors\rftdc\rftdc.exe from collectors\rftdc.
                string processDir = Path.Combine(Work.cwd, "collectors", "ndc");
                string processExe = Path.Combine(processDir, "nddc.exe");
                if (localDcModeName == "RFTDC")
                {
                    processDir = Path.Combine(Work.cwd, "collectors", "rftdc");
                    processExe = rftdcExe;
                }
                else if (localDcModeName == "KPROBE")
                {
                    processDir = Path.Combine(Work.cwd, "collectors", "kprobe");
                    processExe = kprobeExe;
                }

                try
                {
                    // Credentials ......................
                    string domainUser = Utility.MyUtility.ArgGetString(flags, "-credsuser", "");
                    string domainName = "";
                    if (domainUser.Contains("\\"))
                    {
                        domainName = MyUtility.GetStringBefore(domainUser, "\\");
                        domainUser = MyUtility.GetStringAfter(domainUser, "\\");
                    }

                    // The encrypted -credsepwd takes precedence. If decryption throws, domainPass
                    // keeps its original value, so the plain -credspwd value is read only when
                    // -credsepwd is absent or empty.
                    var domainPass = Utility.MyUtility.ArgGetString(flags, "-credsepwd", "");
                    if (domainPass != "")
                    {
                        try
                        {
                            domainPass = Utility.EncryptionUtil.DecryptFIPS(domainPass);
                        }
                        catch { }
                    }
                    if (domainPass == "")
                        domainPass = Utility.MyUtility.ArgGetString(flags, "-credspwd", domainPass);

                    domainName = Utility.MyUtility.ArgGetString(flags, "-credsdomain", domainName);

                    // For the impersonated start the argument string begins with the exe path. The
                    // fallback start below passes only the arguments, since Process supplies the
                    // file name itself.
                    var processArgs = processExe + " -file run.ndp -workdir \"" + workdir + "\" " + string.Join(" ", localDcArgs.ToArray());

                    // Impersonation is tried only when a user name was given. An exception or null
                    // result leaves p null for the fallback.
                    if (domainUser != "")
                    {
                        parentThread.log.Write("Starting " + localDcModeName + " collection as " + domainName + "\\" + domainUser + "...");
                        gotCreds = true;
                        p = ProcessRunAs.StartProcess(domainUser, domainName, domainPass, processExe, processArgs, processDir);
                    }
                }
                catch (Exception e)
                {
                    parentThread.log.Write(e.ToString());
                }

                var localDcErrors = new List<string>();
                try
                {
                    // The fallback runs without redirected output and without a window. The
                    // collector reports progress through files in workdir rather than through
                    // console streams.
                    if (p == null)
                    {
                        // Didn't start with creds
                        if (gotCreds)
                        {
                            parentThread.log.Write(localDcModeName + " failed to start, trying without impersonation...");
                        }
                        p = new Process();
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.RedirectStandardOutput = false;
                        p.StartInfo.RedirectStandardError = false;
                        p.StartInfo.CreateNoWindow = true;

                        p.StartInfo.FileName = processExe;
                        p.StartInfo.Arguments = "-file run.ndp -workdir \"" + workdir + "\" " + string.Join(" ", localDcArgs.ToArray());
                        p.StartInfo.WorkingDirectory = processDir;

                        parentThread.log.Write("Starting " + localDcModeName + " collection...");
                        p.Start();
                    }

                    parentThread.log.Write("Waiting on " + localDcModeName + " to finish...");

                    // Each loop pass waits up to one second for exit, so statusCounter roughly
                    // counts seconds. With statusUpdateSecs of 30 the status file is read about
                    // every 30 seconds.
                    int statusCounter = 0;
                    bool keepWaiting = true;

                    // Only enforced when task.scanTimeoutEnabled is true.
                    var timeout = Work.defaultScanTimeout;

                    // Forces a status push at least every two minutes even when the status text
                    // has not changed.
                    DateTime limiter = DateTime.UtcNow.AddMinutes(2);
                    bool forceUpdate = false;

                    System.Threading.Thread.Sleep(2000);

                    string checkpointFile = Path.Combine(workdir, "checkpoint.txt");

                    // The loop ends when the process exits, after the forced kill, or on timeout.
                    while (keepWaiting)
                    {
                        // A true return means the process has exited, so waiting stops.
                        keepWaiting = !p.WaitForExit(1000);
                        if (DateTime.UtcNow > limiter)
                        {
                            forceUpdate = true;
                        }

                        if ((++statusCounter) == Work.config.statusUpdateSecs || forceUpdate) // 1 second X statusUpdateSecs
                        {
                            statusCounter = 0;
                            // GetNdcStatus may block up to 30 seconds while the status file is
                            // missing. An empty result, such as when every line was filtered out,
                            // is shown as "Running".
                            var statusline = GetNdcStatus(workdir);
                            if (statusline == "")
                                statusline = "Running";
                            // A changed status is logged and also forces a push, even before the
                            // two-minute limit.
                            if (statusline != prevStatus)
                            {
                                prevStatus = statusline;
                                parentThread.log.Write("Status: " + statusline);
                                forceUpdate = true;
                            }

                            // Each push restarts the two-minute window.
                            if (forceUpdate)
                            {
                                // Update RDCE

                                String elapsed = CollectionRunnerThread.GetElapsedTime(timer);
                                string elapsedStatus = statusline + " (Elapsed " + elapsed + ")";
                                // The pushed text always contains "running", e.g. "Scanning hosts
                                // (Elapsed …)" becomes "Running. Scanning hosts (Elapsed …)".
                                if (!elapsedStatus.ToLower().Contains("running"))
                                {
                                    elapsedStatus = "Running. " + elapsedStatus;
                                }
                                parentThread.ChangeStatusAndStats(task, elapsedStatus);

                                // Update limit
                                limiter = DateTime.UtcNow.AddMinutes(2);
                            }
                            // Cleared on every pass so the next push waits for a change or the
                            // two-minute limit.
                            forceUpdate = false;

                            // Lets the collector be stopped once it reports finished work, even if
                            // it does not exit on its own. Errors in this check are ignored and
                            // polling continues.
                            try
                            {
                                if (File.Exists(checkpointFile) && File.Exists(task.resultFile))
                                {
                                    var checkpoint = File.ReadAllText(checkpointFile);
                                    // Both the checkpoint file and the result file must exist, and
                                    // the checkpoint must contain the "Main 7" marker, before the
                                    // process is given five seconds and then killed.
                                    if (checkpoint.Contains("Main 7"))
                                    {
                                        // Give it 5 sec for ndc.exe to close cleanly, for RFTDC wrapper that is waiting on 
                                        // NDDC
                                        keepWaiting = !p.WaitForExit(5000);
                                        if (keepWaiting)
                                        {
                                            // kill it
                                            p.Kill();
                                            keepWaiting = !p.WaitForExit(1000);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }//end timer count

                        // When the timeout passes, scans are cancelled and both static flags are
                        // set before leaving the loop. ProcessNdfFailures reads these flags to
                        // pick the timeout message.
                        if (task.scanTimeoutEnabled && timer.Elapsed > timeout)
                        {
                            parentThread.log.Write("Scan run time has passed its allowed time. Forcing collection cancel...");
                            Work.CancelScans(task.id);
                            CollectionRunnerThread.collectionCanceled = true;
                            CollectionRunnerThread.collectionTimedOut = true;
                            break;
                        }
                    }

                    // The cancel flag may also have been set outside this method, so the log
                    // wording depends on it rather than on the loop exit path.
                    if (CollectionRunnerThread.collectionCanceled)
                    {
                        parentThread.log.Write(localDcModeName + " finished (collection canceled).");
                    }
                    else
                    {
                        parentThread.log.Write(localDcModeName + " finished.");
                    }
                }
                catch (Exception e)
                {
                    parentThread.log.Write(e.ToString());
                    localDcErrors.Add(e.Message);
                }

                try
                {
                    // Prescan packaging renames prescan.s3db to <outbase>.s3db, then zips it with
                    // the logs into task.resultFile, the .zip chosen earlier.
                    if (task.forPrescan)
                    {
                        var prescanFile = workdir + "\\" + outbase + ".s3db";
                        if (File.Exists(workdir + "\\prescan.s3db"))
                        {
                            File.Move(workdir + "\\prescan.s3db", prescanFile);
                        }

                        // This list mixes the outputs, logs and status files a prescan can leave
                        // in workdir.
                        var flist = new List<string>();
                        flist.Add(workdir + "\\prescan.txt");
                        flist.Add(prescanFile);

                        flist.Add(workdir + "\\prescan.s3db");
                        flist.Add(workdir + "\\databaseErrors.log");
                        flist.Add(workdir + "\\prescan.log");
                        flist.Add(workdir + "\\run.ndp");
                        flist.Add(workdir + "\\status-ndc.txt");
                        flist.Add(workdir + "\\nddc-stderr.txt");
                        flist.Add(workdir + "\\nddc-stdout.txt");
                        flist.Add(workdir + "\\collection-issues.txt");
                        flist.Add(workdir + "\\collection.txt");
                        flist.Add(workdir + "\\nda-id.txt");
                        flist.Add(workdir + "\\failed-results.txt");
                        Zip.Compress(task.resultFile, flist, workdir + "\\ziptmp");
                    }
                }
                catch (Exception e)
                {
                    parentThread.log.Write(e.ToString());
                }

                // FAILURE CHECKS =========================================================

                string endStatusResults = "";
                // Both strings are filled by reference in ProcessNdfFailures. A non-empty
                // failedMessage later blocks the detector push and the repository copy.
                string failedMessage = "";
                
                // Glue collector runs skip the failure checks entirely, so failedMessage stays
                // empty for them.
                if (!Work.forNetworkGlueCollector)
                {
                    NdfCollection.ProcessNdfFailures(task, workdir, ref endStatusResults, ref failedMessage, ref skipQueuedAdminMsg, outbase, parentThread.log, adminMsgScanDetails, forSds);
                }

                // On cancel or missing result, any partial result file is removed, a marker file
                // and log line are written, and the diagnostic files are zipped into the result
                // path.
                if ((CollectionRunnerThread.collectionCanceled) || !File.Exists(task.resultFile))
                {
                    // Some errors caused a false file to be detected

                    if (CollectionRunnerThread.collectionCanceled)
                    {
                        parentThread.log.Write("Collection was canceled. Zipping up what was already collected...");
                    }
                    else
                    {
                        parentThread.log.Write("Result file not found. Zipping up what was already collected...");
                    }

                    var fileList = new List<string>();

                    // Up to five delete attempts with one-second pauses between failures. A
                    // successful delete waits two seconds and leaves the loop.
                    if (File.Exists(task.resultFile))
                    {
                        for (var a = 0; a < 5; a++)
                        {
                            try
                            {
                                File.Delete(task.resultFile);
                                System.Threading.Thread.Sleep(2000);
                                break;
                            }
                            catch { }
                            System.Threading.Thread.Sleep(1000);
                        }
                    }

                    // The marker text goes both into its own file and at the end of the collector
                    // log, either prescan.log or rLogPath, and both are added to the zip.
                    if (CollectionRunnerThread.collectionCanceled)
                    {
                        File.WriteAllText(workdir + "\\collectionWasCanceled.txt", "COLLECTION WAS CANCELED");
                        fileList.Add(workdir + "\\collectionWasCanceled.txt");

                        // This text replaces the success message in the final "Scan Completed"
                        // admin message.
                        generalResultsString = "Scan was canceled.";

                        CollectionRunnerThread.CreateFailedResultFile(parentThread.log, task, workdir, generalResultsString);

                        if (task.forPrescan)
                        {
                            File.AppendAllText(workdir + "\\prescan.log", "COLLECTION WAS CANCELED");
                            fileList.Add(workdir + "\\prescan.log");
                        }
                        else
                        {
                            File.AppendAllText(rLogPath, "COLLECTION WAS CANCELED");
                            fileList.Add(rLogPath);
                        }
                    }
                    else
                    {
                        // Same handling as the cancel branch, but with the no-results wording and
                        // marker file.
                        File.WriteAllText(workdir + "\\noResultsFound.txt", "NO RESULTS WERE FOUND");
                        fileList.Add(workdir + "\\noResultsFound.txt");

                        generalResultsString = "No results were found.";

                        CollectionRunnerThread.CreateFailedResultFile(parentThread.log, task, workdir, generalResultsString);

                        if (task.forPrescan)
                        {
                            File.AppendAllText(workdir + "\\prescan.log", "NO RESULTS WERE FOUND");
                            fileList.Add(workdir + "\\prescan.log");
                        }
                        else
                        {
                            File.AppendAllText(rLogPath, "NO RESULTS WERE FOUND");
                            fileList.Add(rLogPath);
                        }
                    }

                    // failed-results.txt is written by ProcessNdfFailures when errors were found,
                    // so the zip carries the failure text.
                    fileList.Add(workdir + "\\run.ndp");
                    fileList.Add(workdir + "\\databaseErrors.log");

                    if (task.forPrescan)
                    {
                        fileList.Add(workdir + "\\prescan.txt");
                        fileList.Add(workdir + "\\" + outbase + ".s3db");
                    }
                    else
                    {
                        fileList.Add(workdir + "\\" + outbase + ".s3db");
                    }

                    fileList.Add(workdir + "\\collection.txt");
                    fileList.Add(workdir + "\\nda-id.txt");

                    fileList.Add(workdir + "\\failed-results.txt");

                    // forItGlue runs expect an .s3db result, so no zip is written over that path.
                    if (!task.forItGlue)
                    {
                        Zip.Compress(task.resultFile, fileList, workdir + "\\ziptmp");
                        parentThread.log.Write("Zip file created.");
                    }
                }

                // Detector post-processing: any scan failure, or -skippush, stops it. Otherwise it
                // builds the accessible-IPs file, publishes it, then runs the push collectors and
                // the merge unless the collection was cancelled.
                if (task.forDetector && !task.forPrescan)
                {
                    if (failedMessage != "")
                    {
                        parentThread.log.Write("Skipping PUSH part of detector run due to nddc scan failure.");
                    }
                    else
                    {
                        if (skipPush)
                        {
                            parentThread.log.Write("Skip PUSH was requested. Skipping PUSH part of the collection.");
                        }
                        else
                        {
                            // The IP list is built only when missing, by running nddc.exe with
                            // -buildipsfile against this scan's <outbase>.s3db.
                            if (!File.Exists(Work.accessibleIpsFile))
                            {
                                parentThread.log.Write("Accessible ips file does not exist, trying to create...");

                                try
                                {
                                    Process ip = new Process();
                                    ip.StartInfo.UseShellExecute = false;
                                    ip.StartInfo.RedirectStandardOutput = false;
                                    ip.StartInfo.RedirectStandardError = false;
                                    ip.StartInfo.CreateNoWindow = true;
                                    ip.StartInfo.FileName = Path.Combine(Work.cwd, "collectors", "ndc", "nddc.exe");
                                    ip.StartInfo.Arguments = "-buildipsfile \"" + Work.accessibleIpsFile + "\" -src \"" + workdir + "\\" + outbase + ".s3db\"";
                                    ip.StartInfo.WorkingDirectory = Work.cwd + "\\collectors\\ndc";
                                    ip.Start();

                                    // Waits with no time limit for the helper to finish, then
                                    // pauses two seconds before checking the file.
                                    ip.WaitForExit();

                                    System.Threading.Thread.Sleep(2000);

                                    parentThread.log.Write("Complete.");
                                }
                                catch (Exception ex)
                                {
                                    parentThread.log.Write(ex.ToString());
                                }
                            }

                            // The IP file is published to Work.rfshareBase only when none of the
                            // four deployment modes is set, the same condition that adds
                            // -overrideapprun.
                            if (!Work.forEvlaTroServer && !Work.forRemoteDataCollector && !Work.forNetworkGlueCollector && !Work.forDiscoveryAgent)
                            {
                                if (File.Exists(Work.accessibleIpsFile))
                                {
                                    parentThread.log.Write("Copying accessible ips file to rfshare...");
                                    var dest = Work.rfshareBase + "accessible-ips.txt";
                                    MyUtility.CopyFile(Work.accessibleIpsFile, dest);
                                }
                                else
                                {
                                    parentThread.log.Write("Could not locate accessible ips file to move to rfshare.");
                                }
                            }

                            ///------------------------------------------------------
                            /// PUSH, here
                            /// ------------------------------------------------------

                            if (CollectionRunnerThread.collectionCanceled)
                            {
                                parentThread.log.Write("Collection was canceled, skipping PUSH part of Detector run.");
                            }
                            else
                            {

                                // The merge engine is created for both branches because the
                                // file-scanner merge below also uses it.
                                string mergerModeStr = Utility.MyUtility.ArgGetString(flags, "-mergeoption", "");
                                string mergerModeDomain = Utility.MyUtility.ArgGetString(flags, "-mergedomain", "");
                                var mergerEngine = new NetworkDetectiveHelper.Merger.MergeEngine(workdir, mergerModeStr, mergerModeDomain);

                                // RFT3104: If RFTDC was run, we do not need to run WmiDispatcher or Merge Engine or other
                                // special things
                                if (localDcModeName != "RFTDC")
                                {
                                    // With the RFTDC collector, none of the push collectors, the
                                    // main merge or the GPO extraction from workdir runs. Only the
                                    // GPO report is read from the merger subfolder.
                                    parentThread.log.Write("Start of PUSH collectors...");
                                    // The push collectors may set forFileScanner through ref when
                                    // a CDF carries local file-scanner data.
                                    Collections.WmiDispatcher.WmiDispatcherCollection.RunForDetector(task, parentThread, ref forFileScanner, filescanDay, fileScanTypes, abdsKey, abdsScanId, flags);
                                    parentThread.log.Write("End of PUSH collectors.");

                                    // RFT1257: Extract GPO Report file
                                    parentThread.log.Write("Checking CDFs for GPO Report file...");
                                    // Reads CDFs from workdir and writes gporeport.xml there,
                                    // before MergeNow.
                                    ExtractGpoReportFile(workdir, workdir, parentThread.log);
                                    parentThread.log.Write("Complete.");

                                    // MergeNow runs after the push collectors so that their CDFs
                                    // are present in workdir.
                                    parentThread.log.Write("Start of MERGE process...");
                                    mergerEngine.MergeNow();

                                    parentThread.log.Write("Log Entries from Merger Engine:");
                                    foreach (var entry in mergerEngine._logEntries)
                                    {
                                        parentThread.log.Write("  " + entry);
                                    }
                                }
                                else
                                {
                                    // RFT1257: Extract GPO Report file
                                    parentThread.log.Write("Checking CDFs for GPO Report file...");
                                    ExtractGpoReportFile(workdir, Path.Combine(workdir, "merger"), parentThread.log);
                                    parentThread.log.Write("Complete.");
                                }

                                // This is the file scanner data full path within the repo
                                string fileScanFullpath = Work.repositoryBase + task.siteName + "\\scans\\file-scanner-data";
                                // The repository folder ends up holding only this run's CDFs,
                                // because it is deleted and recreated before copying.
                                if (forFileScanner)
                                {
                                    // If File Scanner data was collected locally for this detector, it will
                                    // delete old data in the repo and move it there.
                                    parentThread.log.Write("This collection had at least one CDF with local 'File Scanner' data.");
                                    parentThread.log.Write("Rotationg latest File Scanner files...");

                                    // Pauses two seconds after the delete before the folder is
                                    // recreated.
                                    if (Directory.Exists(fileScanFullpath))
                                    {
                                        MyUtility.DeleteDir(fileScanFullpath);
                                        System.Threading.Thread.Sleep(2000);
                                    }

                                    MyUtility.CreateDir(fileScanFullpath, 2000);

                                    var fileScanWantedExts = new List<string>();
                                    fileScanWantedExts.Add("*.cdf");

                                    MyUtility.FileCopyFromFolder(workdir, fileScanFullpath, fileScanWantedExts);
                                }
                                else
                                {
                                    // No local File Scanner data was collected. If the host has a File Scanner day
                                    // indicated, we will check for file scanner data in the CDFs from previous collections
                                    // and merge it.
                                    parentThread.log.Write("This collection did not have any CDFs with local 'File Scanner' data.");
                                    // Without a fresh file scan, earlier file-scanner data is
                                    // merged only when a file scan day is configured at all.
                                    if (filescanDay != "")
                                    {
                                        parentThread.log.Write("File Scanner Day was set, but not for today. Merging previous File Scanner data...");
                                        // The same engine's log entries are printed after this
                                        // merge.
                                        mergerEngine.MergeFileScannerData(fileScanFullpath);

                                        parentThread.log.Write("Log Entries from File Scanner Merger Engine:");
                                        foreach (var entry in mergerEngine._logEntries)
                                        {
                                            parentThread.log.Write("  " + entry);
                                        }
                                    }
                                    else
                                    {
                                        parentThread.log.Write("File Scanner Day was not set, skipping previous CDF scanner data merge.");
                                    }
                                }

                                parentThread.log.Write("End of MERGE process.");

                            }

                        }
                    }
                }

                // Called before ABDS processing and the repository copy, with the status text read
                // from status-ndc.txt.
                CollectionRunnerThread.EndCollectionWrapperGeneric(task, endStatusResults);

                // Merges ABDS data into task.resultFile while it is still the .ndf, before the
                // repository copy and before the detector zip renames the result. skippedAbds is
                // passed as the flag to merge old results.
                ProcessAbds(workdir, parentThread.log, task.resultFile, abdsRun, skippedAbds, abdsScanId, task);

                // Repository copy needs a site name. Prescans and glue collector runs never copy,
                // and the copy is skipped when the failure checks produced a message.
                if (task.siteName != "" && !task.forPrescan && !Work.forNetworkGlueCollector)
                {
                    try
                    {

                        if (failedMessage != "")
                        {
                            parentThread.log.Write("Skipping repository copy due to incomplete collection. Ending status:" + Environment.NewLine + endStatusResults);
                        }
                        else
                        {
                            parentThread.log.Write("Waiting on repository lock...");

                            // Serialises repository writes with other users of
                            // Work.repositoryLock.
                            lock (Work.repositoryLock)
                            {

                                parentThread.log.Write("Got repository lock.");
                                // Old ABDS files are purged before this run's copies are written,
                                // so fresh files are not affected.
                                var repoSiteScans = Work.repositoryBase + task.siteName + "\\scans\\current";

                                // RFT1378: Delete old ABDS stuff if 2 weeks old
                                RemoveAbdsFilesIfOld(repoSiteScans);

                                // Clear CDFs of a Detector type run --------------------
                                if (task.forDetector)
                                {
                                    // Remove CDFs in a detector run, prevents data creap from
                                    // old CDFs being present in a detector run
                                    parentThread.log.Write("Detector run, removing any cdfs from the repository...");
                                    // Detector runs clear every .cdf in the repository scan folder
                                    // before copying.
                                    Utility.MyUtility.RemoveFilesWithExtension(repoSiteScans, new List<string>() { ".cdf" });
                                }

                                parentThread.log.Write("Copying scan file(s)...");
                                if (!Directory.Exists(repoSiteScans))
                                {
                                    Utility.MyUtility.CreateDir(repoSiteScans, 2000);
                                }

                                var ndfPath = repoSiteScans + "\\scan.ndf";
                                // The result is always stored as scan.ndf, overwriting the
                                // previous one.
                                File.Copy(task.resultFile, ndfPath, true);

                                // All four ABDS text files are copied whether or not ABDS ran in
                                // this call.
                                Utility.MyUtility.CopyFile(workdir + "\\abds-results.txt", repoSiteScans + "\\abds-results.txt");
                                Utility.MyUtility.CopyFile(workdir + "\\abds-get-site.txt", repoSiteScans + "\\abds-get-site.txt");
                                Utility.MyUtility.CopyFile(workdir + "\\abds-close-scan.txt", repoSiteScans + "\\abds-close-scan.txt");
                                Utility.MyUtility.CopyFile(workdir + "\\abds-add-scan.txt", repoSiteScans + "\\abds-add-scan.txt");

                                if (task.forDetector)
                                {
                                    // Detector runs replace the files with the wanted extensions in the
                                    // repository.

                                    MyUtility.FileDeleteFromFolder(repoSiteScans, ndfWantedExts);
                                    // Files matching ndfWantedExts are replaced as a set: existing
                                    // ones are deleted, then this run's are copied from workdir.
                                    MyUtility.FileCopyFromFolder(workdir, repoSiteScans, ndfWantedExts);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        parentThread.log.Write(ex.ToString());
                    }
                }
                else
                {
                    if (task.siteName == "")
                    {
                        parentThread.log.Write("No site name provided. Skipping copy to repository.");
                    }
                }

                // Detector runs, prescans excepted, repackage the result: ziptmp is cleared, then
                // the .ndf, every file matching ndfWantedExts and the four ABDS files are zipped
                // together.
                if (task.forDetector && !task.forPrescan)
                {
                    MyUtility.DeleteDir(workdir + "\\ziptmp");
                    System.Threading.Thread.Sleep(2000);

                    var fileList = new List<string>();
                    fileList.Add(task.resultFile);

                    // Each pattern is listed separately, so the zip gets one entry per matching
                    // file in workdir, e.g. run.xml and policy.rsop.
                    foreach (var ext in ndfWantedExts)
                    {
                        foreach (var file in Directory.GetFiles(workdir, ext))
                        {
                            try
                            {
                                fileList.Add(file);
                            }
                            catch { }
                        }
                    }

                    fileList.Add(workdir + "\\abds-get-site.txt");
                    fileList.Add(workdir + "\\abds-add-scan.txt");
                    fileList.Add(workdir + "\\abds-results.txt");
                    fileList.Add(workdir + "\\abds-close-scan.txt");

                    // From here on task.resultFile names the zip, e.g. tmp\ndc\ndscan-12.ndf
                    // becomes tmp\ndc\ndscan-12.zip. String.Replace changes every ".ndf" in the
                    // path.
                    task.resultFile = task.resultFile.Replace(".ndf", ".zip");
                    Zip.Compress(task.resultFile, fileList, workdir + "\\ziptmp");
                }

                // When a failure message was already sent, no completion message is queued.
                // Otherwise it goes to the scan admin channel with the final result text, or to
                // level 1 for detector runs.
                if (skipQueuedAdminMsg)
                {
                    task.adminMsg = null;
                }
                else
                {
                    if (AdminMessages.WantScanAdminMsg(task))
                    {
                        task.adminMsg = AdminMessages.CreateAdminMsg(workdir + "\\admin-msg.txt", task.id.ToString(), task.siteName, "nddc", "Scan Completed", adminMsgScanDetails + ": " + generalResultsString);
                    }
                    else if (task.forDetector)
                    {
                        // The detector completion message uses fixed success wording.
                        task.adminMsg = AdminMessages.CreateAdminMsg(workdir + "\\admin-msg.txt", task.id.ToString(), task.siteName, "level 1", "Scan completed successfully.", "");
                    }
                }

                // Failed runs, the same ones that suppressed the completion message, have their
                // work folder saved for troubleshooting.
                if (skipQueuedAdminMsg)
                {
                    CollectionRunnerThread.SaveScanForTroubleshooting(task, workdir);
                }

                timer.Stop();
            }
        }

        /// <summary>
        /// Reads status-ndc.txt, waiting up to 30 one-second tries for it to appear. It drops lines
        /// containing "completed" or "applicable" in any case and joins the rest with ", ". For
        /// example ["AD: Completed", "Hosts: 12 of 40"] gives "Hosts: 12 of 40". If the file never
        /// appears or a read fails, it returns "Running".
        /// </summary>
        private static string GetNdcStatus(string workdir)
        {
            string retval = "Running";
            string statusFile = workdir + "\\status-ndc.txt";
            try
            {
                // Try for 30 sec
                for (int x = 0; x < 30; x++)
                {
                    if (File.Exists(statusFile))
                    {
                        var statuses = File.ReadAllLines(statusFile);
                        List<string> list = new List<string>();
                        foreach (var status in statuses)
                        {
                            if (!status.ToLower().Contains("completed") && !status.ToLower().Contains("applicable"))
                            {
                                list.Add(status);
                            }
                        }

                        // An existing file stops the retries at once, even if the joined result is
                        // empty.
                        retval = string.Join(", ", list.ToArray());
                        break;
                    }

                    Thread.Sleep(1000);
                }
            }
            catch { }

            return retval;
        }

        /// <summary>
        /// Writes the first non-empty gporeport.xml found inside a CDF in cdfdir to
        /// workdir\gporeport.xml. CDFs are read as zip archives.
        /// </summary>
        public static void ExtractGpoReportFile(string workdir, string cdfdir, Utility.Log log)
        {
            try
            {
                // Deleting first means no report file remains when no CDF carries one.
                string destFile = workdir + "\\gporeport.xml";
                MyUtility.FileDelete(destFile);

                // Files are tried in GetFiles order. An unreadable CDF is skipped, and the first
                // non-empty report wins.
                foreach (var cdf in Directory.GetFiles(cdfdir, "*.cdf"))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(cdf);
                        var reportBytes = Utility.Zip.Read(cdf, "gporeport.xml");
                        if (reportBytes != null && reportBytes.Length > 0)
                        {
                            log.Write("  GPO Report extracted from: " + fi.Name + " (" + reportBytes.Length + " bytes)");
                            File.WriteAllBytes(destFile, reportBytes);
                            break;
                        }
                    }
                    catch { }
                }
            }
            catch(Exception e)
            {
                log.Write(e.ToString());
            }
        }

        /// <summary>
        /// Adds a "[NO DATA]" message when &lt;outbase&gt;.s3db holds no rows of interest. Prescans
        /// count ad_computers, ad_users and push. Other scans count computers, users and
        /// scanRecords.
        /// </summary>
        public static void CheckS3dbForErrors(List<string> errorMsgs, string workdir, string outbase, Utility.Log log, NetworkDetectiveInspector.Threads.Tasks.Task task)
        {
            // First check if s3db has data in it
            SQLiteDatabase s3db = null;
            try
            {
                log.Write("Checking s3db for errors...");
                string s3dbFullpath = Path.Combine(workdir, outbase) + ".s3db";
                s3db = NetworkDetectiveHelper.SqliteHelper.OpenDatabase(s3dbFullpath);

                int computers = 0;
                if (task.forPrescan)
                {
                    s3db.GetCountFromTable("ad_computers", "", ref computers);
                }
                else
                {
                    s3db.GetCountFromTable("computers", "", ref computers);
                }

                int users = 0;
                if (task.forPrescan)
                {
                    s3db.GetCountFromTable("ad_users", "", ref users);
                }
                else
                {
                    s3db.GetCountFromTable("users",   "", ref users);
                }

                int devices = 0;
                if (task.forPrescan)
                {
                    s3db.GetCountFromTable("push",      "", ref devices);
                }
                else
                {
                    s3db.GetCountFromTable("scanRecords", "", ref devices);
                }


                // forItGlue runs ignore users, so 0 computers, 0 devices and 30 users still count
                // as no data. Other runs need all three counts to be zero.
                if (task.forItGlue)
                {
                    if (computers < 1 && devices < 1)
                    {
                        errorMsgs.Add("[NO DATA] No computers or network devices were found during the scan. This is a possible indication of a misconfiguration or network issue.");
                    }
                }
                else
                {
                    if (computers < 1 && users < 1 && devices < 1)
                    {
                        errorMsgs.Add("[NO DATA] No computers, network devices, or users were found during the scan. This is a possible indication of a misconfiguration or network issue.");
                    }
                }

                // Closed here on success. The guarded close below also covers an exception after
                // opening, and a second close on success is swallowed.
                s3db.Close();
                log.Write("Complete.");
            }
            catch (Exception e)
            {
                log.Write(e.ToString());
            }
            try
            {
                if (s3db != null)
                    s3db.Close();
            }
            catch { }
        }

        /// <summary>
        /// Asks the web service for the ABDS site up to ten times, two seconds apart. The first
        /// non-empty reply is saved to abds-get-site.txt and parsed for id and key. Both are
        /// cleared first, so callers see empty strings when every attempt fails.
        /// </summary>
        private static void GetAbdsSiteWrapper(string tmpDir, Utility.Log log, ref string id, ref string key)
        {
            var fmitws = Work.GetFmitNaWs();

            int maxRetries = 10;
            id = "";
            key = "";

            int attempt = 1;
            while (attempt <= maxRetries)
            {
                try
                {
                    if (attempt != 1)
                    {
                        System.Threading.Thread.Sleep(2000);
                    }

                    log.Write("Try " + attempt + " of " + maxRetries + "...");
                    var results = fmitws.GetAbdsSite(Work.wsCipher, Work.wsDomain, Work.deviceId);

                    if (!String.IsNullOrEmpty(results))
                    {
                        log.Write("ABDS Site data received.");

                        File.WriteAllText(tmpDir + "\\abds-get-site.txt", results);

                        id = Utility.MyUtility.GetStringBetween(results, "\"id\":", ",").Trim();
                        key = Utility.MyUtility.GetStringBetween(results, "\"key\": \"", "\"").Trim();

                        // Returns on the first non-empty reply even if parsing yields empty
                        // values. The caller then skips ABDS.
                        return;
                    }
                    else
                    {
                        log.Write("No data returned.");
                    }
                }
                catch (Exception e)
                {
                    log.Write(e.ToString());
                }

                attempt++;
            }
        }

        /// <summary>
        /// Closes the ABDS scan and waits for results to merge into the .ndf. It falls back to
        /// merging the repository's previous abds-results.txt when the scan cannot run, times out
        /// or never reaches "finished". All exceptions are swallowed.
        /// </summary>
        private static void ProcessAbds(string tmpDir, Utility.Log log, string ndfPath, bool abdsRun, bool mergeOldAbdsResults, string abdsScanId, NetworkDetectiveInspector.Threads.Tasks.Task task)
        {
            try
            {
                // A requested run with no scan id becomes an old-results merge.
                if (abdsRun && abdsScanId == "")
                {
                    abdsRun = false;
                    mergeOldAbdsResults = true;

                    log.Write("ABDS run was enabled today, but no results were returned.");
                }

                if (abdsRun)
                {
                    var fmitws = Work.GetFmitNaWs();

                    bool forceTimeout = false;
                    bool firstLoop = true;

                    // ***************************************************
                    // ABDS Close Scan
                    // ***************************************************

                    mergeOldAbdsResults = true;

                    // mergeOldAbdsResults is set just above, so any timeout below falls back to
                    // the previous results. Only the finished path returns before that merge.
                    log.Write("ABDS run was asked for, closing ABDS scan id...");
                    // Each phase has its own 30-minute limit, and the limit is checked only after
                    // an empty reply or an exception.
                    var WaitLimiter = DateTime.UtcNow.AddMinutes(30);
                    while (true)
                    {
                        try
                        {
                            if (!firstLoop)
                            {
                                System.Threading.Thread.Sleep(2000);
                            }
                            firstLoop = false;

                            // An empty reply is retried after about 12 seconds: ten here plus two
                            // at the top of the loop. After an exception the wait is only two
                            // seconds.
                            var results = fmitws.CloseAbdsScan(Work.wsCipher, Work.wsDomain, abdsScanId, Work.deviceId);

                            if (!String.IsNullOrEmpty(results))
                            {
                                log.Write(results);

                                File.WriteAllText(tmpDir + "\\abds-close-scan.txt", results);
                                break;
                            }
                            else
                            {
                                if (DateTime.UtcNow > WaitLimiter)
                                {
                                    log.Write("Timeout on closing reached.");
                                    forceTimeout = true;
                                    break;
                                }

                                log.Write("No data returned.");
                                // Extra wait on an empty close reply before the next try.
                                System.Threading.Thread.Sleep(10000);
                            }
                        }
                        catch (Exception e)
                        {
                            log.Write(e.ToString());
                            if (DateTime.UtcNow > WaitLimiter)
                            {
                                log.Write("Timeout on closing reached.");
                                forceTimeout = true;
                                break;
                            }
                        }
                    }

                    // ***************************************************
                    // ABDS Check for Results
                    // ***************************************************

                    if (!forceTimeout)
                    {
                        // The results phase starts a new 30-minute window and runs only if closing
                        // succeeded.
                        firstLoop = true;
                        WaitLimiter = DateTime.UtcNow.AddMinutes(30);
                        while (true)
                        {
                            try
                            {
                                if (!firstLoop)
                                {
                                    System.Threading.Thread.Sleep(2000);
                                }
                                firstLoop = false;

                                log.Write("Getting ABDS Scan with ID " + abdsScanId + "...");
                                var results = fmitws.GetAbdsScan(Work.wsCipher, Work.wsDomain, abdsScanId, Work.deviceId);

                                if (!String.IsNullOrEmpty(results))
                                {
                                    log.Write(results);
                                    // State comes from text matching, e.g. "state": "finished",
                                    // gives "finished" after trimming and removing quotes. The
                                    // comparison is case-insensitive.
                                    string stateValue = Utility.MyUtility.GetStringBetween(results, "\"state\":", ",").Trim().Replace("\"", "");
                                    log.Write("ABDS Scan State: " + stateValue);

                                    // Only a finished scan is saved and merged. Any other state is
                                    // polled again about every 12 seconds.
                                    if (stateValue.ToLower() == "finished")
                                    {
                                        // We are done waiting for results!

                                        File.WriteAllText(tmpDir + "\\abds-results.txt", results);

                                        var abdsMergeEngine = new AbdsMergeEngine();
                                        abdsMergeEngine.MergeFromString(ndfPath, results, tmpDir + "\\abds-merge", true);

                                        // Returning here skips the old-results merge, since fresh
                                        // results were merged.
                                        return;
                                    }
                                }
                                else
                                {
                                    log.Write("No data returned.");
                                }

                                if (DateTime.UtcNow > WaitLimiter)
                                {
                                    log.Write("Timeout on closing reached.");
                                    forceTimeout = true;
                                    break;
                                }

                                System.Threading.Thread.Sleep(10 * 1000);
                            }
                            catch (Exception e)
                            {
                                log.Write(e.ToString());
                                if (DateTime.UtcNow > WaitLimiter)
                                {
                                    log.Write("Timeout on closing reached.");
                                    forceTimeout = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                
                if (mergeOldAbdsResults)
                {
                    // Reads the repository copy, which Run writes only after this method returns,
                    // so this is the previous run's result file.
                    var abdsFilePath = Work.repositoryBase + task.siteName + "\\scans\\current\\abds-results.txt";
                    log.Write("ABDS enabled, but not today or no results were returned. Merging previous ABDS results...");

                    var abdsMergeEngine = new AbdsMergeEngine();
                    abdsMergeEngine.MergeFromFile(ndfPath, abdsFilePath, tmpDir + "\\abds-merge", true);
                    log.Write("Done.");
                }

            }
            catch { }
        }


        /// <summary>
        /// Deletes the four ABDS text files from a repository scan folder when abds-results.txt was
        /// created more than 14 days ago. Exactly 14 days is kept, and 15 days is removed.
        /// </summary>
        public static void RemoveAbdsFilesIfOld(string currDir)
        {
            try
            {
                if (File.Exists(currDir + "\\abds-results.txt"))
                {
                    var fi = new FileInfo(currDir + "\\abds-results.txt");
                    TimeSpan timespan = DateTime.Now - fi.CreationTime;
                    if (timespan > new TimeSpan(14, 0, 0, 0))
                    {
                        MyUtility.FileDelete(currDir + "\\abds-results.txt");
                        MyUtility.FileDelete(currDir + "\\abds-get-site.txt");
                        MyUtility.FileDelete(currDir + "\\abds-close-scan.txt");
                        MyUtility.FileDelete(currDir + "\\abds-add-scan.txt");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Downloads the current ABDS agent from the transfer service into a temporary file and
        /// compares it with the local copy by HMAC-SHA512 using an empty key. A new or different
        /// agent replaces the local one, is copied into the NDDC collector folder and triggers a
        /// rebuild of the push bundle.
        /// </summary>
        public static void GetAbdsAgentWrapper(Utility.Log log)
        {
            try
            {
                // Latest downloader

                Utility.MyUtility.CreateDir("tmp\\abds", 3000);

                // Paths here are relative to the process's current directory, not Work.cwd.
                string filepath = Path.Combine("tmp", "abds", "huntressscan.exe");
                string filepathNew = "tmp\\abds\\huntressscan-new.exe"; 

                // Removes any leftover temporary file before the new download is written.
                Utility.MyUtility.FileDelete(filepathNew);

                var host = String.Format("https://{0}/remotewcf/AbdsAgentTransfer.svc", Work.wcfHost);
                var transferClient = new NetworkDetectiveInspector.AbdsAgentTransfer.AbdsAgentTransferClient("BasicHttpBinding_IAbdsAgentTransfer", host);

                byte[] agentBytes = null;
                string filename = "";
                string platform = "x86";
                string deviceId = Work.deviceId;

                // Device id, file name, platform and bytes are all passed by reference. Only
                // agentBytes is used afterwards.
                transferClient.GetAbdsAgent(ref deviceId, ref filename, ref platform, ref agentBytes);
                File.WriteAllBytes(filepathNew, agentBytes);

                // A missing local copy counts as different, so the first download is always
                // installed.
                bool hasDiff = true;
                if (File.Exists(filepath))
                {
                    var hashCurr = Utility.MyUtility.CalculateHMACSHA512FromFile(filepath, "");
                    var hashNew = Utility.MyUtility.CalculateHMACSHA512FromFile(filepathNew, "");
                    if (hashCurr == hashNew)
                    {
                        hasDiff = false;
                    }
                }

                if (hasDiff)
                {
                    log.Write("A new ABDS Agent has been downloaded.");
                    Utility.MyUtility.CopyFile(filepathNew, filepath);
                    Utility.MyUtility.FileDelete(filepathNew);

                    // The copy in the NDDC collector folder is what goes into the push bundle, so
                    // the three-second pause and the rebuild follow it.
                    Utility.MyUtility.CopyFile(filepath, "collectors\\ndc\\huntressscan.exe");
                    System.Threading.Thread.Sleep(3000);

                    Work.MakePushBundle(log);
                }
                else
                {
                    log.Write("The ABDS Agent is already the latest.");
                }

                // Delete downloaded file
                Utility.MyUtility.FileDelete(filepathNew);
            }
            catch (Exception e)
            {
                log.Write(e.ToString());
            }
        }


        #region MBSA

        /// <summary>
        /// Reads every "-unitrends" flag value in the form user@host=encryptedpassword and, once
        /// per distinct entry, fetches backup and restore data. Each successful reply is saved as
        /// JSON to &lt;host&gt;-backups.unitrends or &lt;host&gt;-restores.unitrends in workdir.
        /// Any failure is only logged.
        /// </summary>
        public static void DoUnitrendsFlow(List<string> flagList, Utility.Log log, string workdir)
        {
            try
            {
                // -unitrends restore@192.168.1.202=<pwd>

                // Get for each hosts

                var hostFlags = new List<string>();

                var mbsaList = Utility.MyUtility.ArgGetList(flagList, "-unitrends");
                var unitrendsCollection = new Unitrends.UnitrendsCollection();
                unitrendsCollection.ServerHelpers = new List<UnitrendsHelper>();

                foreach (var mbsa in mbsaList)
                {
                    try
                    {

                        // For "admin@host1=XYZ": user is "admin", host is "host1", and the
                        // encrypted password is "XYZ".
                        var hostName = Utility.MyUtility.GetStringBetween(mbsa, "@", "=");
                        var user = Utility.MyUtility.GetStringBefore(mbsa, "@");
                        var encpw = Utility.MyUtility.GetStringAfter(mbsa, "=");

                        // Entries are de-duplicated on the joined host, user and encrypted
                        // password. The same host with different credentials is queried twice.
                        var host = hostName + user + encpw;
                        if (!hostFlags.Contains(host))
                        {
                            log.Write("Getting Unitrends Backup data from server (" + user + "@" + hostName + ")...");

                            // A decryption failure throws before the entry is recorded, so it is
                            // logged and the next entry is tried.
                            var client = new UnitrendsHelper(user, Utility.EncryptionUtil.DecryptFIPS(encpw), hostName);
                            hostFlags.Add(host);

                            unitrendsCollection.ServerHelpers.Add(client);

                            // GET BACKUPS

                            client.GetBackups();

                            // An empty LastErrorFull means success. Restores are requested even
                            // when the backups call failed.
                            if (client.LastErrorFull == "")
                            {
                                log.Write("Success.");
                                // These files match the "*.unitrends" pattern in ndfWantedExts, so
                                // detector runs copy them to the repository and into the zip.
                                File.WriteAllText(Path.Combine(workdir, hostName + "-backups.unitrends"), client.LastJsonObject.ToString());
                            }
                            else
                            {
                                log.Write("Failed. " + client.LastErrorFull);
                            }

                            // GET RESTORES

                            log.Write("Getting Unitrends Restore data from server (" + user + "@" + hostName + ")...");

                            client.GetRestores();

                            if (client.LastErrorFull == "")
                            {
                                log.Write("Success.");
                                File.WriteAllText(Path.Combine(workdir, hostName + "-restores.unitrends"), client.LastJsonObject.ToString());
                            }
                            else
                            {
                                log.Write("Failed. " + client.LastErrorFull);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        log.Write(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.ToString());
            }

        }


        #endregion

        #region NDF Failure Checks

        /// <summary>
        /// Collects scan failure messages in priority order. It reads the status file, replaces
        /// everything with a cancel or timeout message, then adds checks for a missing result or
        /// s3db, collection issues and empty s3db counts. Any messages are joined into failedMsg,
        /// logged, recorded as an audit issue, sent as an admin message and written to
        /// failed-results.txt.
        /// </summary>
        public static void ProcessNdfFailures(NetworkDetectiveInspector.Threads.Tasks.Task task, string workdir, ref string statusResults, ref string failedMsg, ref bool skipCompleteAdminMsg, string outbase, Utility.Log log, string adminMsgScanDetails, bool forSds)
        {
            // Several later checks run only while this list is still empty, so earlier messages
            // take priority.
            var errorMsgs = new List<string>();

            // Check NDDC status logs for errors

            try
            {
                // %workdir%\status-ndc.txt - might have an error message in it for the final status
                ProcessNdfStatusFile(ref statusResults, workdir + "\\status-ndc.txt", workdir + "\\statusFailed.txt", errorMsgs);
            }
            catch { }

            try
            {
                // A cancel discards any messages taken from the status file, leaving a single
                // timeout or cancel message worded for detector or other runs.
                if (CollectionRunnerThread.collectionCanceled)
                {
                    if (CollectionRunnerThread.collectionTimedOut)
                    {
                        if (task.forDetector)
                        {
                            errorMsgs.Clear(); // this message is more important than anything
                            errorMsgs.Add("Level 1 Scan did not complete within the timeout period of 24 hours and was cancelled.");
                        }
                        else
                        {
                            errorMsgs.Clear(); // this message is more important than anything
                            errorMsgs.Add("Scan timed out.");
                        }
                    }
                    else
                    {
                        if (task.forDetector)
                        {
                            errorMsgs.Clear(); // this message is more important than anything
                            errorMsgs.Add("Level 1 Scan did not complete due to being cancelled.");
                        }
                        else
                        {
                            errorMsgs.Clear(); // this message is more important than anything
                            errorMsgs.Add("Scan did not complete due to being cancelled.");
                        }
                    }
                }

                try
                {
                    if (errorMsgs.Count == 0)
                    {
                        // For prescans the result is the zip built after the collector exits, so
                        // this checks that zip rather than the s3db.
                        if (!File.Exists(task.resultFile))
                        {
                            // nddc produces a s3db for non-prescans
                            errorMsgs.Add("No end result status found.");
                        }
                    }
                }
                catch { }

                try
                {
                    // The s3db check runs even after a cancel message, so a cancelled run with no
                    // s3db reports both.
                    string ndscanFullpath = Path.Combine(workdir, outbase) + ".s3db";

                    // This also checks for failing that don't properly set exit code
                    if (!File.Exists(ndscanFullpath))
                    {
                        errorMsgs.Add("The network scan was abruptly terminated after attempting to scan the network. This is an indication that Antivirus, Antispyware, Endpoint Detection and Response (EDR), or other third party security applications are interfering with the scanning process." + Environment.NewLine + "Recommendations: 1) Need to configure network security policies and AV, AS, or EDR applications operating on the network to allow the running and self extraction of the following file: NetworkDetectiveDataCollectorNoRun.exe, 2) The following executable " + Environment.NewLine + "programs used during the scanning process should not be prevented from running during network data collection: a) WmiDispatcherCmdLine.exe, b) nddc.exe, c) nacmdline.exe, d) ndt7-client.exe, e) pdfconverter.exe, and f) fentatro.exe, 3) Verify that the IP addresses or IP address " + Environment.NewLine + "ranges used in the Scan Settings are in dotted decimal format.");
                    }
                }
                catch { }

                try
                {
                    // A non-empty collection-issues.txt becomes the message only when nothing else
                    // was found.
                    if (errorMsgs.Count == 0)
                    {
                        if (File.Exists(workdir + "\\collection-issues.txt"))
                        {
                            var issues = File.ReadAllText(workdir + "\\collection-issues.txt").Trim();
                            if (issues != "")
                            {
                                errorMsgs.Add(issues);
                            }
                        }
                    }
                }
                catch { }

                try
                {
                    // The database counts are checked only when every earlier check passed.
                    if (errorMsgs.Count == 0)
                    {
                        CheckS3dbForErrors(errorMsgs, workdir, outbase, log, task);
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                log.Write(ex.ToString());
                failedMsg = ex.Message;
            }

            // If the outer try failed, failedMsg may hold only the exception message, and no admin
            // message is sent for it.
            if (errorMsgs.Count > 0)
            {
                failedMsg = string.Join(Environment.NewLine, errorMsgs.ToArray());
                try
                {
                    log.Write("Scan failed:" + failedMsg);
                    Audit.AddIssue(task.id.ToString(), "ndcscan", failedMsg);

                    // A scan-admin message takes precedence over the detector failure path. Either
                    // one sets skipCompleteAdminMsg so Run does not also queue a completion
                    // message.
                    if (AdminMessages.WantScanAdminMsg(task))
                    {
                        AdminMessages.AdminMessageWrapper(task.id.ToString(), task.siteName, "nddc", "Scan Failed", adminMsgScanDetails + Environment.NewLine + failedMsg, log, "");
                        skipCompleteAdminMsg = true;
                    }
                    else if (task.forDetector)
                    {
                        AdminMessages.FailedScan(task, "[SCAN FAILED] " + failedMsg, "level 1", log, forSds);
                        skipCompleteAdminMsg = true;
                    }

                    // This file is included in the cancel and no-result zips.
                    File.WriteAllText(workdir + "\\failed-results.txt", failedMsg);
                }
                catch { }
            }
        }

        /// <summary>
        /// Stores the trimmed contents of the status file in statusResults and, only while
        /// errorMsgs is empty, turns failure lines into messages. PUSH lines with zero successes
        /// but some computers add a failure message plus up to five failed hosts. Other lines
        /// containing "failed" map to a credentials message, a domain controller message or the
        /// line itself.
        /// </summary>
        public static void ProcessNdfStatusFile(ref string statusResults, string ndfStatusFile, string pushFailedStatusFile, List<string> errorMsgs)
        {
            try
            {
                if (ndfStatusFile != "" && File.Exists(ndfStatusFile))
                {
                    statusResults = File.ReadAllText(ndfStatusFile).Trim();

                    if (errorMsgs.Count == 0)
                    {
                        // Check for PUSH = success (BAD)
                        var statusLines = statusResults.Split(new char[] { '\n' });
                        // Splitting on '\n' and trimming each line also removes any '\r', so
                        // Windows line endings are handled.
                        foreach (var rawLine in statusLines)
                        {
                            string line = rawLine.Trim();
                            if (line.StartsWith("PUSH:"))
                            {
                                // For example, "PUSH: Computers: 12, Success: 0" counts as a
                                // failure, while "Computers: 0" means nothing was pushed and is
                                // not reported here.
                                if (line.Contains("Success: 0") && !line.Contains("Computers: 0"))
                                {
                                    errorMsgs.Add("[SCAN FAILED] No computers were returned from pushed local computer data collectors.");

                                    try
                                    {
                                        if (pushFailedStatusFile != "" && File.Exists(pushFailedStatusFile))
                                        {
                                            errorMsgs.Add("First 5 computers that failed:");
                                            var shownCount = 0;
                                            var failedLines = File.ReadAllLines(pushFailedStatusFile);
                                            foreach (var linefull in failedLines)
                                            {
                                                // Lines starting with '#' are skipped and not
                                                // counted toward the five shown.
                                                if (linefull.StartsWith("#"))
                                                    continue;

                                                shownCount++;

                                                var ip = Utility.MyUtility.GetStringBefore(linefull, " ").Trim();
                                                var status = Utility.MyUtility.GetStringAfter(linefull, "status:").Trim();

                                                errorMsgs.Add(ip + ":" + status);

                                                if (shownCount == 5)
                                                    break;
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                            else if (line.ToLower().Contains("failed"))
                            {
                                // Matching is case-insensitive. Known credential and
                                // domain-controller errors get fixed wording, and any other failed
                                // line is reported verbatim.
                                if (line.ToLower().Contains("name or password is incorrect"))
                                {
                                    errorMsgs.Add("[SCAN FAILED] Invalid Domain Username/Password.");
                                }
                                else if (line.ToLower().Contains("server is not operational") || line.ToLower().Contains("with domain controller"))
                                {
                                    errorMsgs.Add("[SCAN FAILED] Unable to access the Domain Controller. The server is not operational.");
                                }
                                else
                                {
                                    errorMsgs.Add(line);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        #endregion


    }
}
