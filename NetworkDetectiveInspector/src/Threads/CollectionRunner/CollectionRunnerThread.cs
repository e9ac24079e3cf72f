/*
 * Runs collection tasks one at a time on a dedicated thread. At start it resumes any collection
 * recorded in the state file, then polls TaskManager about once a second. RunCollection clears the
 * static cancel and timeout flags, dispatches on the task name to a collection class, and then
 * works out the final status from those flags, errMsg, failed-results.txt and the upload result.
 * It reports that status, sends admin messages and deletes the state file. The static helpers are
 * meant for the collection classes: StartCollectionCommonTasks prepares the work folder and writes
 * the state file, CreateFailedResultFile records failures, and EndCollectionWrapperGeneric writes
 * audit notes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NetworkDetectiveInspector.Threads.CommandRunner;
using NetworkDetectiveInspector.Threads.Tasks;
using NetworkDetectiveInspector.Threads.CollectionRunner.Collections.NDF;
using NetworkDetectiveInspector.Threads.CollectionRunner.Collections.PushScan;
using NetworkDetectiveInspector.Threads.CollectionRunner.Collections.RDC;
using NetworkDetectiveInspector.Threads.CollectionRunner.Collections.SQL;
using NetworkDetectiveInspector.Threads.CollectionRunner.Collections.WmiDispatcher;
using Utility;

namespace NetworkDetectiveInspector.Threads.CollectionRunner
{
    /// <summary>
    /// Takes the collection tasks from TaskManager, one at a time, runs them through the Collections
    /// classes, uploads the result file and reports the final status. The running task is kept in
    /// state\collection.txt, so a collection cut short by a restart runs again from its state.
    /// </summary>
    public class CollectionRunnerThread
    {
        /// <summary>
        /// Created inside StartThread, so it stays null until the worker thread runs. The static
        /// helpers reach it through task.parentThread.
        /// </summary>
        public Log log = null;
        /// <summary>
        /// Static, so it is shared by all instances. It is reset at the start of each RunCollection
        /// and read when that run ends.
        /// </summary>
        public static bool collectionCanceled = false;
        public static bool collectionTimedOut = false;

        public bool running = true;
        private Thread thread;
        /// <summary>
        /// MinValue makes the first status change of a run send stats at once.
        /// </summary>
        private DateTime lastStats = DateTime.MinValue;

        /// <summary>
        /// Relative to Work.cwd. Local converts the backslash before the path is used.
        /// </summary>
        static string stateFile = "state\\collection.txt";

        public void Start()
        {
            thread = new Thread(StartThread);
            thread.Start();
        }

        public void Stop()
        {
            try
            {
                log.Write("Asked to stop running.");
                running = false;
                // The abort raises ThreadAbortException in the worker thread. The catches there
                // rethrow it so it ends the loop instead of being logged away.
                thread.Abort();
            }
            catch { }
        }

        public void StartThread()
        {
            log = new Log(Program.applicationPath + "\\log", "collectionrunner.dbg");
            log.PreviousDirectory = Program.applicationPath + "\\log\\previous";
            log.LogsToKeep = Work.config.logsToKeep;
            log.Open();
            log.Write("Version: " + Version.version);

            // A collection cut short is finished before any new task is taken.
            Task task = ReadState();
            if (task != null)
            {
                log.Write("Resuming collection " + task.name + " (" + task.id + ") from state.");
                RunCollection(task);
            }

            log.Write("Entering main loop...");
            while (running)
            {
                try
                {
                    // Null means nothing is queued, and the loop then sleeps one second.
                    task = TaskManager.GetNextTask("collection", "collectionrunner");
                    if (task != null)
                    {
                        RunCollection(task);
                        // Skips the sleep, so queued tasks run back to back.
                        continue;
                    }
                }
                catch (ThreadAbortException) { throw; }
                catch (Exception e)
                {
                    // Any other error is logged, and polling goes on after the sleep.
                    log.Write(e.ToString());
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs one collection, uploads task.resultFile, sets the final status (Done, Failed: msg or
        /// Canceled) and sends the scan's admin messages.
        /// </summary>
        public void RunCollection(Task task)
        {
            // Lets the static helpers write to this thread's log.
            task.parentThread = this;
            collectionCanceled = false;
            collectionTimedOut = false;
            // Resetting this makes the "Running" status below also send stats.
            lastStats = DateTime.MinValue;
            log.Write("Starting collection " + task.name + " (" + task.id + ") for site '" + task.siteName + "'...");
            ChangeStatusAndStats(task, "Running");
            try
            {
                // Names match in any case, so "NDCScan" selects the network collection.
                switch (task.name.ToLower())
                {
                    case "ndcscan":
                        NdfCollection.Run(task, this, "network");
                        break;
                    case "hdcscan":
                        NdfCollection.Run(task, this, "hipaa");
                        break;
                    case "pciscan":
                        NdfCollection.Run(task, this, "pci");
                        break;
                    case "sqlscan":
                        SqlCollection.Run(task, this);
                        break;
                    case "pushscan":
                        PushScanCollection.Run(task, this);
                        break;
                    case "rdcscan":
                        RdcCollection.Run(task, this);
                        break;
                    case "ndpush":
                        // An empty type parameter falls back to "pushcdf".
                        WmiDispatcherCollection.Run(task, this, task.GetParameter("type") == "" ? "pushcdf" : task.GetParameter("type"));
                        break;
                    default:
                        // An unknown name ends as "Failed: No collection for ...".
                        task.errMsg = "No collection for " + task.name + " on this appliance.";
                        break;
                }
            }
            catch (ThreadAbortException) { throw; }
            catch (Exception e)
            {
                log.Write(e.ToString());
                task.errMsg = e.Message;
            }

            // failed-results.txt is looked for next to the result file. With no result file there
            // is nothing to check.
            string failedFile = task.resultFile == "" ? "" : Path.Combine(Local(DirOf(task.resultFile)), "failed-results.txt");
            // Read only when the collection left no errMsg. For example, a file holding "Access
            // denied" becomes the error.
            if (task.errMsg == "" && task.resultFile != "" && File.Exists(failedFile))
            {
                task.errMsg = File.ReadAllText(failedFile).Trim();
            }

            // Stays "No result file." when the file is missing. An empty string from UploadData
            // counts as success, because only an empty error gives Done.
            string uploadError = "No result file.";
            if (task.resultFile != "" && File.Exists(Local(task.resultFile)))
            {
                uploadError = CommandRunnerThread.UploadData(File.ReadAllBytes(Local(task.resultFile)), task.id, log);
            }

            string status = "Done";
            // Order of precedence: cancel plus timeout gives "Failed: Scan timed out.", and a
            // cancel alone gives "Canceled". Otherwise errMsg wins over the upload error, and both
            // empty give "Done".
            string error = collectionCanceled ? (collectionTimedOut ? "Scan timed out." : "Scan was canceled.") : (task.errMsg != "" ? task.errMsg : uploadError);
            if (collectionCanceled && !collectionTimedOut)
            {
                status = "Canceled";
            }
            else if (error != "")
            {
                status = "Failed: " + error;
            }
            task.success = status == "Done";
            CommandRunnerThread.ChangeStatusWrapper(task.id, status, log);

            bool forSds = Work.IsForSdsVersion2(task);
            if (task.adminMsg != null)
            {
                AdminMessages.AdminMessageWrapper(task.adminMsg, log);
            }
            // A canceled scan is not a success, so it also gets a failure notice unless the task
            // is for a detector.
            if (task.success)
            {
                AdminMessages.ScanCompletion(task, "level 1", log, forSds);
            }
            else if (!task.forDetector)
            {
                AdminMessages.FailedScan(task, error, "level 1", log, forSds);
            }

            Audit.FinishTask(task.id.ToString());
            // Deleted whatever the outcome, so a restart does not run this task again.
            MyUtility.FileDelete(Path.Combine(Work.cwd, Local(stateFile)));
            log.Write("Collection " + task.id + " ended: " + status);
        }

        /// <summary>
        /// The backend's status of the task; the appliance stats go along at most once a minute.
        /// </summary>
        public void ChangeStatusAndStats(Task task, string status)
        {
            // The status goes out on every call, but stats at most once a minute. Calls at 0:00,
            // 0:30 and 1:05 send stats at 0:00 and 1:05.
            CommandRunnerThread.ChangeStatus(task.id, status, log);
            if (DateTime.UtcNow - lastStats > TimeSpan.FromMinutes(1))
            {
                lastStats = DateTime.UtcNow;
                Work.SendStats(Work.GetFmitNaWs(), log);
            }
        }

        /// <summary>
        /// A fresh work folder (kept when resuming), the task written to W\collection.txt and to the
        /// service's state file, and the device id to W\nda-id.txt.
        /// </summary>
        public static void StartCollectionCommonTasks(string workdir, Task task, Log log)
        {
            // When resuming, the files of the interrupted run are kept.
            if (!task.startFromState)
            {
                MyUtility.DeleteDir(workdir, 2000);
            }
            MyUtility.CreateDir(workdir, 2000);

            // One "key:value" line per entry, with site parameters prefixed "siteparam.".
            // ReadState parses this exact format back.
            List<string> lines = new List<string>();
            lines.Add("id:" + task.id);
            lines.Add("collection:" + task.name);
            lines.Add("site:" + task.siteName);
            foreach (var p in task.parameters)
            {
                lines.Add(p.Key + ":" + p.Value);
            }
            foreach (var p in task.siteParameters)
            {
                lines.Add("siteparam." + p.Key + ":" + p.Value);
            }
            File.WriteAllLines(Path.Combine(Local(workdir), "collection.txt"), lines);
            File.WriteAllText(Path.Combine(Local(workdir), "nda-id.txt"), Work.deviceId);

            string state = Path.Combine(Work.cwd, Local(stateFile));
            // When resuming, the existing state file is left as it is.
            if (!task.startFromState || !File.Exists(state))
            {
                MyUtility.CreateDir(Path.GetDirectoryName(state));
                File.WriteAllLines(state, lines);
            }
            log.Write("Work folder: " + workdir);
        }

        /// <summary>The task of state\collection.txt, marked startFromState; null without one.</summary>
        private Task ReadState()
        {
            string state = Path.Combine(Work.cwd, Local(stateFile));
            try
            {
                if (!File.Exists(state)) return null;
                Task task = new Task() { startFromState = true };
                foreach (string line in File.ReadAllLines(state))
                {
                    int colon = line.IndexOf(':');
                    // Skips lines with no colon or an empty key. The split is at the first colon,
                    // so values may contain colons.
                    if (colon < 1) continue;
                    string key = line.Substring(0, colon);
                    string value = line.Substring(colon + 1);
                    // A non-numeric id throws and lands in the catch. In the siteparam branch,
                    // Substring(10) removes the 10-character "siteparam." prefix.
                    if (key == "id") task.id = int.Parse(value);
                    else if (key == "collection") task.name = value;
                    else if (key == "site") task.siteName = value;
                    else if (key.StartsWith("siteparam.")) task.siteParameters[key.Substring(10)] = value;
                    else task.parameters[key] = value;
                }
                // A file without both an id and a name falls through and is deleted below.
                if (task.id != -1 && task.name != "") return task;
            }
            catch (Exception e)
            {
                log.Write("State file unreadable: " + e.Message);
            }
            // Bad or incomplete state is removed so that it is not retried at every start.
            MyUtility.FileDelete(state);
            return null;
        }

        /// <summary>Hours, minutes and seconds, e.g. 01:02:03.</summary>
        public static string GetElapsedTime(Stopwatch sw)
        {
            TimeSpan t = sw.Elapsed;
            // TotalHours is cast instead of taking Hours, so runs over a day show 26:00:05 rather
            // than wrapping back to 02.
            return string.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
        }

        /// <summary>
        /// The result file into the site's scans\current (under the repository lock), when the task
        /// has a site and a result.
        /// </summary>
        public static void SaveForSite(Task task, string workdir, Log log)
        {
            try
            {
                // Requires both a site name and an existing result file.
                if (task.siteName == "" || !File.Exists(Local(task.resultFile)))
                {
                    log.Write("No site or no result file, nothing saved for the site.");
                    return;
                }
                // Serializes with other code that locks the same object while writing the
                // repository.
                lock (Work.repositoryLock)
                {
                    // repositoryBase is joined with no separator, so it must already end in one.
                    string current = Work.repositoryBase + task.siteName + "\\scans\\current";
                    MyUtility.CreateDir(current, 2000);
                    MyUtility.CopyFile(task.resultFile, current + "\\" + Path.GetFileName(Local(task.resultFile)));
                    log.Write("Result saved for site " + task.siteName + ".");
                }
            }
            catch (Exception e)
            {
                log.Write(e.ToString());
            }
        }

        /// <summary>The collection's end in the audit store, with the collector's final status lines.</summary>
        public static void EndCollectionWrapperGeneric(Task task, string endStatusResults = "")
        {
            try
            {
                // Priority: canceled, then the result file's name, then "No result file.".
                string notes = collectionCanceled ? "Canceled." : (File.Exists(Local(task.resultFile)) ? "Result: " + Path.GetFileName(Local(task.resultFile)) : "No result file.");
                if (endStatusResults != "")
                {
                    notes += Environment.NewLine + endStatusResults;
                }
                Audit.UpdateTaskNotes(task.id.ToString(), notes);
                // Null when the task was not started through RunCollection, and then nothing is
                // logged.
                if (task.parentThread != null)
                {
                    task.parentThread.log.Write("Collection ended. " + notes);
                }
            }
            catch { }
        }

        /// <summary>
        /// Marks the task failed with msg, added to failed-results.txt in the work folder (after what
        /// the collection's own checks wrote there; the result zips pick it up), and records the issue.
        /// </summary>
        public static void CreateFailedResultFile(Log log, Task task, string workdir, string msg)
        {
            try
            {
                log.Write("Collection failed: " + msg);
                task.success = false;
                task.errMsg = msg;
                MyUtility.CreateDir(workdir, 2000);
                // Appended, so repeated failures build up one per line. Because errMsg is set here
                // as well, RunCollection reports the last msg rather than the whole file.
                File.AppendAllText(Path.Combine(Local(workdir), "failed-results.txt"), msg + Environment.NewLine);
                Audit.AddIssue(task.id.ToString(), task.name, msg);
            }
            catch (Exception e)
            {
                log.Write(e.ToString());
            }
        }

        /// <summary>A copy of the work folder under troubleshoot\&lt;name&gt;-&lt;id&gt;.</summary>
        public static void SaveScanForTroubleshooting(Task task, string workdir)
        {
            try
            {
                // Any earlier copy for the same name and id is deleted first.
                string dst = Path.Combine(Work.cwd, "troubleshoot", task.name + "-" + task.id);
                MyUtility.DeleteDir(dst, 2000);
                MyUtility.CopyDirectory(workdir, dst);
            }
            catch { }
        }

        /// <summary>The task's Flags parameter split on |; empty pieces are dropped.</summary>
        public static List<string> GetFlagListFromTask(Task task)
        {
            // "a||b|" gives ["a", "b"]. An empty parameter gives an empty list.
            return task.GetParameter("Flags").Split('|').Where(f => f != "").ToList();
        }

        private static string Local(string path)
        {
            // Turns backslashes into the platform's separator. On Windows nothing changes.
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string DirOf(string file)
        {
            return Path.GetDirectoryName(Local(file));
        }
    }
}
