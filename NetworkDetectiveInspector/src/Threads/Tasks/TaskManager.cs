/*
 * Holds the queue of work items received from the backend and hands them out to worker threads.
 * Task is the work item: command-line style parameters, site parameters, routing flags and result
 * fields, with a Clone that gives each copy its own parameter dictionaries. TaskManager keeps
 * pending tasks in a SortedDictionary keyed by id, and each TaskManager method that reads or
 * changes it or requestedTaskIds locks on that dictionary. AddTask stores a clone and records the
 * id so that repeats are ignored. GetNextTask removes a matching task and returns a clone, so the
 * queue and the worker never share one object.
 */
using System;
using System.Collections.Generic;
using Utility;

namespace NetworkDetectiveInspector.Threads.Tasks
{
    public class Task : ICloneable
    {
        /// <summary>
        /// Copies the value fields and rebuilds both parameter dictionaries entry by entry, so
        /// editing the clone's parameters leaves the original untouched; parentThread is copied as
        /// a reference, so both copies point at the same runner thread object.
        /// </summary>
        object ICloneable.Clone()
        {
            Task t = new Task();

            t.id = this.id;
            t.name = this.name;
            t.success = this.success;
            t.errMsg = this.errMsg;
            t.resultFile = this.resultFile;
            t.resultFileForConnector = this.resultFileForConnector;
            t.startFromState = this.startFromState;
            t.parentThread = this.parentThread;
            t.siteName = this.siteName;
            t.forDetector = this.forDetector;
            t.forSds = this.forSds;
            t.forPrescan = this.forPrescan;
            t.detectorLevel = this.detectorLevel;
            t.forItGlue = this.forItGlue;
            t.scanTimeoutEnabled = this.scanTimeoutEnabled;

            t.parameters = new Dictionary<string, string>();
            foreach (var p in this.parameters)
            {
                t.parameters.Add(p.Key, p.Value);
            }
            t.siteParameters = new Dictionary<string, string>();
            foreach (var p in this.siteParameters)
            {
                t.siteParameters.Add(p.Key, p.Value);
            }
            if (this.adminMsg != null)
            {
                t.adminMsg = new AdminMsg();
            }

            return t;
        }

        /// <summary>
        /// Matches pname with the dictionary's default case-sensitive comparer, so "flags" does not
        /// find "Flags"; returns an empty string when the key is missing or the lookup throws, as
        /// it does for a null pname.
        /// </summary>
        public string GetParameter(string pname)
        {
            try
            {
                if (parameters.ContainsKey(pname))
                {
                    return parameters[pname];
                }
            }
            catch { }
            return "";
        }

        //parameters represent command line args passed to utilities (flags="-x|-y")
        public Dictionary<string, string> parameters = new Dictionary<string,string>();

        //site parameters represent agent server flow name/value params
        public Dictionary<string, string> siteParameters = new Dictionary<string, string>();

        public int id = -1;
        public string name = "";

        public bool success = false;
        public string errMsg = "";
        public string resultFile = "";
        public string resultFileForConnector = "";
        public bool startFromState = false;
        public string siteName = "";

        public AdminMsg adminMsg = null;

        public bool forSds = false;
        public bool forPrescan = false;
        public bool forDetector = false;
        public int detectorLevel = -1;
        public bool forItGlue = false;
        public bool scanTimeoutEnabled = false;
        
        public NetworkDetectiveInspector.Threads.CollectionRunner.CollectionRunnerThread parentThread = null;

        /// <summary>
        /// Splits the Flags parameter on '|' and returns what MyUtility.ArgGetString gives for
        /// -jobkey with an empty default; a blank Flags gives an empty string without parsing.
        /// </summary>
        public string JobKey
        {
            get 
            {
                var jobKey = "";
                var flags = GetParameter("Flags");
                if (!string.IsNullOrWhiteSpace(flags))
                {
                    var args = flags.Split('|');
                    jobKey = MyUtility.ArgGetString(args, "-jobkey", "");
                }
                return jobKey;
            }
        }

        /// <summary>
        /// A plain substring test on the raw Flags text, so it also matches when -uploadtoreporter
        /// appears inside a longer flag or value; a missing Flags parameter gives false.
        /// </summary>
        public bool IsUploadToReporterSet()
        {
            try
            {
                var flags = GetParameter("Flags");
                if (flags.Contains("-uploadtoreporter"))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }

    public static class TaskManager
    {
        /// <summary>
        /// Created by the first WriteLog call and also written by GetNextTask.
        /// </summary>
        static Log log = null;
        /// <summary>
        /// Iterates in ascending id order, and it is also the lock object for requestedTaskIds and
        /// collectionNames.
        /// </summary>
        public static SortedDictionary<int, Task> tasks = new SortedDictionary<int, Task>();
        static List<string> hideParams = new List<string>();
        public static List<string> collectionNames = new List<string>();

        /// <summary>
        /// Case-insensitive; GetCommands in the tasks thread lets these opcodes keep their own task
        /// name instead of renaming them to cmd.
        /// </summary>
        public static HashSet<string> MonitorTaskNames { get; private set; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
        { 
            "cmoscan"
        };

        /// <summary>
        /// Ids accepted by AddTask, oldest first; it is trimmed only inside WasAlreadyRequested, so
        /// it can grow past 500 between checks.
        /// </summary>
        public static List<int> requestedTaskIds = new List<int>();

        /// <summary>
        /// The log is opened on the first call and reused afterwards. Masking compares the
        /// lowercased key exactly, so only keys named password or pwd, in any case, are hidden.
        /// </summary>
        public static void WriteLog()
        {
            if (log == null)
            {
                log = new Log(Program.applicationPath + "\\log", "taskmanager.dbg");
                log.PreviousDirectory = Program.applicationPath + "\\log\\previous";
                log.LogsToKeep = Work.config.logsToKeep;
                log.Open();
                log.Write("Version: " + Version.version);
            }
            lock (TaskManager.tasks)
            {
                if (hideParams.Count == 0)
                {
                    hideParams.Add("password");
                    hideParams.Add("pwd");
                }
                // An empty queue returns here without writing a Tasks header.
                if (tasks.Count == 0) return;
                log.Write("Tasks: ");
                int count = 0;
                foreach (var cmdSet in TaskManager.tasks)
                {
                    count++;
                    log.Write("  ID: " + cmdSet.Value.id.ToString());
                    log.Write("    Name: " + cmdSet.Value.name);
                    log.Write("    Site:" + cmdSet.Value.siteName);
                    if (!string.IsNullOrEmpty(cmdSet.Value.siteName) && cmdSet.Value.siteParameters != null && cmdSet.Value.siteParameters.Count > 0)
                    {
                        log.Write("  Site Params:");
                        foreach (var p in cmdSet.Value.siteParameters)
                        {
                            if (hideParams.Contains(p.Key.ToLower()))
                                log.Write("        " + p.Key + ": ************");
                            else
                                log.Write("        " + p.Key + ": " + p.Value);
                        }
                    }
                    log.Write("    Cmd Params:");
                    foreach (var p in cmdSet.Value.parameters)
                    {
                        if (hideParams.Contains(p.Key.ToLower()))
                            log.Write("        " + p.Key + ": ************");
                        else
                            log.Write("        " + p.Key + ": " + p.Value);
                    }
                }
                if (count == 0)
                {
                    log.Write("  <none>");
                }
            }
        }

        /// <summary>
        /// At 500 IDs, the 100 oldest are dropped, so the most recent 400 are remembered.
        /// </summary>
        public static bool WasAlreadyRequested(int id)
        {
            // Trimming runs before the lookup. With 500 ids stored, the first 100 entries are
            // removed and 400 remain; any id among those dropped now reports false and can be
            // queued again.
            lock (TaskManager.tasks)
            {
                if (requestedTaskIds.Count >= 500)
                {
                    requestedTaskIds.RemoveRange(0, 100);
                }
                return requestedTaskIds.Contains(id);
            }
        }

        /// <summary>
        /// Rejects id -1 and empty names, and returns false when the id is already queued or any
        /// step throws. On success the clone, not the caller's object, is audited, queued and
        /// recorded, so the caller can keep changing its own task.
        /// </summary>
        public static bool AddTask(Task task)
        {
            if (task.id == -1 || string.IsNullOrEmpty(task.name)) return false;
            lock (TaskManager.tasks)
            {
                try
                {
                    if (!tasks.ContainsKey(task.id))
                    {
                        var t = TaskManager.CloneTask(task);
                        Audit.AddTask(t);
                        tasks.Add(t.id, t);

                        requestedTaskIds.Add(t.id);

                        return true;
                    }
                } catch {}
            }
            return false;
        }

        /// <summary>
        /// Returns null instead of throwing when cloning fails, for example for a null task.
        /// </summary>
        public static Task CloneTask(Task task)
        {
            try
            {
                return (Task)((ICloneable)task).Clone();
            } catch { }
            return null;
        }

        /// <summary>
        /// Scans pending tasks in ascending id order and takes the first whose name equals
        /// taskName, ignoring case; a request for "collection" also takes the first task listed in
        /// collectionNames. The match is removed before its clone is returned, so no other thread
        /// can receive it, and the immediate return means the enumeration does not continue after
        /// the removal. Example: with {3: cmd, 7: ndcscan}, GetNextTask("collection") skips 3 and
        /// returns a clone of 7; it returns null when nothing matches.
        /// </summary>
        public static Task GetNextTask(string taskName, string threadId)
        {
            lock (TaskManager.tasks)
            {
                BuildCollectionNames();
                foreach (var cmdSet in TaskManager.tasks)
                {
                    if (cmdSet.Value.name.ToLower() == taskName.ToLower())
                    {
                        var opcode = "";
                        if (cmdSet.Value.parameters.ContainsKey("opcode"))
                        {
                            opcode = cmdSet.Value.parameters["opcode"];
                        }

                        // Needs log, which only WriteLog creates, so WriteLog must have run before
                        // any task is handed out.
                        log.Write("Giving command " + opcode + " (" + cmdSet.Value.id.ToString() + ") to thread " + threadId + ".");

                        // rather then just return the cmdSet.Value, we now return a clone to a new object
                        // so that the thread can have full ownership over the cmd set.
                        tasks.Remove(cmdSet.Value.id);
                        return CloneTask(cmdSet.Value);
                    }
                    else
                    {
                        if (taskName.ToLower() == "collection" && collectionNames.Contains(cmdSet.Value.name.ToLower()))
                        {
                            tasks.Remove(cmdSet.Value.id);
                            return CloneTask(cmdSet.Value);
                        }
                    }
                }
            }
            return null;
        }

        public static void RemoveTask(int taskId)
        {
            lock (TaskManager.tasks)
            {
                try
                {
                    if (tasks.ContainsKey(taskId))
                        tasks.Remove(taskId);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Fills the list only once; its caller holds the tasks lock, so two threads cannot fill it
        /// at the same time.
        /// </summary>
        private static void BuildCollectionNames()
        {
            if (collectionNames.Count > 0) return;
            collectionNames.Add("ndcscan");
            collectionNames.Add("hdcscan");
            collectionNames.Add("pciscan");
            collectionNames.Add("openvasscan");
            collectionNames.Add("ndpush");
            collectionNames.Add("sqlscan");
            collectionNames.Add("pushscan");
            collectionNames.Add("rdcscan");
            collectionNames.Add("exchangescan");
            collectionNames.Add("mscloudscan");
            collectionNames.Add("awscloudscan");
        }
    }
}
