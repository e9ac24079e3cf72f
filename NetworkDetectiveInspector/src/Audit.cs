/*
 * Keeps a SQLite audit log for the service: rows for tasks, issues, report, alert and export runs,
 * admin messages, device properties, and a cache of downloaded scan files. Init must run first. It
 * opens the static auditdb connection, brings the schema up to date through UpdateDatabase and
 * logs a startup task. The Start, Finish and Update methods insert a row keyed by a request id,
 * then find that row again by req_id, taking the last id returned, to stamp utc_completed or
 * replace notes. Each insert first prunes rows older than 90 days from its table. The file_cache
 * methods decide which remote scan files still need downloading, record the ones fetched, and
 * delete local files whose cache rows no longer match a connector's current listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NetworkDetectiveHelper;
using System.Data.SQLite;
using System.IO;
using System.Data;
using ReportScansResolver.Model;
using NetworkDetectiveInspector.Threads.Reporter;
using Utility;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// A static-only class: the shared connection and the two parameter filters below are its only
    /// state, so every caller in the process writes to the same audit.s3db.
    /// </summary>
    public class Audit
    {
        /// <summary>
        /// One lock serialises the inserts, the updates and the schema work on the shared static
        /// connection. CleanupTable and ClearFileCache take none of their own; the file-cache reads
        /// and CleanLocalCacheForConnectors run without it.
        /// </summary>
        private static object auditLock = new object();
        /// <summary>
        /// Null until Init opens it. Every method uses it, so calls made before Init fail: silently
        /// inside the try blocks, and as an exception to the caller in the methods that have none.
        /// </summary>
        private static SQLiteHelper.SQLiteDatabase auditdb = null;
        /// <summary>
        /// Parameter keys that AddTask leaves out entirely when it flattens taskParams into the
        /// params column.
        /// </summary>
        private static List<string> ignoreParams = new List<string>() {"ScanId", "RobotName"};
        /// <summary>
        /// Parameter keys whose value AddTask replaces with a fixed mask, so the real value never
        /// reaches the params column.
        /// </summary>
        private static List<string> blankParams = new List<string>() {"Password"};

        /// <summary>
        /// Initialize audit database
        /// </summary>
        public static void Init()
        {
            lock (auditLock)
            {
                // Any failure here is swallowed and leaves auditdb unchanged (null on a first
                // call), so the schema update and the startup row below then fail silently as
                // well.
                try
                {
                    // A relative path, so the file is created and opened in the process's current
                    // working directory.
                    string dbname = "audit.s3db";
                    if (!File.Exists(dbname))
                    {
                        // Creates an empty database file, then waits two seconds before opening
                        // it.
                        SQLiteConnection.CreateFile(dbname);
                        System.Threading.Thread.Sleep(2000);
                    }
                    auditdb = new SQLiteHelper.SQLiteDatabase("Data Source=" + dbname + ";" + Work.extraDbParamsNoPwd);
                    auditdb.Open();
                }
                catch { }
            }
            // Called after the lock is released; UpdateDatabase takes the same lock itself.
            UpdateDatabase();

            // audit startup
            Dictionary<string, string> p = new Dictionary<string, string>();
            // The startup row records the running version. This AddTask overload marks the row
            // received and completed at the same instant.
            p.Add("Version", Version.version);
            AddTask("Service started", p);

        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal: it's becomes it''s.
        /// Null becomes an empty literal, so a null id is matched against the empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs the one-off migrations against the existing file, then hands the full
        /// table-to-columns map to the helper's own UpdateDatabase. Everything sits in one try, so
        /// a failure at any step skips the remaining steps and the final schema call.
        /// </summary>
        public static void UpdateDatabase()
        {
            lock (auditLock)
            {
                try
                {
                    // The target schema maps each table name to its columns and SQL types.
                    // file_cache and device declare no id column, which is why
                    // CleanLocalCacheForConnectors works with rowid.
                    Dictionary<string, Dictionary<string, string>> cols = new Dictionary<string, Dictionary<string, string>>();

                    string tname = "tasks";
                    cols.Add(tname, new Dictionary<string, string>());
                    cols[tname].Add("id", "INTEGER PRIMARY KEY NOT NULL");
                    cols[tname].Add("req_id", "INTEGER");
                    cols[tname].Add("name", "TEXT");
                    cols[tname].Add("params", "TEXT");
                    cols[tname].Add("utc_received", "TEXT");
                    cols[tname].Add("utc_completed", "TEXT");
                    cols[tname].Add("notes", "TEXT");

                    tname = "reporter";
                    cols.Add(tname, new Dictionary<string, string>());
                    cols[tname].Add("id", "INTEGER PRIMARY KEY NOT NULL");
                    cols[tname].Add("req_id", "INTEGER");
                    cols[tname].Add("utc_received", "TEXT");
                    cols[tname].Add("utc_completed", "TEXT");
                    cols[tname].Add("notes", "TEXT");
                    cols[tname].Add("site_name", "TEXT");
                    cols[tname].Add("task_label", "TEXT");

                    tname = "alerter";
                    cols.Add(tname, new Dictionary<string, string>());
                    cols[tname].Add("id", "INTEGER PRIMARY KEY NOT NULL");
                    cols[tname].Add("req_id", "INTEGER");
                    cols[tname].Add("utc_received", "TEXT");
                    cols[tname].Add("utc_completed", "TEXT");
                    cols[tname].Add("notes", "TEXT");
                    cols[tname].Add("site_name", "TEXT");

                    tname = "issues";
                    cols.Add(tname, new Dictionary<string, string>());
                    cols[tname].Add("id", "INTEGER PRIMARY KEY NOT NULL");
                    cols[tname].Add("req_id", "INTEGER");
                    cols[tname].Add("utc_date", "TEXT");
                    cols[tname].Add("category", "TEXT");
                    cols[tname].Add("notes", "TEXT");

                    tname = "admin_msg";
                    cols.Add(tname, new Dictionary<string, string>());
                    cols[tname].Add("id", "INTEGER PRIMARY KEY NOT NULL");
                    cols[tname].Add("req_id", "INTEGER");
                    cols[tname].Add("utc_date", "TEXT");
                    cols[tname].Add("src", "TEXT");
                    cols[tname].Add("msg", "TEXT");
                    cols[tname].Add("details", "TEXT");
                    cols[tname].Add("transfer", "TEXT");

                    tname = "device";
                    cols.Add(tname, new Dictionary<string, string>());
                    cols[tname].Add("property", "TEXT");
                    cols[tname].Add("value", "TEXT");

                    tname = "exporter";
                    cols.Add(tname, new Dictionary<string, string>());
                    cols[tname].Add("id", "INTEGER PRIMARY KEY NOT NULL");
                    cols[tname].Add("req_id", "INTEGER");
                    cols[tname].Add("utc_received", "TEXT");
                    cols[tname].Add("utc_completed", "TEXT");
                    cols[tname].Add("notes", "TEXT");
                    cols[tname].Add("site_name", "TEXT");

                    tname = "file_cache";
                    cols.Add(tname, new Dictionary<string, string>());
                    cols[tname].Add("filename", "TEXT");
                    cols[tname].Add("utc", "TEXT");
                    cols[tname].Add("label", "TEXT");
                    cols[tname].Add("site_name", "TEXT");
                    cols[tname].Add("account_id", "TEXT");
                    cols[tname].Add("connector_id", "TEXT");

                    // Set by any drop or ALTER, so VACUUM runs once at the end rather than after
                    // each change.
                    bool vacuumAfter = false;
                    int recordsAffected = 0;

                    List<string> tableNames = new List<string>();
                    // Lists tables that still have a utc_date column. The current reporter and
                    // alerter maps use utc_received instead, so finding them in this list marks
                    // the older layout.
                    auditdb.GetTableNamesWithColumnName(ref tableNames, "utc_date");

                    // drop reporter and alerter tables because of old schema
                    if (tableNames.Contains("reporter"))
                    {
                        string ret = auditdb.ExecuteNonQuery("drop table reporter", ref recordsAffected);
                        vacuumAfter = true;
                    }
                    if (tableNames.Contains("alerter"))
                    {
                        string ret = auditdb.ExecuteNonQuery("drop table alerter", ref recordsAffected);
                        vacuumAfter = true;

                    }

                    // 2017-09-20 drop admin_msg if missing transfer column
                    List<string> cnames = auditdb.GetColumnNamesForTable("admin_msg");
                    // A table without the transfer column is dropped rather than altered, so the
                    // admin messages already stored in it are lost.
                    if (!cnames.Contains("transfer"))
                    {
                        string ret = auditdb.ExecuteNonQuery("drop table admin_msg", ref recordsAffected);
                        vacuumAfter = true;
                    }

                    // 2018-04-30 add site_name to reporter, alerter
                    tableNames = new List<string>();
                    // Each probe re-fetches the table list, because the steps before it may have
                    // changed which tables exist.
                    auditdb.GetTableNamesWithColumnName(ref tableNames, "site_name");
                    if (!tableNames.Contains("reporter"))
                    {
                        string ret = auditdb.ExecuteNonQuery("ALTER TABLE reporter ADD COLUMN site_name TEXT;", ref recordsAffected);
                        vacuumAfter = true;

                    }
                    if (!tableNames.Contains("alerter"))
                    {
                        string ret = auditdb.ExecuteNonQuery("ALTER TABLE alerter ADD COLUMN site_name TEXT;", ref recordsAffected);
                        vacuumAfter = true;
                    }

                    // 2018-08-10 add task_label to reporter
                    tableNames = new List<string>();
                    auditdb.GetTableNamesWithColumnName(ref tableNames, "task_label");
                    if (!tableNames.Contains("reporter"))
                    {
                        string ret = auditdb.ExecuteNonQuery("ALTER TABLE reporter ADD COLUMN task_label TEXT;", ref recordsAffected);
                        vacuumAfter = true;
                    }

                    // 2019-03-13 add label, site_name, account_id to file_cache
                    tableNames = new List<string>();
                    // Repeats the site_name probe, this time for file_cache. When file_cache lacks
                    // site_name, label, site_name and account_id are added together, so the three
                    // are treated as one set.
                    auditdb.GetTableNamesWithColumnName(ref tableNames, "site_name");
                    if (!tableNames.Contains("file_cache"))
                    {
                        string ret = auditdb.ExecuteNonQuery("ALTER TABLE file_cache ADD COLUMN label TEXT;", ref recordsAffected);
                        ret = auditdb.ExecuteNonQuery("ALTER TABLE file_cache ADD COLUMN site_name TEXT;", ref recordsAffected);
                        ret = auditdb.ExecuteNonQuery("ALTER TABLE file_cache ADD COLUMN account_id TEXT;", ref recordsAffected);
                        vacuumAfter = true;
                    }

                    // 2021-12-10
                    tableNames = new List<string>();
                    auditdb.GetTableNamesWithColumnName(ref tableNames, "connector_id");
                    if (!tableNames.Contains("file_cache"))
                    {
                        string ret = auditdb.ExecuteNonQuery("ALTER TABLE file_cache ADD COLUMN connector_id TEXT;", ref recordsAffected);
                        vacuumAfter = true;
                        // Adding connector_id also empties file_cache. Older rows would have no
                        // connector_id and could never match UpsertFileCache's lookup, which
                        // includes connector_id. ClearFileCache runs here inside auditLock.
                        ClearFileCache();
                    }

                    if (vacuumAfter)
                    {
                        // One VACUUM, run after any of the changes above.
                        string ret = auditdb.ExecuteNonQuery("VACUUM", ref recordsAffected);
                    }

                    // The column map is applied only after the migrations, so the helper sees the
                    // tables as they are after the drops and added columns.
                    auditdb.UpdateDatabase(cols);
                }
                catch { }
            }
        }

        /// <summary>
        /// Add an item to the task table with current utc_received and utc_completed
        /// </summary>
        /// <param name="task"></param>
        public static void AddTask(string task)
        {
            // req_id is empty and oneDate is true, so utc_received and utc_completed get the same
            // timestamp; this suits events that are finished when they are logged.
            AddTask("", task, null, true);
        }

        /// <summary>
        /// Add an item to the task table with current utc_received and utc_completed
        /// </summary>
        /// <param name="task"></param>
        public static void AddTask(string task, Dictionary<string, string> taskParams)
        {
            // Same as the overload above, with parameters written to the params column.
            AddTask("", task, taskParams, true);
        }

        /// <summary>
        /// Add an item to the task table with current req_id and and utc_received set to current utc
        /// </summary>
        /// <param name="task"></param>
        public static void AddTask(NetworkDetectiveInspector.Threads.Tasks.Task task)
        {
            // Merges the task's parameters and site parameters into one map. Site entries get a
            // siteparam- prefix, e.g. site key Region becomes siteparam-Region, so the two sets
            // stay distinguishable in the params column.
            Dictionary<string, string> pp = new Dictionary<string, string>();
            if (task.parameters != null)
            {
                foreach (KeyValuePair<string, string> pair in task.parameters)
                {
                    pp.Add(pair.Key, pair.Value);
                }
            }

            if (task.siteParameters != null)
            {
                foreach (KeyValuePair<string, string> pair in task.siteParameters)
                {
                    pp.Add("siteparam-" + pair.Key, pair.Value);
                }
            }

            // Logged with utc_completed left empty. FinishTask stamps it later by looking up the
            // same req_id, the task id as text.
            AddTask(task.id.ToString(), task.name, pp, false);
        }

        /// <summary>
        /// Add an item to the task table given the taskParams
        /// </summary>
        /// <param name="reqId"></param>
        public static void AddTask(string reqId, string name, Dictionary<string, string> taskParams, bool oneDate)
        {
            lock (auditLock)
            {
                try
                {
                    // Prunes rows over 90 days old before inserting. Its own try keeps a cleanup
                    // failure from blocking the insert.
                    CleanupTable("tasks", "utc_received");
                }
                catch { }

                try
                {
                    // string of params
                    string paramString = "";
                    // Builds key->value pairs joined by ||| in dictionary enumeration order.
                    // Example: Host srv1, Password p, ScanId 7 gives
                    // Host->srv1|||Password->xxxxxxxx, with ScanId skipped. Null or empty
                    // taskParams leaves params as an empty string.
                    if (taskParams != null && taskParams.Count > 0)
                    {
                        List<string> paramList = new List<string>();
                        foreach (KeyValuePair<string, string> pair in taskParams)
                        {
                            if (ignoreParams.Contains(pair.Key))
                            {
                                continue;
                            }
                            else if (blankParams.Contains(pair.Key))
                            {
                                paramList.Add(pair.Key + "->xxxxxxxx");
                            }
                            else
                            {
                                paramList.Add(pair.Key + "->" + pair.Value);
                            }
                        }
                        paramString = String.Join("|||", paramList.ToArray());
                    }

                    int rowsAffected = 0;
                    Dictionary<string, string> cols = new Dictionary<string, string>();
                    cols.Add("req_id", reqId);
                    cols.Add("name", name);
                    cols.Add("params", paramString);
                    // The sortable yyyy-MM-ddTHH:mm:ss form, which SQLite's strftime in
                    // CleanupTable can parse.
                    string dstr = DateTime.UtcNow.ToString("s");
                    cols.Add("utc_received", dstr);
                    if (oneDate)
                    {
                        cols.Add("utc_completed", dstr);
                    }
                    // Any insert failure is swallowed: the audit row is lost and the caller is not
                    // told.
                    auditdb.InsertRow("tasks", cols, ref rowsAffected);
                }
                catch { }
            }
        }

        /// <summary>
        /// Stamps utc_completed on a task row found by req_id. There is no try block here, so an
        /// error, including auditdb still being null, reaches the caller, unlike the insert
        /// methods.
        /// </summary>
        public static void FinishTask(string refId)
        {
            lock (auditLock)
            {
                string query = "select id from tasks where req_id = '" + EscapeSql(refId) + "'";
                List<int> id = auditdb.GetIntList(query);
                if (id.Count > 0)
                {
                    // When several rows share the req_id, only the last id the query returns is
                    // updated. With no match, nothing happens.
                    int useId = id[id.Count - 1];
                    int cnt = 0;
                    query = "update tasks set utc_completed = '" + DateTime.UtcNow.ToString("s") + "' where id = " + useId;
                    string output = auditdb.ExecuteNonQuery(query, ref cnt);
                }
            }
        }

        /// <summary>
        /// Overwrites notes rather than appending, using the same last-matching-row rule as
        /// FinishTask.
        /// </summary>
        public static void UpdateTaskNotes(string refId, string notes)
        {
            lock (auditLock)
            {
                string query = "select id from tasks where req_id = '" + EscapeSql(refId) + "'";
                List<int> id = auditdb.GetIntList(query);
                if (id.Count > 0)
                {
                    int useId = id[id.Count - 1];
                    int cnt = 0;
                    query = "update tasks set notes = '" + EscapeSql(notes) + "' where id = " + useId;
                    string output = auditdb.ExecuteNonQuery(query, ref cnt);
                }
            }
        }


        /// <summary>
        /// Deletes rows whose date column is 90 days or more in the past, comparing Unix seconds
        /// from strftime('%s'). A NULL or unparsable date gives NULL from strftime, so those rows
        /// are kept. Callers in this class hold auditLock. tablename and dateColumn are pasted in
        /// unquoted, so they must be plain identifiers.
        /// </summary>
        public static void CleanupTable(string tablename, string dateColumn)
        {
            int recordsAffected = 0;
            string query = "delete from " + tablename + " where strftime('%s', " + dateColumn + ") <= strftime('%s', datetime('now', '-90 days'))";
            string ret = auditdb.ExecuteNonQuery(query, ref recordsAffected);
            // VACUUM rewrites the whole file, so it runs only after rows were actually deleted.
            if (recordsAffected > 0)
            {
                ret = auditdb.ExecuteNonQuery("VACUUM", ref recordsAffected);
            }
        }

        /// <summary>
        /// Same as above, with a window the caller chooses: daysBack 30 builds datetime('now', '-30
        /// days').
        /// </summary>
        public static void CleanupTable(string tablename, string dateColumn, int daysBack)
        {
            int recordsAffected = 0;
            string query = string.Format("delete from {0} where strftime('%s', {1}) <= strftime('%s', datetime('now', '-{2} days'))", tablename, dateColumn, daysBack);
            string ret = auditdb.ExecuteNonQuery(query, ref recordsAffected);
            if (recordsAffected > 0)
            {
                ret = auditdb.ExecuteNonQuery("VACUUM", ref recordsAffected);
            }
        }

        public static void AddIssue(string reqId, string category, string notes)
        {
            lock (auditLock)
            {
                try
                {
                    // Prunes issues older than 90 days by utc_date before the insert.
                    CleanupTable("issues", "utc_date");
                }
                catch { }

                try
                {
                    int rowsAffected = 0;
                    Dictionary<string, string> cols = new Dictionary<string, string>();
                    cols.Add("req_id", reqId);
                    string dstr = DateTime.UtcNow.ToString("s");
                    cols.Add("utc_date", dstr);
                    cols.Add("category", category);
                    cols.Add("notes", notes);
                    auditdb.InsertRow("issues", cols, ref rowsAffected);
                }
                catch { }
            }
        }

        /// <summary>
        /// Replaces the notes of the last issue row returned for refId. There is no try block, so
        /// errors reach the caller.
        /// </summary>
        public static void UpdateIssueNotes(string refId, string notes)
        {
            lock (auditLock)
            {
                string query = "select id from issues where req_id = '" + EscapeSql(refId) + "'";
                List<int> id = auditdb.GetIntList(query);
                if (id.Count > 0)
                {
                    int useId = id[id.Count - 1];
                    int cnt = 0;
                    query = "update issues set notes = '" + EscapeSql(notes) + "' where id = " + useId;
                    string output = auditdb.ExecuteNonQuery(query, ref cnt);
                }
            }
        }

        /// <summary>
        /// Opens a reporter row with only utc_received set. FinishReport later fills utc_completed
        /// on the row it finds by the same reqId.
        /// </summary>
        public static void StartReport(string reqId, string notes, string siteName, string taskLabel)
        {
            lock (auditLock)
            {
                try
                {
                    CleanupTable("reporter", "utc_received");
                }
                catch { }

                try
                {
                    int rowsAffected = 0;
                    Dictionary<string, string> cols = new Dictionary<string, string>();
                    cols.Add("req_id", reqId);
                    string dstr = DateTime.UtcNow.ToString("s");
                    cols.Add("utc_received", dstr);
                    cols.Add("notes", notes);
                    cols.Add("site_name", siteName);
                    cols.Add("task_label", taskLabel);
                    auditdb.InsertRow("reporter", cols, ref rowsAffected);
                }
                catch { }
            }
        }

        public static void FinishReport(string reqId,  string notes)
        {
            lock (auditLock)
            {
                try
                {
                    Dictionary<string, string> cols = new Dictionary<string, string>();

                    string query = "select id from reporter where req_id = '" + EscapeSql(reqId) + "'";
                    List<int> id = auditdb.GetIntList(query);
                    if (id.Count > 0)
                    {
                        int useId = id[id.Count - 1];
                        int cnt = 0;
                        string dstr = DateTime.UtcNow.ToString("s");
                        cols.Add("utc_completed", dstr);
                        // An empty notes string keeps whatever StartReport or UpdateReportNotes
                        // stored; any other value replaces it.
                        if (notes != "")
                        {
                            cols.Add("notes", notes);
                        }

                        // Unlike FinishTask, this goes through UpdateRows with a column map inside
                        // a try, so failures are swallowed.
                        string output = auditdb.UpdateRows("reporter", cols, "id = " + useId, ref cnt);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Overwrites notes on the last reporter row returned for refId. There is no try block, so
        /// errors reach the caller.
        /// </summary>
        public static void UpdateReportNotes(string refId, string notes)
        {
            lock (auditLock)
            {
                string query = "select id from reporter where req_id = '" + EscapeSql(refId) + "'";
                List<int> id = auditdb.GetIntList(query);
                if (id.Count > 0)
                {
                    int useId = id[id.Count - 1];
                    int cnt = 0;
                    query = "update reporter set notes = '" + EscapeSql(notes) + "' where id = " + useId;
                    string output = auditdb.ExecuteNonQuery(query, ref cnt);
                }
            }
        }

        /// <summary>
        /// Same flow as StartReport for the alerter table, without a task label.
        /// </summary>
        public static void StartAlert(string reqId, string notes, string siteName)
        {
            lock (auditLock)
            {
                try
                {
                    CleanupTable("alerter", "utc_received");
                }
                catch { }

                try
                {
                    int rowsAffected = 0;
                    Dictionary<string, string> cols = new Dictionary<string, string>();
                    cols.Add("req_id", reqId);
                    string dstr = DateTime.UtcNow.ToString("s");
                    cols.Add("utc_received", dstr);
                    cols.Add("notes", notes);
                    cols.Add("site_name", siteName);
                    auditdb.InsertRow("alerter", cols, ref rowsAffected);
                }
                catch { }
            }
        }

        /// <summary>
        /// Mirrors FinishReport: stamps utc_completed, and notes too when they are not empty, on
        /// the last alerter row for reqId.
        /// </summary>
        public static void FinishAlert(string reqId, string notes)
        {
            lock (auditLock)
            {
                try
                {
                    Dictionary<string, string> cols = new Dictionary<string, string>();

                    string query = "select id from alerter where req_id = '" + EscapeSql(reqId) + "'";
                    List<int> id = auditdb.GetIntList(query);
                    if (id.Count > 0)
                    {
                        int useId = id[id.Count - 1];
                        int cnt = 0;
                        string dstr = DateTime.UtcNow.ToString("s");
                        cols.Add("utc_completed", dstr);
                        if (notes != "")
                        {
                            cols.Add("notes", notes);
                        }

                        string output = auditdb.UpdateRows("alerter", cols, "id = " + useId, ref cnt);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Overwrites alerter notes on the last matching row. Errors reach the caller.
        /// </summary>
        public static void UpdateAlertNotes(string refId, string notes)
        {
            lock (auditLock)
            {
                string query = "select id from alerter where req_id = '" + EscapeSql(refId) + "'";
                List<int> id = auditdb.GetIntList(query);
                if (id.Count > 0)
                {
                    int useId = id[id.Count - 1];
                    int cnt = 0;
                    query = "update alerter set notes = '" + EscapeSql(notes) + "' where id = " + useId;
                    string output = auditdb.ExecuteNonQuery(query, ref cnt);
                }
            }
        }

        /// <summary>
        /// The transfer column is not set here; UpdateAdminMsg fills it, or any other column,
        /// later.
        /// </summary>
        public static void AddAdminMsg(AdminMsg adminMsg)
        {
            lock (auditLock)
            {
                try
                {
                    CleanupTable("admin_msg", "utc_date");
                }
                catch { }

                try
                {
                    int rowsAffected = 0;
                    Dictionary<string, string> cols = new Dictionary<string, string>();
                    // adminMsg.taskId becomes req_id, the key UpdateAdminMsg searches by.
                    cols.Add("req_id", adminMsg.taskId);
                    string dstr = DateTime.UtcNow.ToString("s");
                    cols.Add("utc_date", dstr);
                    cols.Add("src", adminMsg.src);
                    cols.Add("msg", adminMsg.msg);
                    cols.Add("details", adminMsg.details);
                    auditdb.InsertRow("admin_msg", cols, ref rowsAffected);
                }
                catch { }
            }
        }

        /// <summary>
        /// Update the admin message for a given taskid. Note there may be only one because taskIds are not reused.
        /// </summary>
        /// <param name="refId"></param>
        /// <param name="column"></param>
        /// <param name="value"></param>
        public static void UpdateAdminMsg(string refId, string column, string value)
        {
            lock (auditLock)
            {
                string query = "select id from admin_msg where req_id = '" + EscapeSql(refId) + "'";
                List<int> id = auditdb.GetIntList(query);
                if (id.Count > 0)
                {
                    int useId = id[id.Count - 1];
                    int cnt = 0;
                    // column is inserted as-is, so it must be an existing admin_msg column name
                    // such as transfer; only the value is escaped.
                    query = string.Format("update admin_msg set {0} = '{1}' where id = {2}", column, EscapeSql(value), useId);
                    string output = auditdb.ExecuteNonQuery(query, ref cnt);
                }
            }
        }

        /// <summary>
        /// Key-value store keyed on property: it counts first, then updates or inserts. Holding
        /// auditLock across both steps keeps two locked callers from inserting the same property
        /// twice.
        /// </summary>
        public static void UpsertDeviceData(string property, string value)
        {
            lock (auditLock)
            {
                try
                {
                    int count = 0;
                    auditdb.GetCountFromTable("device", "property = '" + EscapeSql(property) + "'", ref count);
                    if (count > 0)
                    {
                        // update
                        int rowsAffected = 0;
                        string query = "update device set value = '" + EscapeSql(value) + "' where property = '" + EscapeSql(property) + "'";
                        string output = auditdb.ExecuteNonQuery(query, ref rowsAffected);
                    }
                    else
                    {
                        // insert
                        int rowsAffected = 0;
                        Dictionary<string, string> cols = new Dictionary<string, string>();
                        cols.Add("property", property);
                        cols.Add("value", value);
                        auditdb.InsertRow("device", cols, ref rowsAffected);
                    }
                }
                catch { }
            }
        }

        public static void Id2File(string id, string filename)
        {
            try
            {
                // Task names that mark a collection scan. Any other task name produces only a
                // console message and no file.
                List<string> collectionNames = new List<string> { "ndcscan", "openvasscan", "hdcscan", "pushscan", "sqlscan", "pciscan", "ndpush" };

                // Init opens the database if needed, but on every call it also reruns the
                // migrations and logs another Service started row.
                Init();
                DataTable dt = new DataTable();
                auditdb.GetDataTable("select name, params from tasks where req_id = '" + EscapeSql(id) + "'", ref dt);
                if (dt.Rows.Count > 0)
                {
                    // Only the first matching row is used. With no row, nothing is written and
                    // nothing is reported.
                    DataRow dr = dt.Rows[0];
                    string name = SqliteHelper.GetStringFromDataRow(dr, "name", true);
                    if (!collectionNames.Contains(name))
                    {
                        Console.WriteLine("The given ID is not for a collection scan. No ouput file generated.");
                        return;
                    }
                    string strparams = SqliteHelper.GetStringFromDataRow(dr, "params", true);
                    List<string> lines = new List<string>();
                    lines.Add("id:" + id);
                    lines.Add("collection:" + name);
                    // Turns the stored key->value separators into key:value but keeps the |||
                    // joins, so all parameters land on one line: Host->a|||Port->1 becomes
                    // Host:a|||Port:1.
                    strparams = strparams.Replace("->", ":");
                    lines.Add(strparams);
                    // The output has three lines: id, collection name and parameters. Any error,
                    // such as a path that cannot be written, is swallowed.
                    File.WriteAllLines(filename, lines.ToArray());
                }
            }
            catch { }
        }

        public static void StartExport(string reqId, string notes, string siteName)
        {
            lock (auditLock)
            {
                try
                {
                    // Prunes exporter rows older than 90 days by utc_received before inserting.
                    CleanupTable("exporter", "utc_received");
                }
                catch { }

                try
                {
                    int rowsAffected = 0;
                    Dictionary<string, string> cols = new Dictionary<string, string>();
                    cols.Add("req_id", reqId);
                    string dstr = DateTime.UtcNow.ToString("s");
                    cols.Add("utc_received", dstr);
                    cols.Add("notes", notes);
                    cols.Add("site_name", siteName);
                    auditdb.InsertRow("exporter", cols, ref rowsAffected);
                }
                catch { }
            }
        }

        /// <summary>
        /// Mirrors FinishReport for the exporter table: stamps utc_completed, plus notes when they
        /// are not empty.
        /// </summary>
        public static void FinishExport(string reqId, string notes)
        {
            lock (auditLock)
            {
                try
                {
                    Dictionary<string, string> cols = new Dictionary<string, string>();

                    string query = "select id from exporter where req_id = '" + EscapeSql(reqId) + "'";
                    List<int> id = auditdb.GetIntList(query);
                    if (id.Count > 0)
                    {
                        int useId = id[id.Count - 1];
                        int cnt = 0;
                        string dstr = DateTime.UtcNow.ToString("s");
                        cols.Add("utc_completed", dstr);
                        if (notes != "")
                        {
                            cols.Add("notes", notes);
                        }

                        string output = auditdb.UpdateRows("exporter", cols, "id = " + useId, ref cnt);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Overwrites exporter notes on the last matching row. Errors reach the caller.
        /// </summary>
        public static void UpdateExportNotes(string refId, string notes)
        {
            lock (auditLock)
            {
                string query = "select id from exporter where req_id = '" + EscapeSql(refId) + "'";
                List<int> id = auditdb.GetIntList(query);
                if (id.Count > 0)
                {
                    int useId = id[id.Count - 1];
                    int cnt = 0;
                    query = "update exporter set notes = '" + EscapeSql(notes) + "' where id = " + useId;
                    string output = auditdb.ExecuteNonQuery(query, ref cnt);
                }
            }
        }

        /// <summary>
        /// Each dictionary key is used as the connector id for its list. Every file is converted to
        /// a CacheFile and upserted one at a time, each upsert taking the lock separately.
        /// </summary>
        public static void UpsertFileCacheFromMetaFiles(Dictionary<string, List<ScanFileMetaData>> updatedFiles, string siteName, string accountId)
        {
            foreach (KeyValuePair<string, List<ScanFileMetaData>> pair in updatedFiles)
            {
                List<CacheFile> cfs = pair.Value.Select(x => CacheFile.FromScanMeta(x)).ToList();
                foreach (CacheFile cf in cfs)
                {
                    UpsertFileCache(cf, siteName, accountId, pair.Key);
                }
            }
        }

        /// <summary>
        /// A cache row is identified by filename, site, account, connector and label together, and
        /// its utc holds the file's LastModifiedUtc. A matching row has its utc overwritten;
        /// otherwise a new row is inserted.
        /// </summary>
        public static void UpsertFileCache(CacheFile cf, string siteName, string accountId, string connectorId)
        {
            lock (auditLock)
            {
                try
                {
                    int count = 0;
                    string dStr = cf.LastModifiedUtc.ToString("s");
                    string label = "";
                    // A null or empty Label is matched as label = ''.
                    if (!string.IsNullOrEmpty(cf.Label))
                    {
                        label = cf.Label.Replace("'", "''");
                    }
                    string whereClause = string.Format("filename = '{0}' and site_name = '{1}' and account_id = '{2}' and connector_id = '{3}' and label = '{4}'", EscapeSql(cf.FileNameOnly), siteName.Replace("'", "''"), EscapeSql(accountId), EscapeSql(connectorId), label);
                    auditdb.GetCountFromTable("file_cache", whereClause, ref count);
                    if (count > 0)
                    {
                        // update
                        string query = string.Format("update file_cache set utc = '{0}' where {1}", dStr, whereClause);
                        string output = auditdb.ExecuteNonQuery(query, ref count);
                    }
                    else
                    {
                        // insert
                        Dictionary<string, string> cols = new Dictionary<string, string>();
                        cols.Add("filename", cf.FileNameOnly);
                        cols.Add("utc", dStr);
                        cols.Add("label", cf.Label);
                        cols.Add("site_name", siteName);
                        cols.Add("account_id", accountId);
                        cols.Add("connector_id", connectorId);
                        auditdb.InsertRow("file_cache", cols, ref count);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Looks up the cached modification time without a connector_id condition, so a row written
        /// under any connector for the same file, site, account and label counts; the first row
        /// returned wins. Returns null when no row exists or anything fails, including an
        /// unparsable utc.
        /// </summary>
        public static DateTime? GetFileCacheDateTime(CacheFile cf, string siteName, string accountId)
        {
            try
            {
                string label = "";
                if (!string.IsNullOrEmpty(cf.Label))
                {
                    label = cf.Label.Replace("'", "''");
                }

                DataTable dt = new DataTable();
                string query = string.Format("select utc from file_cache where filename = '{0}' and site_name = '{1}' and account_id = '{2}' and label = '{3}'", cf.FileNameOnly.Replace("'", "''"), siteName.Replace("'", "''"), EscapeSql(accountId), label);
                auditdb.GetDataTable(query, ref dt);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    string str = SqliteHelper.GetStringFromDataRow(dr, "utc", true);
                    // DateTime.Parse of the stored yyyy-MM-ddTHH:mm:ss string gives an
                    // unspecified-kind value. DateTime comparison looks only at ticks, so it is
                    // compared directly with LastModifiedUtc.
                    return DateTime.Parse(str);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns cached file names for one site, account and set of connectors, filtered by the
        /// label setting. Names ending in .zip are excluded in every branch.
        /// </summary>
        public static List<string> GetFilesWithLabelsFromCache(LabelSetting labelSetting, string siteName, string accountId, List<string> connectorIdList)
        {
            List<string> retval = new List<string>();
            try
            {
                // Builds connector_id in ('a', 'b') from the list. An empty list throws on index
                // 0, and the outer catch turns that into an empty result.
                string connectorIdFragment = string.Format("connector_id in ('{0}'", EscapeSql(connectorIdList[0]));
                for (int i = 1; i < connectorIdList.Count; i++)
                {
                    connectorIdFragment += string.Format(", '{0}'", EscapeSql(connectorIdList[i]));
                }
                connectorIdFragment += ")";

                // noLabels is tested first, so it wins if allLabels is also set. It selects files
                // stored with an empty label.
                if (labelSetting.noLabels)
                {
                    try
                    {
                        DataTable dt = new DataTable();
                        string q = string.Format("select filename from file_cache where label = '' and site_name = '{0}' and account_id = '{1}' and filename not like '%.zip' and {2}", siteName.Replace("'", "''"), EscapeSql(accountId), connectorIdFragment);
                        string msgs = auditdb.GetDataTable(q, ref dt);
                        foreach (DataRow dr in dt.Rows)
                        {
                            string fn = SqliteHelper.GetStringFromDataRow(dr, "filename", true);
                            retval.Add(fn);
                        }
                    }
                    catch { }
                }
                else if (labelSetting.allLabels)
                {
                    // allLabels selects files with any non-empty label.
                    try
                    {
                        DataTable dt = new DataTable();
                        string q = string.Format("select filename from file_cache where label <> '' and site_name = '{0}' and account_id = '{1}' and filename not like '%.zip' and {2}", siteName.Replace("'", "''"), EscapeSql(accountId), connectorIdFragment);
                        string msgs = auditdb.GetDataTable(q, ref dt);
                        foreach (DataRow dr in dt.Rows)
                        {
                            string fn = SqliteHelper.GetStringFromDataRow(dr, "filename", true);
                            retval.Add(fn);
                        }
                    }
                    catch { }
                }
                else
                {
                    // Runs one query per label, each in its own try, so a failing label is
                    // skipped. Results are appended, so a name cached under two of the requested
                    // labels appears twice.
                    foreach (string label in labelSetting.labels)
                    {
                        try
                        {
                            DataTable dt = new DataTable();
                            string q = string.Format("select filename from file_cache where label = '{0}' and site_name = '{1}' and account_id = '{2}' and filename not like '%.zip' and {3}", label.Replace("'", "''"), siteName.Replace("'", "''"), EscapeSql(accountId), connectorIdFragment);
                            string msgs = auditdb.GetDataTable(q, ref dt);
                            foreach (DataRow dr in dt.Rows)
                            {
                                string fn = SqliteHelper.GetStringFromDataRow(dr, "filename", true);
                                retval.Add(fn);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch {}
            return retval;
        }

        /// <summary>
        /// Empties the whole file_cache table for every site, account and connector. Its caller
        /// here is UpdateDatabase, which holds auditLock.
        /// </summary>
        public static int ClearFileCache()
        {
            int count = 0;
            string query = "delete from file_cache";
            string ret = auditdb.ExecuteNonQuery(query, ref count);
            // VACUUM only runs when rows were deleted; count stays the number of deleted rows.
            if (count > 0)
            {
                int vacuumed = 0;
                ret = auditdb.ExecuteNonQuery("VACUUM", ref vacuumed);
            }
            return count;
        }
        
        /// <summary>
        /// For each connector id, keeps the cache rows whose label-plus-filename path appears among
        /// that connector's current CacheFile.DownloadName values. Any other row is deleted by
        /// rowid and its file removed from downloadFolder. Connectors absent from cidFiles are
        /// never visited, so their rows and files stay.
        /// </summary>
        public static void CleanLocalCacheForConnectors(Dictionary<string, List<CacheFile>> cidFiles, string downloadFolder)
        {
            try
            {
                foreach (KeyValuePair<string, List<CacheFile>> pair in cidFiles)
                {
                    try
                    {
                        List<string> dnames = new List<string>();
                        foreach (CacheFile cf in pair.Value)
                        {
                            dnames.Add(cf.DownloadName);
                        }

                        int count = 0;
                        // rowid is selected because file_cache has no id column; it is aliased to
                        // id for GetIntFromDataRow.
                        string query = string.Format("select rowid as id, filename, label from file_cache where connector_id = '{0}'", EscapeSql(pair.Key));
                        DataTable dt = new DataTable();
                        auditdb.GetDataTable(query, ref dt);
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                int id = SqliteHelper.GetIntFromDataRow(dr, "id");
                                string fn = SqliteHelper.GetStringFromDataRow(dr, "filename", true);
                                string label = SqliteHelper.GetStringFromDataRow(dr, "label", true);
                                // Label L1 with scan.xml gives L1\scan.xml on Windows, while an
                                // empty label leaves just scan.xml. A row survives only when
                                // DownloadName produces exactly this string.
                                string dname = Path.Combine(label, fn);
                                if (!dnames.Contains(dname))
                                {
                                    query = string.Format("delete from file_cache where rowid = {0}", id);
                                    // The cache row is deleted first, then the file. Each row has
                                    // its own try, so one failed delete does not stop the rest.
                                    auditdb.ExecuteNonQuery(query, ref count);

                                    string pn = Path.Combine(downloadFolder, dname);
                                    MyUtility.FileDelete(pn);
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Converts the metadata lists to CacheFile lists, then runs the same cleanup.
        /// </summary>
        public static void CleanLocalCacheForConnectorsAdaptFromScanFileMeta(Dictionary<string, List<ScanFileMetaData>> files, string downloadFolder)
        {
            Dictionary<string, List<CacheFile>> cidCacheFileMap = ConvertScanFileMetaToCacheFile(files);
            CleanLocalCacheForConnectors(cidCacheFileMap, downloadFolder);
        }

        /// <summary>
        /// Keys are copied unchanged, and each ScanFileMetaData becomes one CacheFile, in the same
        /// order.
        /// </summary>
        public static Dictionary<string, List<CacheFile>> ConvertScanFileMetaToCacheFile(Dictionary<string, List<ScanFileMetaData>> files)
        {
            Dictionary<string, List<CacheFile>> map = new Dictionary<string, List<CacheFile>>();
            foreach (KeyValuePair<string, List<ScanFileMetaData>> pair in files)
            {
                List<CacheFile> lcf = new List<CacheFile>();
                foreach (ScanFileMetaData meta in pair.Value)
                {
                    lcf.Add(CacheFile.FromScanMeta(meta));
                }
                map.Add(pair.Key, lcf);
            }
            return map;
        }

        /// <summary>
        /// Replaces each connector's list with only the files that still need downloading. The loop
        /// runs over a copy of the keys so the dictionary can be assigned inside it.
        /// </summary>
        public static void PreFilterOutByCache(ref Dictionary<string, List<ScanFileMetaData>> files, string siteName, string accountId, string downloadPath, Utility.Log log)
        {
            foreach (string connectorId in files.Keys.ToList())
            {
                files[connectorId] = FilterScanFileMetaDataIfNotNewer(files[connectorId], connectorId, siteName, accountId, downloadPath, log);
            }
        }

        /// <summary>
        /// A file is skipped only when all three hold: the cache has a time for it, the file exists
        /// at downloadPath plus DownloadName, and its LastModifiedUtc is not later than the cached
        /// time. Example: cached 10:00, remote 09:30 and the file present means skip; remote 10:15
        /// means download.
        /// </summary>
        private static List<ScanFileMetaData> FilterScanFileMetaDataIfNotNewer(List<ScanFileMetaData> files, string connectorId, string siteName, string accountId, string downloadPath, Utility.Log log)
        {
            List<ScanFileMetaData> toDownload = new List<ScanFileMetaData>();
            foreach (ScanFileMetaData meta in files)
            {
                CacheFile cf = CacheFile.FromScanMeta(meta);
                string fullName = Path.Combine(downloadPath, meta.DownloadName);
                DateTime? dOpt = GetFileCacheDateTime(cf, siteName, accountId);
                if (dOpt != null && File.Exists(fullName))
                {
                    DateTime d = dOpt.GetValueOrDefault();
                    if (cf.LastModifiedUtc <= d)
                    {
                        log.Write("    Already downloaded.");
                        // Skipped files are upserted again under this connector. That writes the
                        // remote time, which may be earlier than the cached one, and adds a row
                        // when the cache entry found belonged to another connector.
                        UpsertFileCache(cf, siteName, accountId, connectorId);
                        continue;
                    }
                }
                toDownload.Add(meta);
            }
            return toDownload;
        }
    }
}
