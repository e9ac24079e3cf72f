/*
 * Runs one RDC collection task by launching the collector command-line program as a child process
 * and watching it until it exits or its timeout passes. Run builds the flag list from the task's
 * pipe-separated Flags parameter and adds -computer and -security. For the discovery agent it may
 * also append SmClient executable and encrypted feed arguments, which ManageSmClientResources
 * prepares with help from SmClientDownload. The flags are written one per line to run.ndp in the
 * work folder, and the collector reads that file through its -file argument. The collector's
 * output is expected as a zip named from the machine name and a MAC address; if the run is
 * canceled or that zip is missing, Run packs a fallback zip of marker and partial files instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NetworkDetectiveHelper;
using Newtonsoft.Json;
using Utility;
using Task = NetworkDetectiveInspector.Threads.Tasks.Task;

namespace NetworkDetectiveInspector.Threads.CollectionRunner.Collections.RDC
{
    internal static class RdcCollection
    {
        /// <summary>
        /// Last status text written to the log; it is static, so it outlives a single run and is
        /// reset at the start of Run.
        /// </summary>
        private static string prevStatus = "Running";
        /// <summary>
        /// File name passed to Work.GetTimeSpanFromFile as an override source for the RDC timeout.
        /// </summary>
        private static string timeoutOverrideFile = "rdc-local-timeout.txt";

        public static void Run(Task task, CollectionRunnerThread parentThread)
        {
            // Reset here because a previous run may have left prevStatus at another value.
            prevStatus = "Running";

            // The base is the machine name, a dash and the MAC hex string, or just the machine
            // name when the MAC lookup throws.
            string outbase = GetLocalRunOutbase();
            string workDir = Environment.CurrentDirectory + "\\tmp\\rdc";
            // The expected result path is set on the task before any work, so the resume check and
            // the fallback zip both use the same name.
            task.resultFile = workDir + "\\" + outbase + ".zip";

            // When resuming from saved state, an existing zip means the collector already
            // finished, so Run returns without launching anything; otherwise the folder is wiped
            // and recreated so partial output from the interrupted run is not mixed in.
            if (task.startFromState)
            {
                if (File.Exists(task.resultFile))
                {
                    parentThread.log.Write("Result file already exists, no need to redo collection.");
                    return;
                }
                else
                {
                    parentThread.log.Write("Started from state, cleaning work folder for fresh start.");
                    MyUtility.DeleteDir(workDir, 2000);
                    MyUtility.CreateDir(workDir, 2000);
                }
            }

            // Started before flag handling, so elapsed time and the timeout also cover setup and
            // any SmClient download.
            Stopwatch watch = new Stopwatch();
            watch.Start();

            // List of flags for Rdc - Don't Change the ORDER!
            var rdcFlags = new List<string>();

            if (task.parameters.ContainsKey("Flags"))
            {
                // Flags arrive as one string separated by '|', e.g. "-a|-b" yields two entries;
                // duplicates and empty entries are kept as given.
                string flags = task.parameters["Flags"];
                string[] flagParts = flags.Split('|');
                foreach (string flag in flagParts)
                {
                    rdcFlags.Add(flag);
                }
            }
            // -computer and -security are appended at the end only when absent, so a caller's own
            // placement of them is preserved.
            if (!rdcFlags.Contains("-computer"))
            {
                rdcFlags.Add("-computer");
            }

            if (!rdcFlags.Contains("-security"))
            {
                rdcFlags.Add("-security");
            }

            NetworkDetectiveHelper.NdHelper.TranslatePushScanFlags(rdcFlags);

            parentThread.log.Write("Translated Flags: " + String.Join(" ", rdcFlags.ToArray()));

            // SmClient arguments are added only for the discovery agent and only when the
            // translated flags contain -smclient; both the executable file and a non-empty feed
            // are required, otherwise the collection goes ahead without them.
            if (Work.forDiscoveryAgent && rdcFlags.Contains("-smclient"))
            {
                string smclientExe = "";
                string smclientFeed = "";

                // Both ref values are filled inside ManageSmClientResources; if it fails partway
                // they can stay empty, which the checks below treat as missing.
                ManageSmClientResources(ref smclientExe, ref smclientFeed, parentThread.log);

                if (File.Exists(smclientExe))
                {
                    parentThread.log.Write("SmClient exists.");

                    if (smclientFeed != "")
                    {
                        parentThread.log.Write("SmClient feed exists, adding SmClient to collection.");
                        rdcFlags.Add("-smclientexe");
                        rdcFlags.Add(smclientExe);
                        rdcFlags.Add("-smclientfeed");
                        rdcFlags.Add(smclientFeed);
                    }
                    else
                    {
                        parentThread.log.Write("SmClient feed does NOT exist, skipping SmClient part of the collection.");
                    }
                }
                else
                {
                    parentThread.log.Write("SmClient does NOT exist, skipping SmClient part of the collection.");
                }
            }

            CollectionRunnerThread.StartCollectionCommonTasks(workDir, task, parentThread.log);

            // Write run file
            if (!task.startFromState || !File.Exists(workDir + "\\run.ndp"))
            {
                // On a resumed run an existing run.ndp is kept, so the collector reuses the flags
                // it started with; otherwise the current list is written one flag per line.
                File.WriteAllText(workDir + "\\run.ndp", string.Join(Environment.NewLine, rdcFlags.ToArray()));
            }

            File.WriteAllText(workDir + "\\id.txt", task.id + "");
            parentThread.log.Write("Configuring RDC for collection...");
            parentThread.log.Write("Site: " + task.siteName);

            try
            {
                // Timeout in hours: Work.defaultScanTimeoutForRdc unless the override file
                // supplies a value, with 1 and 8760 passed as the bounds.
                TimeSpan timeout = Work.GetTimeSpanFromFile(timeoutOverrideFile, Work.defaultScanTimeoutForRdc, 1, 8760, "hours");
                parentThread.log.Write("Timeout Value: " + timeout);

                using Process proc = new Process();
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = false;
                proc.StartInfo.RedirectStandardError = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.FileName = Path.Combine(Work.cwd, "collectors", "ndc", "nacmdline.exe");
                // Only the file name run.ndp is passed; the collector gets the work folder
                // separately through -workdir, quoted so paths with spaces stay one argument.
                proc.StartInfo.Arguments = "-rdc -file run.ndp -workdir \"" + workDir + "\"";
                proc.StartInfo.WorkingDirectory = Work.cwd + "\\collectors\\ndc";

                parentThread.log.Write("Starting RDC collection...");

                proc.Start();

                parentThread.log.Write("Waiting on RDC to finish...");

                // Counts one-second wait passes since the last periodic status check.
                int update = 0; // increment each second
                Boolean keepWaiting = true;
                // if two minutes has past from last date task was marked in-process then update to maintain the in-process status.
                var dateToUpdate = DateTime.UtcNow.AddMinutes(2);
                bool updateStatus = false;
                while (keepWaiting)
                {
                    // WaitForExit(1000) returns true once the process has exited, so each pass
                    // waits at most one second and the loop ends as soon as the collector exits.
                    keepWaiting = !proc.WaitForExit(1000);

                    // Forces a status push at least every two minutes of wall time, keeping the
                    // task marked in progress even when statusUpdateSecs is larger.
                    if (DateTime.UtcNow > dateToUpdate)
                    {
                        updateStatus = true;
                    }

                    // The counter is incremented before the comparison; with statusUpdateSecs 30
                    // the block runs on every 30th pass, about every 30 seconds. A value of 0 or
                    // less never matches, leaving only the two-minute push.
                    if (((update = update + 1) == Work.config.statusUpdateSecs) || updateStatus)
                    {
                        update = 0;

                        string status = "";
                        if (status == "") status = "Running";

                        // A status change is logged and also forces a push on this pass.
                        if (status != prevStatus)
                        {
                            prevStatus = status;
                            parentThread.log.Write("Status: " + status);
                            updateStatus = true;
                        }

                        if (updateStatus)
                        {
                            string elapsed = CollectionRunnerThread.GetElapsedTime(watch);
                            string combinedStatus = status + " (Elapsed " + elapsed + ")";
                            // Makes sure the pushed text mentions running; "Running (Elapsed ...)"
                            // already does and is kept as is.
                            if (!combinedStatus.ToLower().Contains("running"))
                            {
                                combinedStatus = "Running. " + combinedStatus;
                            }
                            parentThread.ChangeStatusAndStats(task, combinedStatus);
                            // The two-minute deadline moves forward only after an actual push.
                            dateToUpdate = DateTime.UtcNow.AddMinutes(2);
                        }

                        // Cleared so the next pass needs a fresh trigger.
                        updateStatus = false;
                    }

                    // If time has passed the timeout, cancel
                    if (watch.Elapsed > timeout)
                    {
                        parentThread.log.Write("Scan run time has passed its allowed time. Forcing collection cancel...");
                        // Work.CancelScans receives the task id, and the shared collectionCanceled
                        // flag is set so the code after the loop builds the canceled fallback zip;
                        // the loop stops waiting on the process here.
                        Work.CancelScans(task.id);
                        CollectionRunnerThread.collectionCanceled = true;
                        break;
                    }
                }

                if (CollectionRunnerThread.collectionCanceled)
                {
                    parentThread.log.Write("RDC finished (collection canceled).");
                }
                else
                {
                    parentThread.log.Write("RDC finished.");
                }                
            }
            catch (Exception e)
            {
                // Exceptions from the timeout lookup or process start are only logged; execution
                // continues to the result check, and if no zip exists the fallback path runs.
                parentThread.log.Write(e.ToString());
            }

            // Fallback path: taken when the collection was canceled or when the collector produced
            // no zip.
            if (CollectionRunnerThread.collectionCanceled || !File.Exists(task.resultFile))
            {
                if (CollectionRunnerThread.collectionCanceled)
                {
                    parentThread.log.Write("Collection was canceled. Zipping up what was already collected...");
                }
                else
                {
                    parentThread.log.Write("Result file not found. Zipping up what was already collected...");
                }

                var files = new List<string>();

                // A zip left by a canceled run is deleted first, with up to five attempts, a
                // one-second pause after each failure and a two-second pause after success; if
                // every attempt fails the loop ends without raising.
                if (File.Exists(task.resultFile))
                {
                    var deleteMaxAttempts = 5;
                    for (var i = 0; i < deleteMaxAttempts; i++)
                    {
                        try
                        {
                            File.Delete(task.resultFile);
                            Thread.Sleep(2000);
                            break;
                        }
                        catch
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }

                if (CollectionRunnerThread.collectionCanceled)
                {
                    // Marker file whose name and text record the cancel inside the zip.
                    File.WriteAllText(workDir + "\\collectionWasCanceled.txt", "COLLECTION WAS CANCELED");
                    files.Add(workDir + "\\collectionWasCanceled.txt");

                    // AppendAllText adds the marker to localRun.log and creates the file if it is
                    // absent.
                    File.AppendAllText(workDir + "\\localRun.log", "COLLECTION WAS CANCELED");
                    files.Add(workDir + "\\localRun.log");
                }
                else
                {
                    File.WriteAllText(workDir + "\\noResultsFound.txt", "NO RESULTS WERE FOUND");
                    files.Add(workDir + "\\noResultsFound.txt");

                    File.AppendAllText(workDir + "\\localRun.log", "NO RESULTS WERE FOUND");
                    files.Add(workDir + "\\localRun.log");
                }

                // These paths are listed without an existence check.
                files.Add(workDir + "\\databaseErrors.log");
                files.Add(workDir + "\\" + outbase + ".s3db");
                files.Add(workDir + "\\collection.txt");
                files.Add(workDir + "\\nda-id.txt");

                Utility.Zip.Compress(task.resultFile, files, workDir + "\\ziptmp");

                parentThread.log.Write("Zip file created.");

                // The end wrapper is called only on this fallback path; a normal run that produced
                // its zip reaches the end without it.
                CollectionRunnerThread.EndCollectionWrapperGeneric(task);
            }

            watch.Stop();
        }

        public static string GetLocalRunOutbase()
        {
            string outbase = Environment.MachineName;

            try
            {
                // An exception here is swallowed below, leaving just the machine name; an empty
                // MAC string still adds a trailing dash.
                string mac = GetMacAddress();
                outbase = outbase + "-" + mac;
            }
            catch { }

            return outbase;
        }

        /// <summary>
        /// Returns the MAC address of the first running network adapter, or the first non-empty one if none is running.
        /// </summary>
        public static string GetMacAddress()
        {
            string mac = "";
            foreach (System.Net.NetworkInformation.NetworkInterface f in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces are visited in the order GetAllNetworkInterfaces returns them; if the
                // first address is empty, a later interface fills the fallback.
                if (mac == "") mac = f.GetPhysicalAddress().ToString();

                // A running adapter with a non-empty address replaces the fallback.
                if (f.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && f.GetPhysicalAddress().ToString() != "")
                {
                    mac = f.GetPhysicalAddress().ToString();
                    break;
                }
            }

            return mac;
        }
        
        /// <summary>
        /// Brings the local SmClient up to date when the server lists a version different from the
        /// local one, then always removes the temporary zip.
        /// </summary>
        private static void SmClientDownload(string smclientExe, Log log)
        {
            // Figure out local SmClient version
            log.Write("Getting local version of SmClient...");
            string resultText = "";
            string resultError = MyUtility.RunCommand(smclientExe, "--version", ref resultText);
            string localVersion = "";
            // Version output must start with "smclient"; the part after the first space is the
            // version, e.g. "smclient 1.2.3" gives "1.2.3". Text without a dot counts as no local
            // version, so any available version then triggers a download.
            if (resultText.ToLower().StartsWith("smclient"))
            {
                localVersion = MyUtility.GetStringAfter(resultText, " ").Trim();
                if (!localVersion.Contains("."))
                {
                    localVersion = "";
                }
            }
            if (localVersion == "")
            {
                log.Write("Local Version: <does not exist>");
            }
            else
            {
                log.Write("Local Version: " + localVersion);
            }

            // Setup local file
            string downloadFile = Path.Combine(Work.cwd, "tmp\\smclient.zip");
            try
            {
                // Get available info
                log.Write("Checking for available version...");
                // The -x64 or -x86 suffix is chosen by OS bitness, and the same base gets
                // .hmacsha512 and .zip appended for the two downloads.
                string url = Work.config.smclientDownloadUrl + "-x64";
                if (!System.Environment.Is64BitOperatingSystem)
                {
                    url = Work.config.smclientDownloadUrl + "-x86";
                }

                string availableVersion = "";
                string availableHMACSHA512 = "";
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    // Get available version info
                    string hmac_content = client.DownloadString(new System.Uri(url + ".hmacsha512"));
                    // The .hmacsha512 file is split on spaces: the first token is the version and
                    // the second the hash. Fewer than two tokens throws and lands in the outer
                    // catch, so nothing is downloaded.
                    string[] hmac_content_parts = hmac_content.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    availableVersion = hmac_content_parts[0].Trim();
                    availableHMACSHA512 = hmac_content_parts[1].Trim();
                }

                log.Write("Available Version: " + availableVersion);
                log.Write("Available HMACSHA512: " + availableHMACSHA512);

                // Check if a newer version is available
                if (availableVersion != "" && availableHMACSHA512 != "" && localVersion != availableVersion)
                {
                    log.Write("Newer version available, downloading...");

                    try
                    {
                        // Download the new zip
                        using (System.Net.WebClient client = new System.Net.WebClient())
                        {
                            client.DownloadFile(new System.Uri(url + ".zip"), downloadFile);
                        }

                        // Compare HMACSHA512 hash to make sure it's a legit download
                        var downloadHMACSHA512 = MyUtility.CalculateHMACSHA512FromFile(downloadFile, "");
                        log.Write("Download HMACSHA512: " + downloadHMACSHA512);

                        if (downloadHMACSHA512 == availableHMACSHA512)
                        {
                            log.Write("HMACSHA512 match. Extracting...");
                            Utility.Zip.Extract(downloadFile, Path.Combine(Work.cwd, "collectors"));
                        }
                        else
                        {
                            log.Write("HMACSHA512 does NOT match. Skipping extraction.");
                        }
                    }
                    catch (Exception e)
                    {
                        // The inner catch logs the full exception, so a failed download or
                        // extraction is reported separately from a failed version check.
                        log.Write("FAILED: " + e.ToString());
                    }
                }
                else
                {
                    log.Write("Latest version already downloaded.");
                }
            }
            catch (Exception e)
            {
                log.Write("Available version could not be determined. " + e.Message);
            }
            finally
            {
                // Runs in every case, including when no download took place.
                MyUtility.FileDelete(downloadFile);
            }
        }

        /// <summary>
        /// Runs the SmClient update, then builds the feed argument. The built-in values are
        /// replaced only when the first backend feed has non-empty ApiKey, BaseUrl and FeedId.
        /// </summary>
        private static void ManageSmClientResources(ref string smclientExe, ref string smclientFeed, Log log)
        {
            try
            {
                smclientExe = Path.Combine(Work.cwd, "collectors\\smclient\\smclient.exe");
                SmClientDownload(smclientExe, log);

                /**
                 * Setup value for default feed
                 */
                string apiKey = "API_KEY_PLACEHOLDER";
                string baseUrl = "https://smpm-staging.feed.example";
                string feedId = "FEED_ID_PLACEHOLDER";

                // Get info from backend
                log.Write("Attempting to get smclient feed from backend...");
                try
                {
                    var ws = Work.GetFmitNaWs();
                    // The backend reply is encrypted JSON and is decrypted before parsing; a reply
                    // without a usable Feeds entry throws and is logged, and the built-in values
                    // are kept.
                    var feedJson = ws.GetSmclientInfo(Work.wsCipher, Work.wsDomain, Work.deviceId, "production");

                    if (feedJson != null)
                    {
                        log.Write("Success");
                        feedJson = Utility.EncryptionUtil.Decrypt(feedJson);

                        dynamic feedObject = JsonConvert.DeserializeObject(feedJson);
                        string testapiKey = feedObject.Feeds[0].ApiKey;
                        string testbaseUrl = feedObject.Feeds[0].BaseUrl;
                        string testfeedId = feedObject.Feeds[0].FeedId;
                        if (!string.IsNullOrEmpty(testapiKey) && !string.IsNullOrEmpty(testbaseUrl) && !string.IsNullOrEmpty(testfeedId))
                        {
                            apiKey = testapiKey;
                            baseUrl = testbaseUrl;
                            feedId = testfeedId;
                        }
                    }
                    else
                    {
                        log.Write("No feed given, using default.");
                    }
                }
                catch (Exception e)
                {
                    log.Write("EXCEPTION: " + e.Message);
                }

                log.Write("SMC URL: " + baseUrl);
                log.Write("SMC Feed ID: " + feedId);

                // With apiKey K, baseUrl B and feedId F the text is {Feeds: [{"ApiKey": "K",
                // "Url": "B/F"}]}; the doubled braces are String.Format escapes. The result is
                // encrypted before being handed back.
                smclientFeed = String.Format("{{Feeds: [{{\"ApiKey\": \"{0}\", \"Url\": \"{1}/{2}\"}}]}}", apiKey, baseUrl, feedId);
                smclientFeed = Utility.EncryptionUtil.Encrypt(smclientFeed);
            }
            catch (Exception e)
            {
                // If anything throws before the feed is built, smclientFeed keeps the value the
                // caller passed in, which Run treats as no feed when it is empty.
                log.Write("EXCEPTION (ManageSmClientResources): " + e.ToString());
            }
        }
    }
}
