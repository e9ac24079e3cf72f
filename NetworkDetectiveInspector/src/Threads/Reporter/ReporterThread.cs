/*
 * Runs a background polling loop that takes report-request .config files from a queue folder one
 * at a time, prepares scan data in a scratch work folder, starts an external report generator on
 * it, and then delivers what it produces. ProcessReportQueue drives each job. It parses the config
 * XML and may download scans from connectors or a web service. Under reportLocker it copies
 * current and previous scans into the shared work folders, then waits for the generator while
 * sending stats, rotates the previous-scan folders, and calls ProcessEmailsAndDeliveryOptions for
 * email, share, portal and InDoc delivery. The static path fields are set by StartThread and
 * shared by all instances, so StartThread must run before ProcessReportQueue. Most remote calls
 * retry up to maxTries times with triesSleepMs between attempts, and most failures are logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Configuration;
using System.Collections.Specialized;
using Utility;
using NetworkDetectiveInspector.Threads.CommandRunner.Commands;

namespace NetworkDetectiveInspector.Threads.Reporter
{
    /// <summary>
    /// Holds the worker thread, the log and the loader and transfer dependencies for one reporter.
    /// The queue and work paths and reportLocker are static, so every instance reads and writes the
    /// same folders and contends for the same lock.
    /// </summary>
    public class ReporterThread
    {
        private Thread thread;
        /// <summary>
        /// StartThread checks this once per 2-second pass. Stop clears it, but a job already inside
        /// ProcessReportQueue keeps running unless the abort interrupts it.
        /// </summary>
        public bool running = true;
        /// <summary>
        /// Path fields stay empty until StartThread fills them from Work.cwd. Before that,
        /// ProcessReportQueue returns at once because Directory.Exists is false for an empty path.
        /// </summary>
        private static string reporterExe = "";
        private static string reportQueue = "";
        private static string workBase = "";
        /// <summary>
        /// Scratch copy of the current scans, passed to the generator as -ndz. It lives under
        /// workBase, so RecreateDirClean on workBase wipes it at the start of each job.
        /// </summary>
        private static string workNdz = "";
        /// <summary>
        /// Scratch copy of the previous-reporting scans, passed as -ndzp. It is also wiped with
        /// workBase each job.
        /// </summary>
        private static string workNdzp = "";
        /// <summary>
        /// Guards both the queue listing in GetNextReportCfg and the whole block that rebuilds the
        /// shared work folders. Because the lock is static, no two reporter instances can rebuild
        /// workBase at the same time.
        /// </summary>
        public static object reportLocker = new object();

        /// <summary>
        /// Assigned from Work.GetFmitNaWs in StartThread and null before that. The stats, backend
        /// audit and special-case download calls all go through it.
        /// </summary>
        com.evlatro.go.fmit_na_ws ws = null;
        private Log log;
        /// <summary>
        /// Retry policy shared by the backend audit, InDoc upload, special-case download, portal
        /// upload and client-portal upload loops. Each allows up to 10 attempts with a 2000 ms
        /// sleep before every attempt after the first, so a call that always fails spends about 18
        /// seconds sleeping (9 × 2 s).
        /// </summary>
        private int maxTries = 10;
        private int triesSleepMs = 2000;
        /// <summary>
        /// Reset to 0 at the start of each job in ProcessReportQueue.
        /// </summary>
        private int tmpFolderId = 0;
        /// <summary>
        /// Extensions that GetInDocFiles matches against a lower-cased file extension to choose the
        /// files for the client-portal report set. The zip and share-copy paths use
        /// ListReports.reportExts instead of this list.
        /// </summary>
        private List<string> reportExts = new List<string> { ".docx", ".xlsx", ".png", ".vsd", ".pptx", ".tif", ".zip" };
        /// <summary>
        /// Same set as reportExts plus .json, used by UploadReportsForPortal so that the generated
        /// JSON output also reaches the portal.
        /// </summary>
        private List<string> portalReportExts = new List<string> { ".docx", ".xlsx", ".png", ".vsd", ".pptx", ".tif", ".zip", ".json" };
        /// <summary>
        /// Config XML is read through this abstraction, so LoadConfigFileSafely can be driven by a
        /// substitute loader in tests.
        /// </summary>
        private NetworkDetectiveInspector.Xml.IXmlLoader _xmlLoader;
        /// <summary>
        /// Built from Work.wcfHost in both constructors and handed to ScansResolver for connector
        /// scan downloads.
        /// </summary>
        private NetworkDetectiveHelper.Service.ReporterTransfer.Interfaces.IReporterTransfer _reporterTransfer;

        /// <summary>
        /// default constructor for production builds
        /// </summary>
        public ReporterThread()
        {
            // The log is not created here. StartThread creates it, so Start must run before any
            // method that writes to the log when this constructor is used.
            this._xmlLoader = new NetworkDetectiveInspector.Xml.XmlLibWrapper();

            NetworkDetectiveHelper.Service.ReporterTransfer.ReporterTransferFactory factory = new NetworkDetectiveHelper.Service.ReporterTransfer.ReporterTransferFactory();
            // Work.wcfHost must already hold the host when the object is built, because the
            // factory reads it here rather than at job time.
            this._reporterTransfer = factory.Create(Work.wcfHost);
        }

        /// <summary>
        /// constructor for unit testing, can pass in file loading object of choice
        /// </summary>
        /// <param name="loader">Abstraction for file loading I/O</param>
        public ReporterThread(NetworkDetectiveInspector.Xml.IXmlLoader loader)
        {
            // Unlike the default constructor, this one opens a log file at once, so methods such
            // as LoadConfigFileSafely can log without StartThread having run.
            this._xmlLoader = loader;
            this.log = new Log("TestingLog.txt");

            NetworkDetectiveHelper.Service.ReporterTransfer.ReporterTransferFactory factory = new NetworkDetectiveHelper.Service.ReporterTransfer.ReporterTransferFactory();
            this._reporterTransfer = factory.Create(Work.wcfHost);
        }

        /// <summary>
        /// Logs, clears running, then aborts the worker thread. Every exception from these steps is
        /// swallowed, so Stop never reports a failure to its caller.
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

        /// <summary>
        /// Each call creates a new thread running StartThread. The thread field keeps only the
        /// latest one, and that is the thread Stop aborts.
        /// </summary>
        public void Start()
        {
            thread = new Thread(new ThreadStart(StartThread));
            thread.Start();
        }

        /// <summary>
        /// Sets the shared paths, opens the rotating reporter log, then polls every 2 seconds while
        /// running is true. A job is processed only on passes where the generator executable
        /// exists.
        /// </summary>
        public void StartThread()
        {
            // The existence of the executable at this path is what turns reporting on in the loop
            // below. The launch in ProcessReportQueue builds its own path and can switch to a beta
            // copy.
            reporterExe = Work.cwd + "\\reporter\\ReportGenerator.exe";
            reportQueue = Work.cwd + "\\tmp\\reporter\\queue";
            workBase = Work.cwd + "\\tmp\\reporter\\work";
            workNdz = workBase + "\\current";
            workNdzp = workBase + "\\previous";

            // PreviousDirectory and LogsToKeep are set before Open, so the rotation settings are
            // in place when the log is opened.
            this.log = new Log(Program.applicationPath + "\\log", "reporter.dbg");
            this.log.PreviousDirectory = Program.applicationPath + "\\log\\previous";
            this.log.LogsToKeep = Work.config.logsToKeep;
            this.log.Open();
            this.log.Write("Version: " + Version.version);
            this.log.Write("Device ID: " + Work.deviceId);
            this.log.Write("Entering main flow...");

            ws = Work.GetFmitNaWs();

            // These two flags make each support message appear once per change of state. For
            // example, if the executable is present, then removed, then restored, the log shows
            // "supports", "does not support", "supports", one line each.
            bool logged = false;
            bool loggedReportExe = false;
            // Creating the queue folder up front means the Directory.Exists check at the top of
            // ProcessReportQueue passes unless something removes the folder later.
            MyUtility.CreateDir(reportQueue);

            while (running)
            {
                try
                {
                    if (File.Exists(reporterExe))
                    {
                        if (!loggedReportExe)
                        {
                            this.log.Write("This NDA supports Report Generation.");
                            loggedReportExe = true;
                        }

                        logged = false;
                        // At most one config is processed per pass, followed by the 2-second
                        // sleep. A backlog of N configs therefore drains over at least N passes.
                        ProcessReportQueue();
                    }
                    else
                    {
                        if (!logged)
                        {
                            this.log.Write("This NDA does not support Report Generation.");
                            logged = true;
                        }

                        loggedReportExe = false;
                    }
                }
                catch { }

                // The sleep runs after both branches and after a swallowed exception, so the loop
                // cannot spin when the generator is missing or a job throws.
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Returns the first path that Directory.GetFiles yields for *.config in the queue, or an
        /// empty string when there is none. GetFiles does not promise any order, so queued jobs are
        /// not guaranteed to run in arrival order.
        /// </summary>
        public string GetNextReportCfg()
        {
            // The listing uses the same lock that is held while the work folders are rebuilt, so
            // it never runs during that rebuild.
            lock (reportLocker)
            {
                var files = Directory.GetFiles(reportQueue, "*.config");
                foreach (string f in files)
                {
                    return f;
                }
            }

            return "";
        }

        /// <summary>
        /// loads a given .config file an XElement.  This attempts to retries certian exceptions as defined in the IsFileInUseException method so that python has time to write the config file.
        /// </summary>
        /// <param name="filename">path to config file</param>
        /// <param name="maxRetries">[OPTIONAL] count of retries for a given load op, default is 5</param>
        /// <param name="retryDelayMilliseconds">[OPTIONAL] delay betweeen failed load ops, default is 1000</param>
        /// <returns></returns>
        public XElement LoadConfigFileSafely(string filename, int maxRetries = 5, int retryDelayMilliseconds = 1000)
        {
            // Counts only failed attempts whose IOException message passes IsFileInUseException.
            // With the defaults, a file locked the whole time gets 5 attempts and 5 one-second
            // sleeps, about 5 seconds, before falling through.
            int retries = 0;
            XElement load;

            while (retries < maxRetries)
            {
                try
                {
                    // A successful load reaches the return below and leaves at once. The continue
                    // in the in-use catch skips that return and loops again.
                    load = _xmlLoader.LoadXml(filename);
                }
                catch (IOException ex) when (IsFileInUseException(ex))
                {
                    log.Write($"Error with opening {filename}, waiting {retryDelayMilliseconds} milliseconds then retrying {retries + 1}/ {maxRetries} attempts");
                    Thread.Sleep(retryDelayMilliseconds);
                    retries++;
                    continue;
                }
                catch (Exception ex)
                {
                    // Any other exception escapes on the first attempt with no retry. Examples are
                    // a FileNotFoundException, whose message fails the filter, or a parse error
                    // from the loader.
                    throw ex;
                }

                return load;
            }

            // When all retries are used up, report servers email the alert list before the job
            // fails.
            if (Work.isReportServer)
            {
                // SendNotifications emails the addresses listed in the EmailSettings configuration
                // section, not the job's own notification list.
                SendNotifications(filename);
            }

            // Reached only when every attempt hit the in-use condition. The exception goes to the
            // outer catch of ProcessReportQueue, which copies the config to the troubleshoot
            // folder and deletes it from the queue.
            throw new Exception("Error in Loadconfig " + filename + " should of not reached this line");
        }

        /// <summary>
        /// Only forwards to SendFailedEmail. LoadConfigFileSafely calls it on report servers after
        /// its retries run out.
        /// </summary>
        private void SendNotifications(string filename)
        {
            SendFailedEmail(filename);
        }



        /// <summary>
        /// Sends one fixed alert naming the failed config through SmtpHelper.SendEmailViaWs, with
        /// empty cc and bcc lists and no attachment. There is no retry.
        /// </summary>
        private void SendFailedEmail(string filename)
        {
            string from = "reporter@mailhost.example";
            List<string> toList = GetEmailsToAlertOnError();

            List<string> ccList = new List<string>();
            List<string> bccList = new List<string>();

            SmtpHelper.SendEmailViaWs(from, "FARM", toList, ccList, bccList, "Reporter farm failed processing job", "The failed job is '" + filename + "'.", null, "");
        }

        /// <summary>
        /// Reads the EmailSettings section as a NameValueCollection and returns its values in the
        /// collection's key order, ignoring the key names. A missing section, or one of another
        /// type (the as cast gives null), yields an empty list. A key repeated in the section comes
        /// back from the indexer as one comma-separated value.
        /// </summary>
        public List<string> GetEmailsToAlertOnError()
        {
            NameValueCollection emails = ConfigurationManager.GetSection("EmailSettings") as NameValueCollection;
            List<string> output = new List<string>();

            if (emails != null)
            {
                foreach (string emailKeyName in emails.AllKeys)
                {
                    output.Add(emails[emailKeyName]);
                }
            }

            return output;
        }

        /// <summary>
        /// Both message fragments must appear in the text. Any IOException whose message differs
        /// returns false, so LoadConfigFileSafely rethrows it instead of retrying.
        /// </summary>
        static bool IsFileInUseException(IOException ex)
        {
            if (ex.Message.Contains("The process cannot access the file") &&
                ex.Message.Contains("because it is being used by another process."))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles one queued job end to end. It parses the config, resolves scans, rebuilds the
        /// work folders under reportLocker, runs the generator, rotates the previous folders,
        /// copies the config and site.cfg into the output, and then delivers. The config is deleted
        /// at the end whether the job succeeds or fails, so each request is attempted once.
        /// </summary>
        public void ProcessReportQueue()
        {
            // Returns quietly when StartThread has not set the paths yet or the queue folder has
            // been removed.
            if (!Directory.Exists(reportQueue))
                return;

            string cfg = GetNextReportCfg();
            // An empty string from GetNextReportCfg means the queue is empty, so this pass does
            // nothing and writes no log lines.
            if (cfg != "")
            {
                string taskId = "";
                string configFile = "";
                // Set only after the work folders have been fully rebuilt. It decides whether the
                // generator runs or an error.txt is written to the output folder instead.
                bool readyForNotifications = false;

                tmpFolderId = 0;

                try
                {
                    log.Write("## START OF REPORTING");
                    log.Write("Report Config: " + cfg);

                    FileInfo cfgFileInfo = new FileInfo(cfg);
                    configFile = cfgFileInfo.Name;
                    // The task ID comes from the file name via GetStringBefore with a dot
                    // separator. It names the output folder and the zip and keys the audit and
                    // admin-message calls.
                    taskId = MyUtility.GetStringBefore(configFile, ".");
                    // May wait for another writer to release the file. If retries run out, the
                    // exception ends this job in the outer catch.
                    XElement root = LoadConfigFileSafely(cfg);
                    // Trimmed and upper-cased. Both the Work.betaAccountIds check and the farm
                    // repository folder use this form.
                    string accountId = MyUtility.GetXnodeValue(root.Element("AccountId")).Trim().ToUpper();
                    string reportUser = MyUtility.GetXnodeValue(root.Element("UserName")).Trim();
                    string reportPwd = MyUtility.GetXnodeValue(root.Element("Password")).Trim();

                    // A blank plain password falls back to EncPassword decrypted with DecryptFIPS.
                    // Here a decryption failure is not caught locally and ends the job in the
                    // outer catch.
                    if (reportPwd == "")
                    {
                        reportPwd = MyUtility.GetXnodeValue(root.Element("EncPassword")).Trim();
                        reportPwd = EncryptionUtil.DecryptFIPS(reportPwd);
                    }
                    
                    LabelSetting labelSetting = new LabelSetting();
                    labelSetting.Parse(root);

                    // A label parse error is only logged. Processing continues with whatever
                    // values the parse left in labelSetting.
                    if (labelSetting.parseError != "")
                    {
                        log.Write("Error parsing Label Setting: " + labelSetting.parseError);
                    }

                    bool forPortal = false;
                    string siteType = "";

                    try
                    {
                        // Each sitetype element overwrites siteType, so the last one is logged and
                        // compared later. forPortal turns true if any non-empty value other than
                        // kvs or ndpro appears; for example, kvs followed by cm2 gives siteType
                        // cm2 and forPortal true. A missing TaskSiteParams throws here and the
                        // empty catch keeps the defaults.
                        var els = from el in root.Element("TaskSiteParams").Elements("sitetype") select el;
                        foreach (var el in els)
                        {
                            siteType = el.Value.ToLower().Trim();

                            if (siteType != "" && siteType != "kvs" && siteType != "ndpro")
                            {
                                forPortal = true;
                            }
                        }
                    }
                    catch { }

                    string taskLabel = "";

                    try
                    {
                        // The last tasklabel element wins. A missing TaskCmdParams leaves the
                        // label empty, so no label line is added to notification bodies.
                        var taskLabelEls = from el in root.Element("TaskCmdParams").Elements("tasklabel") select el;
                        foreach (var el in taskLabelEls)
                        {
                            taskLabel = el.Value.Trim();
                        }
                    }
                    catch { }

                    List<string> toList = new List<string>();
                    List<string> subjectList = new List<string>();

                    // Recipient entries are lower-cased and trimmed and blanks are dropped before
                    // CleanupEmailToList processes the list with ';'. One entry can hold several
                    // addresses, which the sending loop splits into a single email's recipient
                    // list.
                    var notificationUserEls = from el in root.Elements("NotificationUsers").Elements("string") select el;
                    foreach (var del in notificationUserEls)
                    {
                        string to = del.Value.ToLower().Trim();
                        if (to != "")
                        {
                            toList.Add(to);
                        }
                    }

                    MyUtility.CleanupEmailToList(toList, ';');

                    // en-US is kept when no Customization/Locale element exists. The last Locale
                    // element wins when there are several.
                    string locale = "en-US";

                    try
                    {
                        var els = from el in root.Element("Customization").Elements("Locale") select el;
                        foreach (var el in els)
                        {
                            locale = el.Value.Trim();
                        }
                    }
                    catch { }

                    // Subjects are kept as written, blanks included. The sending loop pairs them
                    // with recipient entries by position.
                    var subjectEls = from el in root.Elements("NotificationSubjects").Elements("string") select el;
                    foreach (var del in subjectEls)
                    {
                        subjectList.Add(del.Value);
                    }

                    List<string> reportList = new List<string>();
                    // Duplicate report names are dropped while first-seen order is kept. Here the
                    // list feeds the log and the audit message.
                    var selectedReportEls = from el in root.Elements("SelectedReports").Elements("string") select el;

                    foreach (var del in selectedReportEls)
                    {
                        string report = del.Value;
                        if (!reportList.Contains(report))
                        {
                            reportList.Add(report);
                        }
                    }

                    List<string> connectorIdList = new List<string>();
                    // Connector IDs keep duplicates and their order. An empty list skips the
                    // connector download path further down.
                    var connectorIdEls = from el in root.Elements("ConnectorIds").Elements("string") select el;

                    foreach (var del in connectorIdEls)
                    {
                        connectorIdList.Add(del.Value);
                    }

                    bool forRs = false;
                    List<string> appTypeList = new List<string>();
                    // Unlike the sitetype read, this read is outside a local try, so a config
                    // without TaskSiteParams ends the job through the outer catch.
                    var applianceTypeEls = from el in root.Element("TaskSiteParams").Elements("appliance_type") select el;
                    foreach (var del in applianceTypeEls)
                    {
                        appTypeList.Add(del.Value);
                    }
                    // True only when exactly one appliance_type exists and it equals RPS,
                    // case-sensitively. For example, RPS plus any second type leaves forRs false.
                    if (appTypeList.Count == 1 && appTypeList[0] == "RPS")
                    {
                        forRs = true;
                    }

                    string siteName = MyUtility.GetXnodeValue(root.Element("SiteName"));
                    string deliveryOption = MyUtility.GetXnodeValue(root.Element("DeliveryOption"));
                    string uncShare = MyUtility.GetXnodeValue(root.Element("UncShare"));
                    string uncUser = MyUtility.GetXnodeValue(root.Element("UncUsername"));
                    string uncPwd = MyUtility.GetXnodeValue(root.Element("UncPassword"));
                    string uncNewFolderName = MyUtility.GetXnodeValue(root.Element("UncNewFolderName"));
                    string uncZipReports = MyUtility.GetXnodeValue(root.Element("UncZipReports"));
                    string zipPwd = MyUtility.GetXnodeValue(root.Element("ZipPassword"));
                    string reportGuid = MyUtility.GetXnodeValue(root.Element("Guid"));
                    string maxScanAge = MyUtility.GetXnodeValue(root.Element("MaxScanAge"));
                    string inDocWantedStr = MyUtility.GetXnodeValue(root.Element("InDocWanted")).ToLower();
                    string publishToClientPortal = MyUtility.GetXnodeValue(root.Element("PublishToClientPortal")).ToLower();
                    string reportSetName = MyUtility.GetXnodeValue(root.Element("ReportSetName"));
                    string appendReportSetName = MyUtility.GetXnodeValue(root.Element("AppendReportSetName")).ToLower();
                    // Only the exact lower-cased value false disables InDoc. Any other value,
                    // including an empty one, turns it on.
                    bool inDocWanted = (inDocWantedStr == "false") ? false : true;

                    // If decryption of the share password throws, the exception is swallowed and
                    // uncPwd keeps the value read from the config.
                    if (uncPwd != "")
                    {
                        try
                        {
                            uncPwd = EncryptionUtil.DecryptFIPS(uncPwd);
                        }
                        catch { }
                    }

                    //load admin template settings
                    var adminMessageSettings = new AdminMessageSettings();
                    adminMessageSettings.Load(root);

                    var smtpSettings = new SmtpSettings();
                    // forRs is passed in, so how the SMTP settings are read from the config can
                    // depend on the single-RPS case.
                    smtpSettings.Load(root, forRs);

                    int daysBack = 7;
                    // TryParse writes 0 on failure, and the check below turns that into 7. For
                    // example, MaxScanAge 30 gives 30, while an empty value or -3 gives 7.
                    int.TryParse(maxScanAge, out daysBack);
                    if (daysBack < 1)
                    {
                        daysBack = 7;
                    }

                    List<string> deliveryOptions = new List<string>();
                    if (deliveryOption != "")
                    {
                        // Options are split on single spaces. For example, "EmailAttachment
                        // ExternalShare" gives two options, while a double space yields an empty
                        // entry that matches no option later.
                        deliveryOptions = new List<string>(deliveryOption.Split(' '));
                    }

                    log.Write("  Site Name: " + siteName);
                    log.Write("  Site Type: " + siteType);
                    log.Write("  For Portal: " + forPortal.ToString());
                    log.Write("  For RS: " + forRs.ToString());
                    log.Write("  InDoc Wanted: " + inDocWanted.ToString());
                    log.Write("  Locale: " + locale);

                    // Only whether a zip password is set is logged, never its value.
                    if (zipPwd != "")
                    {
                        log.Write("  Zip Password (encrypted): ********");
                    }
                    else
                    {
                        log.Write("  Zip Password (encrypted): <not set>");
                    }

                    log.Write("  Delivery Options:");
                    if (deliveryOptions.Count < 1)
                    {
                        log.Write("    <none>");
                    }
                    else
                    {
                        foreach (string del in deliveryOptions)
                        {
                            log.Write("    " + del);
                        }
                    }

                    log.Write("  Email Notifications to:");
                    if (toList.Count < 1)
                    {
                        log.Write("    <none>");
                    }
                    else
                    {
                        foreach (string to in toList)
                        {
                            log.Write("    " + to);
                        }
                    }

                    log.Write("  Email Subjects:");
                    if (subjectList.Count < 1)
                    {
                        log.Write("    <none>");
                    }
                    else
                    {
                        foreach (string subject in subjectList)
                        {
                            log.Write("    " + subject);
                        }
                    }

                    log.Write("  Report List:");
                    if (reportList.Count < 1)
                    {
                        log.Write("    <none>");
                    }
                    else
                    {
                        foreach (string reportName in reportList)
                        {
                            log.Write("    " + reportName);
                        }
                    }

                    log.Write("  Use Labels: " + labelSetting.useLabels);
                    if (labelSetting.useLabels)
                    {
                        if (labelSetting.noLabels)
                        {
                            log.Write("  Label Setting: No Labels");
                        }
                        else if (labelSetting.allLabels)
                        {
                            log.Write("  Label Setting: All Labels");
                        }
                        else
                        {
                            // individual
                            log.Write("  Labels:");
                            foreach (string label in labelSetting.labels)
                            {
                                log.Write("    " + label);
                            }
                        }
                    }

                    log.Write("  SMTP Settings:");
                    log.Write("    Use Custom:  " + smtpSettings.useCustom.ToString());
                    log.Write("    Server:      " + smtpSettings.server);
                    log.Write("    Port:        " + smtpSettings.port.ToString());
                    log.Write("    Security:    " + smtpSettings.security);
                    log.Write("    Username:    " + smtpSettings.username);
                    // The SMTP password is always logged as a fixed mask.
                    log.Write("    Password:    xxxxxxxx");
                    log.Write("    Report From: " + smtpSettings.reportFrom);
                    log.Write("    Report From Displayname: " + smtpSettings.reportFromDisplayname);

                    // A local-time yyyyMMdd stamp used in the output folder name, the zip and
                    // attachment names, the share folder suffix and appended report set names.
                    string dtf = string.Format("{0:yyyyMMdd}", DateTime.Now);

                    // Site name and account ID are concatenated into repository paths below, so
                    // each must be a single path segment. An empty value passes this check.
                    if (!IsSingleFolderName(siteName) || !IsSingleFolderName(accountId))
                    {
                        throw new Exception("Invalid site name or account ID in report config: " + configFile);
                    }

                    var baseFolder = Work.repositoryBase + siteName;
                    // Farm report servers nest each site under its account ID. Other builds place
                    // the site directly under Work.repositoryBase.
                    if (Version.isFarmReportServer)
                    {
                        baseFolder = Work.repositoryBase + accountId + "\\" + siteName;
                    }


                    log.Write("    Repository Base Folder: " + baseFolder);

                    var siteCfgFile = baseFolder + "\\site.cfg";
                    var scanFolder = baseFolder + "\\scans\\current";
                    var previousFolder = baseFolder + "\\scans\\previous-reporting";
                    var previous2Folder = baseFolder + "\\scans\\previous-reporting2";

                    // For example, task 42 gives baseFolder\reports\Assessment-<dtf>-42-Reports. A
                    // second run on the same day for the same task reuses and wipes that folder.
                    var outdir = baseFolder + "\\reports\\Assessment-" + dtf + "-" + taskId + "-Reports";
                    var logFile = outdir + "\\log.txt";

                    // Makes sure scans\current exists before ProcessSpecialCasesForReporterFiles
                    // deletes the file types it filters out of that folder.
                    MyUtility.CreateDir(scanFolder, 2000);
                    ProcessSpecialCasesForReporterFiles(scanFolder);

                    // Records the task as Running. Audit.FinishReport is only reached later when
                    // the generator actually ran.
                    Audit.StartReport(taskId, "Running", siteName, taskLabel);

                    // Starts empty, so when no connector download runs, the label processing below
                    // receives no connector files.
                    Dictionary<string, List<ReportScansResolver.Model.ScanFileMetaData>> cidFiles = new Dictionary<string, List<ReportScansResolver.Model.ScanFileMetaData>>();
                    ReportScansResolver.ScanFolderProcessor scanFolderProcessor = new ReportScansResolver.ScanFolderProcessor("scans\\downloads", @"scans\current", @"scans\tmp", log);
                    scanFolderProcessor.SetTmpFolder(baseFolder);
                    // A non-empty GUID enables one of two download paths and gives this report its
                    // own previous-reporting pair. For example, GUID g uses previous-reporting-g
                    // and previous-reporting-g-2 instead of the shared folders.
                    if (reportGuid != "")
                    {
                        this.log.Write("  Report GUID: " + reportGuid);
                        this.log.Write("  Max Scan Age: " + daysBack.ToString());
                        log.Write("  Connector IDs:");
                        if (connectorIdList.Count > 0)
                        {
                            foreach (string cid in connectorIdList)
                            {
                                log.Write("    " + cid);
                            }
                        }
                        else
                        {
                            log.Write("    <none>");
                        }

                        if (forPortal)
                        {                      
                            // Portal sites replace scans\current entirely with files fetched by
                            // key from the web service, instead of using connector downloads.
                            DownloadScansForSpecialCase(reportGuid, baseFolder, accountId, siteName, reportUser, reportPwd);
                        }
                        else
                        {
                            // Connector downloads need at least one connector ID. With none,
                            // whatever scans are already in the repository are used.
                            if (connectorIdList.Count > 0)
                            {
                                log.Write("Waiting on repository lock...");
                                // Work.repositoryLock serialises these repository changes, and the
                                // steps inside depend on their order. Old tmp folders and
                                // downloads go first, then the connector file list is fetched, the
                                // local cache is pruned against it, cached files are filtered out,
                                // only the rest are downloaded, and the cache table is updated
                                // before scanFolderProcessor handles the downloads.
                                lock (Work.repositoryLock) {
                                    log.Write("Got repository lock.");
                                    // Before downloading, we are going to get rid of any files older than the retention time
                                    CleanupOldConnectorTmpFolders(baseFolder);
                                    CleanupOldDownloads(baseFolder, daysBack);

                                    Audit.CleanupTable("file_cache", "utc", daysBack); // Get rid of file_cache records older than retention time

                                    ReportScansResolver.Model.LabelSetting newLabelSetting = ReportScansResolver.Model.LabelSetting.CreateFromXMLNode(root);
                                    ReportScansResolver.ScansResolver scansResolver = new ReportScansResolver.ScansResolver(connectorIdList, baseFolder, reportUser, reportPwd, siteName, accountId, Work.wsCipher, Work.wsDomain, newLabelSetting, _reporterTransfer);
                                    
                                    // Returns file metadata per connector ID within daysBack.
                                    // PreFilterOutByCache then narrows this dictionary in place,
                                    // and label processing reuses it later.
                                    cidFiles = scansResolver.GetAvailableScanInfoFromConnectors(daysBack, this.log);

                                    Dictionary<string, List<CacheFile>> cidCache = Audit.ConvertScanFileMetaToCacheFile(cidFiles);

                                    //cached local cleanup
                                    Audit.CleanLocalCacheForConnectors(cidCache, scansResolver.GetDownloadFolder()); // Get rid of any local files that are not in the cloud anymore

                                    //filter out the files that do not need to be checked 
                                    Audit.PreFilterOutByCache(ref cidFiles, siteName, accountId, scansResolver.GetDownloadFolder(), this.log);

                                    //download the remaining files that have been filtered
                                    var downloadedFiles = scansResolver.DownloadScansFromConnectors(cidFiles, log);

                                    // The cache table is updated from the files just downloaded,
                                    // so the next job's PreFilterOutByCache can skip them.
                                    Audit.UpsertFileCacheFromMetaFiles(downloadedFiles, siteName, accountId);
                                    scanFolderProcessor.ProcessDownloadedFilesWithoutLabels(baseFolder);

                                    log.Write("Released repository lock.");
                                }
                            }   
                        }
                        
                        // Overrides the shared previous-reporting paths set earlier, so GUID
                        // reports rotate their own history.
                        previousFolder = baseFolder + "\\scans\\previous-reporting-" + reportGuid;
                        previous2Folder = baseFolder + "\\scans\\previous-reporting-" + reportGuid + "-2";
                    }

                    if (Version.isFarmReportServer)
                    {
                        // On farm servers, cm2 sites (compared case-insensitively) get an admin
                        // message when generation starts and another when it completes.
                        if (siteType.ToLower() == "cm2")
                        {
                            string adminMessage = string.Format("A request was made to generate reports. (ref #{0})", taskId);
                            AdminMessages.AdminMessageWrapper(taskId ?? "", siteName, "Report Generation", "Report generation started", adminMessage, log, accountId);
                        }
                    }

                    log.Write("  Waiting on reporter lock...");
                    // Held while the shared work folders are rebuilt. Any exception in this block
                    // is logged and leaves readyForNotifications false, which skips the generator.
                    lock (reportLocker) {
                        try
                        {
                            log.Write("  Got reporter lock.");
                            // Exchange duplicates are removed from the repository folders
                            // themselves, not just from the copies made below.
                            CleanEdfs(scanFolder);
                            CleanEdfs(previousFolder);
                            
                            MyUtility.CreateDir(scanFolder, 2000);
                            MyUtility.CreateDir(previousFolder, 2000);

                            log.Write("  Creating tmp work folder...");
                            // Wiping workBase clears both workNdz and workNdzp, so no file from
                            // the previous job reaches the generator.
                            MyUtility.RecreateDirClean(workBase, 2000);

                            log.Write("  Creating report folder...");
                            // A clean output folder means files from an earlier run with the same
                            // date and task ID are removed.
                            MyUtility.RecreateDirClean(outdir, 2000);

                            // No labels means a plain copy of the current scans. All labels means
                            // that copy plus the labelled connector files. Individual labels start
                            // from an empty folder and add only the labelled files.
                            if (labelSetting.noLabels)
                            {
                                log.Write("  Copying current scan folder...");
                                MyUtility.CopyDirectory(scanFolder, workNdz);
                            }
                            else if (labelSetting.allLabels)
                            {
                                log.Write("  Copying current scan folder...");
                                MyUtility.CopyDirectory(scanFolder, workNdz);

                                log.Write("  Processessing labeled files...");
                                scanFolderProcessor.ProcessLabeledFiles(baseFolder, workNdz, cidFiles); // this is added connector ID files to work folder
                            }
                            else
                            {
                                // individual labels
                                log.Write("  Processessing labeled files...");
                                MyUtility.CreateDir(workNdz); // Empty work folder
                                scanFolderProcessor.ProcessLabeledFiles(baseFolder, workNdz, cidFiles);
                            }

                            scanFolderProcessor.ProcessSpecialCollectionFiles(workNdz, baseFolder); // Check for multiple .ndf, .adf, or .azdf files, and get one that has the most recent date
                            scanFolderProcessor.CreateNdfIfNeeded(workNdz, "collectors\\ndc\\blank-database.s3db"); // If no .ndf file, then add a blank one for safety

                            log.Write("  Copying previous scan folder...");
                            // The previous scans are copied last. This step also runs inside the
                            // try, so a failure here likewise leaves readyForNotifications false.
                            MyUtility.CopyDirectory(previousFolder, workNdzp);

                            readyForNotifications = true;
                        }
                        catch (Exception ex)
                        {
                            log.Write(ex.Message);
                        }

                        log.Write("  Released reporter lock.");
                    }


                    if (readyForNotifications)
                    {
                        try
                        {
                            // Beta accounts, matched on the upper-cased ID, run the generator from
                            // reporter-beta. StartThread only checks that the non-beta executable
                            // exists.
                            string rexe = Work.cwd + "\\reporter\\ReportGenerator.exe";

                            if (Work.betaAccountIds.Contains(accountId))
                            {
                                log.Write("  Account ID " + accountId + " is in the BETA list. Using BETA reporter.");
                                rexe = Work.cwd + "\\reporter-beta\\ReportGenerator.exe";
                            }

                            log.Write("  Launching report generator...");

                            using Process reporterProcess = new Process();
                            // Output is not redirected, so nothing needs draining while waiting.
                            // Each path argument is wrapped in quotes, giving for example -xml
                            // "<cfg>" -ndz "<workNdz>" … -sitecfg "<site.cfg>", with -forfarm
                            // appended on farm builds.
                            reporterProcess.StartInfo.UseShellExecute = false;
                            reporterProcess.StartInfo.RedirectStandardOutput = false;
                            reporterProcess.StartInfo.RedirectStandardError = false;
                            reporterProcess.StartInfo.CreateNoWindow = true;
                            reporterProcess.StartInfo.FileName = rexe;
                            reporterProcess.StartInfo.Arguments = "-xml \"" + cfg + "\" ";
                            reporterProcess.StartInfo.Arguments += "-ndz \"" + workNdz + "\" ";
                            reporterProcess.StartInfo.Arguments += "-ndzp \"" + workNdzp + "\" ";
                            reporterProcess.StartInfo.Arguments += "-outdir \"" + outdir + "\" ";
                            reporterProcess.StartInfo.Arguments += "-log \"" + logFile + "\" ";
                            reporterProcess.StartInfo.Arguments += "-sitecfg \"" + siteCfgFile + "\" ";

                            // The existence check looks for proxy.settings relative to the process
                            // working directory, while the argument passes Work.proxyFile.
                            if (File.Exists("proxy.settings"))
                            {
                                reporterProcess.StartInfo.Arguments += "-proxy \"" + Work.proxyFile + "\" ";
                            }

                            if (Version.isBetaFarmReportServer || Version.isFarmReportServer)
                            {
                                reporterProcess.StartInfo.Arguments += "-forfarm ";
                            }

                            reporterProcess.StartInfo.WorkingDirectory = Work.cwd + "\\reporter";
                            reporterProcess.Start();

                            // Stats are sent once at launch.
                            Work.SendStats(ws, log);
                            DateTime nextCheckInTime = DateTime.UtcNow.AddMinutes(2);

                            // Waits in one-second slices so that stats go out again roughly every
                            // two minutes until the generator exits. For example, a 5-minute run
                            // sends stats at about 0, 2 and 4 minutes. The wait has no upper
                            // bound, and reportLocker is not held during it.
                            bool sendStats = true;
                            while (sendStats)
                            {
                                sendStats = !reporterProcess.WaitForExit(1000);
                                if (DateTime.UtcNow > nextCheckInTime)
                                {
                                    Work.SendStats(ws, log);
                                    nextCheckInTime = DateTime.UtcNow.AddMinutes(2);
                                }
                            }

                            log.Write("  Report generator finished.");

                            // For example, reports A and B with one recipient entry x give
                            // "Automated report generation: A, B. Emailed to: x".
                            string auditMessage = "Automated report generation: ";
                            auditMessage += string.Join(", ", reportList.ToArray());
                            auditMessage += ". Emailed to: ";

                            if (toList.Count < 1)
                            {
                                auditMessage += "<nobody>";
                            }
                            else
                            {
                                auditMessage += string.Join("; ", toList.ToArray());
                            }

                            // Recorded locally first, then sent to the backend.
                            // AuditWrapperForBackEnd skips the backend send for an empty account
                            // ID.
                            Audit.FinishReport(taskId, auditMessage);
                            AuditWrapperForBackEnd(accountId, auditMessage);
                        }
                        catch (Exception ex)
                        {
                            log.Write(ex.Message);
                        }

                        try
                        {
                            log.Write("  Updating previous2 folder files...");
                            // The previous folder is handled before the current one, so its files
                            // reach previous2 before workNdz's files are written into previous.
                            Work.UpdatePreviousFolderFiles(previousFolder, previous2Folder);

                            log.Write("  Updating previous folder files...");
                            Work.UpdatePreviousFolderFiles(workNdz, previousFolder);

                            log.Write("  Update complete.");
                        }
                        catch (Exception ex)
                        {
                            log.Write(ex.Message);
                        }

                        //copy the original cfg to the saved location so it can be propagated to the downstream handlers
                        MyUtility.CopyFile(cfg, Path.Combine(outdir, configFile));
                        // site.cfg is copied next to the config so both travel with the output
                        // folder.
                        MyUtility.CopyFile(siteCfgFile, Path.Combine(outdir, "site.cfg"));
                    } 
                    else
                    {
                        // When preparation failed the generator is skipped, but the config and an
                        // error.txt still go to the output folder. The delivery step below still
                        // runs.
                        log.Write("  FAILED to copy current and previous scan folders.");
                        
                        MyUtility.CopyFile(cfg, Path.Combine(outdir, configFile));
                        File.WriteAllText(Path.Combine(outdir, "error.txt"), "FAILED to copy current and previous scan folders.");
                    }

                    // taskId and siteName are each passed twice: as dbid and siteName, and again
                    // as taskId and taskSiteName.
                    ProcessEmailsAndDeliveryOptions(dtf, log, deliveryOptions, toList, subjectList, reportList, siteName, taskId, outdir, uncShare, uncUser, uncPwd, uncNewFolderName, uncZipReports, zipPwd, smtpSettings, adminMessageSettings, accountId, forPortal, taskLabel, inDocWanted, taskId, siteName, locale, publishToClientPortal, reportSetName, appendReportSetName, reportUser, reportPwd);

                    if (Version.isFarmReportServer)
                    {
                        if (siteType.ToLower() == "cm2")
                        {
                            string adminMessage = string.Format("Reports generated and available to be viewed. (ref #{0})", taskId);
                            AdminMessages.AdminMessageWrapper(taskId ?? "", siteName, "Report Generation", "Report generation complete", adminMessage, log, accountId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every exception from parsing, path checks or scan download ends here. The
                    // job is not retried, because the config is removed from the queue.
                    log.Write(ex.Message);

                    //move the file to the troubleshoot folder to prevent loop error
                    MyUtility.CopyFile(cfg, "troubleshoot\\reporter\\" + configFile);

                    //delete the report request to prevent infinite loop whenever the ndp file was not correct
                    MyUtility.FileDelete(cfg);

                    // Add to audit message table for MSP/PP team
                    Audit.AddIssue(taskId, "reporter", ex.Message);
                }

                //delete the report request to prevent infinite loop whenever the ndp file was not correct
                MyUtility.FileDelete(cfg);

                log.Write("## END OF REPORTING");
                // Stats are sent at the end of every job, whether it succeeded or failed.
                Work.SendStats(ws, log);
            }
        }

        /// <summary>
        /// True for null or empty input. Otherwise the name must have no directory part and must
        /// not consist only of dots and spaces. For example, "SiteA" passes, "a\b" fails because
        /// GetFileName returns "b", and ".." fails because trimming leaves nothing.
        /// </summary>
        private static bool IsSingleFolderName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }

            return Path.GetFileName(name) == name && name.Trim().Trim('.').Length > 0;
        }

        /// <summary>
        /// Hashes the text's bytes in the given encoding and returns the digest as 40 uppercase hex
        /// characters. BitConverter output of the form "AB-CD-…" has its dashes removed.
        /// </summary>
        public static string CalculateSHA1(string text, Encoding enc)
        {
            byte[] buffer = enc.GetBytes(text);
            SHA1CryptoServiceProvider cryptoTransformSHA1 =
            new SHA1CryptoServiceProvider();
            return BitConverter.ToString(
            cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "");
        }

        /// <summary>
        /// Builds the zip at tmp\&lt;zipName&gt; relative to the working directory, reads it into
        /// memory and deletes the file, so only the bytes leave this method. An existing file of
        /// that name is deleted first.
        /// </summary>
        private byte[] GetReportZipBytes(string zipName, string reportFolder, string zipPwd)
        {
            log.Write("    Zipping reports...");
            string zipFile = Path.Combine("tmp", zipName);

            if (File.Exists(zipFile))
            {
                MyUtility.FileDelete(zipFile);
            }

            // If decryption fails, the exception goes to the caller and no zip is written.
            string decryptedZipPwd = "";
            if (zipPwd != "")
            {
                decryptedZipPwd = EncryptionUtil.DecryptFIPS(zipPwd);
            }

            // Only files whose extensions are in ListReports.reportExts go into the archive. An
            // empty password is passed when none was configured.
            Zip.CompressFolderWithExtensions(zipFile, reportFolder, true, false, ListReports.reportExts, decryptedZipPwd);
            log.Write("    Zipping complete.");

            log.Write("    Getting zip bytes...");
            // The whole archive is held in memory, so its size is bounded by available memory
            // rather than by any check here.
            var bytes = File.ReadAllBytes(zipFile);
            log.Write("    Zip bytes: " + bytes.Length);
            log.Write("    Got zip bytes.");
            MyUtility.FileDelete(zipFile);

            return bytes;
        }

        /// <summary>
        /// Zips the same way as GetReportZipBytes but leaves the file at the given path for the
        /// caller to copy and delete.
        /// </summary>
        private void CreateReportZip(string zipFile, string reportFolder, string zipPwd)
        {
            log.Write("    Zipping reports...");

            if (File.Exists(zipFile))
            {
                MyUtility.FileDelete(zipFile);
            }

            string decryptedZipPwd = "";
            if (zipPwd != "")
            {
                decryptedZipPwd = EncryptionUtil.DecryptFIPS(zipPwd);
            }

            Zip.CompressFolderWithExtensions(zipFile, reportFolder, true, false, ListReports.reportExts, decryptedZipPwd);
            log.Write("    Zipping complete.");
        }

        /// <summary>
        /// The email, client-portal and InDoc steps share one outer try, so a failure while
        /// building the zip at the start skips all three. The share copy and the portal upload each
        /// have their own try. The InDoc file is then removed unless save-indoc.txt exists.
        /// </summary>
        private void ProcessEmailsAndDeliveryOptions(string dtf, Log log, List<string> deliveryOptions, List<string> toList, List<string> subjectList, List<string> reportList, string siteName, string dbid, string reportFolder, string uncShare, string uncUser, string uncPwd, string uncNewFolderName, string uncZipReports, string zipPwd, SmtpSettings smtpSettings, AdminMessageSettings adminMessageSettings, string accountId, bool forPortal, string taskLabel, bool forInDoc, string taskId, string taskSiteName, string locale, string publishToClientPortal, string reportSetName, string appendReportSetName, string reportUser, string reportPwd)
        {
            log.Write("  Start of report notifications and delivery options...");

            byte[] zipBuffer = null;
            // For example, SiteA with task 42 gives SiteA-Reports-<dtf>-42.zip. The email
            // attachment itself is named Reports-<dtf>.zip.
            string zipName = siteName + "-Reports-" + dtf + "-" + dbid + ".zip";

            try
            {
                // The zip is built here only when attachments are requested and at least one
                // recipient entry exists.
                if (deliveryOptions.Contains("EmailAttachment") && toList.Count > 0)
                {
                    log.Write("    Zip package required, creating...");
                    zipBuffer = GetReportZipBytes(zipName, reportFolder, zipPwd);
                }

                if (toList.Count < 1)
                {
                    log.Write("    No notification emails were specified.");
                }
                else
                {
                    //Notify the customer of the new reports

                    if (deliveryOptions.Contains("EmailAttachment") && toList.Count > 0)
                    {
                        if (zipBuffer.Length != 0)
                        {
                            log.Write("    Reports as attachment has been requested. Zip package already created.");
                        }
                        else
                        {
                            log.Write("    Reports as attachment has been requested. Creating zip package...");
                            zipBuffer = GetReportZipBytes(zipName, reportFolder, zipPwd);
                            log.Write("    Done. Zip bytes = " + zipBuffer.Length);
                        }
                        
                    }

                    // Only numbers the groups in the log.
                    int group = 1;

                    // Each toList entry is one group, paired by index with subjectList. The entry
                    // is split on ';' into the recipient list of a single email.
                    for (int i = 0; i < toList.Count; i++)
                    {
                        try
                        {
                            string to = toList[i];
                            string subject = subjectList[i].Trim();
                            log.Write("  Sending email to group " + group++ + ":");
                            log.Write("    Subject: " + subject);
                            log.Write("    To: " + to);

                            // A blank subject is replaced with a default that includes the site
                            // name.
                            if (subject == "")
                            {
                                subject = "Network Detective Appliance Reports Generated - " + siteName;
                                log.Write("    Subject was blank, changing to: " + subject);
                            }
                            string body = "Reports for the site '" + siteName + "' have been generated and are available for download.";

                            if (taskLabel != "")
                            {
                                body = body + "\n\nTask Label: " + taskLabel;
                            }

                            List<string> ccList = new List<string>();
                            List<string> bccList = new List<string>();
                            string[] toSplit = to.Split(';');
                            string resMessage = "";
                            if (deliveryOptions.Contains("EmailAttachment"))
                            {
                                string attachmentFilename = "Reports-" + dtf + ".zip";
                                resMessage = SmtpHelper.SendEmailWrapper(smtpSettings.reportFrom, new List<string>(toSplit), ccList, bccList, subject, body, zipBuffer, attachmentFilename, "    ", smtpSettings, log, smtpSettings.reportFromDisplayname);
                            }
                            else
                            {
                                resMessage = SmtpHelper.SendEmailWrapper(smtpSettings.reportFrom, new List<string>(toSplit), ccList, bccList, subject, body, null, null, "    ", smtpSettings, log, smtpSettings.reportFromDisplayname);
                            }

                            // A result containing "size exceeds" triggers one resend without the
                            // attachment, with a note appended to the body. So a zip rejected for
                            // size still produces a plain notification.
                            if (resMessage.Contains("size exceeds"))
                            {
                                log.Write("    Retrying email without attachement do to size restrictions...");
                                body += " We were unable to include the reports due to email restrictions on the attachment size.";
                                resMessage = SmtpHelper.SendEmailWrapper(smtpSettings.reportFrom, new List<string>(toSplit), ccList, bccList, subject, body, null, null, "    ", smtpSettings, log, smtpSettings.reportFromDisplayname);
                            }

                            // Any result without "sent" counts as a failure and is reported
                            // through AdminMessages.NotificationError for this group only.
                            if (!resMessage.Contains("sent"))
                            {
                                Dictionary<string, string> sentEmailToErrorResponse = new Dictionary<string, string>();
                                sentEmailToErrorResponse.Add(to, resMessage);
                                AdminMessages.NotificationError(siteName,dbid,smtpSettings, adminMessageSettings, log, sentEmailToErrorResponse, reportFolder);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Write(ex.Message);
                        }
                    }
                }

                // report set upload in client portal (AKA ClientView)
                try
                {
                    // Both flags were lower-cased when read, so only "true" enables them. For
                    // example, set Monthly with append on and task 42 becomes Monthly-<dtf>-42.
                    if(publishToClientPortal == "true")
                    {
                        if (appendReportSetName == "true")
                        {
                            reportSetName = reportSetName + "-" + dtf + "-" + dbid;
                        }

                        log.Write("  Publish to Client Portal option is enabled, uploading...");
                        // Picks the output files by reportExts, which leaves .json files out of
                        // the report set.
                        var indocFiles = GetInDocFiles(reportFolder);

                        log.Write("  Uploading report set: " + reportSetName);
                        log.Write("    Account ID: " + accountId);
                        log.Write("    Site Name: " + siteName);
                        log.Write("    Number of Files: " + indocFiles.Count);

                        PutClientViewReportSetWrapper(accountId, siteName, reportSetName, indocFiles, log, reportUser, reportPwd);
                    }
                }
                catch (Exception ex)
                {
                    log.Write(ex.Message);
                }

                try
                {
                    if (forInDoc)
                    {
                        try
                        {
                            // Uploads Portal Data.json from the output folder unchanged. A
                            // zero-byte file is skipped and raised as an admin message, and a
                            // missing file is only logged.
                            if (File.Exists(reportFolder + "\\Portal Data.json"))
                            {
                                byte[] indocBuffer = File.ReadAllBytes(reportFolder + "\\Portal Data.json");
                                if (indocBuffer.Length != 0)
                                {
                                    log.Write("  InDoc option is enabled, uploading...");
                                    log.Write("  Bytes to upload: " + indocBuffer.Length.ToString());

                                    var ws = Work.GetFmitNaWs();
                                    for (int i = 1; i <= maxTries; i++)
                                    {
                                        try
                                        {
                                            if (i != 1)
                                            {
                                                Thread.Sleep(triesSleepMs);
                                            }

                                            log.Write("    Try " + i.ToString() + " of " + maxTries.ToString() + "...");

                                            // Each attempt builds the service address from
                                            // Work.wcfHost and a new client using the
                                            // BasicHttpBinding_IIndocService endpoint
                                            // configuration.
                                            var indocServiceUrl = String.Format("https://{0}/remotewcf/IndocService.svc", Work.wcfHost);
                                            NetworkDetectiveInspector.InDocService.IndocServiceClient indocService = new NetworkDetectiveInspector.InDocService.IndocServiceClient("BasicHttpBinding_IIndocService", indocServiceUrl);
                                            string indocAccountId = accountId;
                                            string indocFileName = "Portal Data.json";
                                            string indocSiteName = siteName;
                                            byte[] indocData = indocBuffer;
                                            // The call takes its arguments by ref, so they are
                                            // copied into locals first and the originals stay
                                            // unchanged across attempts.
                                            indocService.PutIndocData(ref indocAccountId, ref indocFileName, ref indocSiteName, ref indocData);

                                            log.Write("    Success.");
                                            break;
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Write("    " + ex.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    log.Write("  InDoc option is enabled, but report was 0 bytes. Skipping upload.");
                                    AdminMessagesForSds.AdminMessageWrapper(taskId, taskSiteName, "Report", "Error Generating InDoc File", "0 byte file generated.", log);
                                }
                            }
                            else
                            {
                                log.Write("  InDoc option is enabled, but report was not generated.");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Write(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Write(ex.Message);
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }

            try
            {
                // Needs ExternalShare in the delivery options and a non-empty share path. A
                // non-empty folder name gets the date stamp appended, for example Reports becomes
                // Reports-<dtf>.
                if (deliveryOptions.Contains("ExternalShare") && uncShare != "")
                {
                    if (uncNewFolderName != "")
                    {
                        uncNewFolderName = uncNewFolderName + "-" + dtf;
                    }

                    log.Write("  External share specified: " + uncShare);
                    log.Write("    User: " + uncUser);
                    log.Write("    Password: ********");
                    log.Write("    Zip Reports: " + uncZipReports);
                    log.Write("    New Folder: " + uncNewFolderName);

                    // Only the exact lower-cased value false copies the files one by one. Any
                    // other value, including empty, sends a single zip.
                    if (uncZipReports.ToLower() == "false")
                    {
                        // Copy files
                        foreach (string file in Directory.GetFiles(reportFolder))
                        {
                            var fileInfo = new FileInfo(file);
                            // The extension is compared as returned by FileInfo, without
                            // lower-casing.
                            if (ListReports.reportExts.Contains(fileInfo.Extension))
                            {
                                log.Write("    Copying " + fileInfo.Name + " to UNC folder...");
                                Utility.Network.RemoteIO.CopyFile(file, uncShare, uncNewFolderName, fileInfo.Name, uncUser, uncPwd);
                                log.Write("    Copy complete.");
                            }
                        }
                    }
                    else
                    {
                        // Zip folder
                        string zipFile = Path.Combine("tmp", zipName);
                        // The zip is rebuilt here even if an email attachment zip was made,
                        // because that one was kept only in memory.
                        CreateReportZip(zipFile, reportFolder, zipPwd);
                        log.Write("    Copying zip file to UNC folder...");
                        Utility.Network.RemoteIO.CopyFile(zipFile, uncShare, uncNewFolderName, zipName, uncUser, uncPwd);
                        log.Write("    Copy complete.");
                        MyUtility.FileDelete(zipFile);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }

            try
            {
                if (forPortal)
                {
                    // Portal uploads go through UploadReportsForPortal, which includes .json
                    // outputs.
                    UploadReportsForPortal(accountId, siteName, reportFolder, locale, reportUser, reportPwd);
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }
            //Filesystem clean up for InDoc
            if (File.Exists(reportFolder + "\\Portal Data.json"))
            {
                if(File.Exists("save-indoc.txt")) {
                    log.Write("    Save InDoc Report override enabled. Not deleting report for troubleshooting purposes.");
                } else {
                    log.Write("    Deleting InDoc report for security reasons.");
                    MyUtility.FileDelete(reportFolder + "\\Portal Data.json");
                }
            }

            log.Write("  End of report notifications and delivery options.");
        }

        /// <summary>
        /// Remove everything from the baseFolder\scans\downloads folder that is older than daysBack
        /// </summary>
        /// <param name="baseFolder"></param>
        /// <param name="daysBack"></param>
        private void CleanupOldDownloads(string baseFolder, int daysBack)
        {
            // Covers the downloads folder and all its subfolders. A missing folder only produces
            // the start and finish log lines.
            string downloadFolder = baseFolder + "\\scans\\downloads";

            try
            {
                log.Write("Cleaning up old downloaded files (" + daysBack.ToString() + " days back)...");

                // Removing files created/modified longer ago than connector time frame
                DateTime cutoffUTC = DateTime.UtcNow.Subtract(new TimeSpan(daysBack, 0, 0, 0));

                if (Directory.Exists(downloadFolder))
                {
                    var files = Directory.GetFiles(downloadFolder, "*.*", SearchOption.AllDirectories);
                    foreach (var f in files)
                    {
                        try
                        {
                            FileInfo fileInfo = new FileInfo(f);
                            // Age is judged by last write time in UTC. For example, with daysBack
                            // 7 a file written 8 days ago is removed and one from 6 days ago is
                            // kept. A file that cannot be inspected or deleted is skipped.
                            if (fileInfo.LastWriteTimeUtc < cutoffUTC)
                            {
                                log.Write("  Removing: " + fileInfo.Name);
                                MyUtility.FileDelete(f);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }

            log.Write("Finished cleanup.");
        }


        /// <summary>
        /// Treats the text GetStringBefore returns for '-' as a Unix timestamp and converts it. Any
        /// failure, such as a name without a numeric prefix, falls back to the current local time.
        /// </summary>
        private DateTime GetDateTimeFromDownloadFilename(string fname)
        {
            DateTime result = DateTime.Now;

            try
            {
                string tsStr = MyUtility.GetStringBefore(fname, "-");
                result = MyUtility.ConvertFromUnixTimestamp(tsStr);
            }
            catch
            {
                result = DateTime.Now;
            }

            return result;
        }

        /// <summary>
        /// Skips an empty account ID. Otherwise it calls Audit2 up to maxTries times, stopping at
        /// the first success and giving up silently after the last failure.
        /// </summary>
        public void AuditWrapperForBackEnd(string accountId, string msg)
        {
            if (accountId == "")
            {
                return;
            }

            for (int i = 1; i <= maxTries; i++)
            {
                try
                {
                    if (i != 1)
                    {
                        Thread.Sleep(triesSleepMs);
                    }

                    log.Write("Sending audit message to backend (try " + i.ToString() + " out of " + maxTries + ")");
                    ws.Audit2(accountId, Work.deviceId, "Reporter", msg, "");
                    log.Write("Success.");
                    break;
                }
                catch (Exception ex)
                {
                    log.Write(ex.Message);
                }
            }
        }

        public void ProcessSpecialCasesForReporterFiles(string folder)
        {
            // 8/11/17: Added for special case reasons (the front-end created extra directories we dont need to play with when reporting to avoid dup errors -- especially if we are using the special collections like SDS, NDPro, or ExchangeOnline 365)
            try
            {
                // Files with these three extensions are always removed from the folder.
                List<string> delExts = new List<string>(); 
                delExts.Add("*.hdf"); // We should never report on hyper-v only collections
                delExts.Add("*.pci");
                delExts.Add("*.pcd");
                MyUtility.FileDeleteFromFolder(folder, delExts);
            }
            catch { }

            // 8/17/17: Added these for cleanup
            try
            {
                List<string> delExts = new List<string>();
                delExts.Add("*.adf");
                delExts.Add("*.azdf");
                delExts.Add("*.aws");
                // For each extension, if more than one file of that type exists, all three types
                // are deleted, not only the duplicated one. For example, two .adf and one .aws
                // remove every .adf, .azdf and .aws file.
                foreach (var exten in delExts)
                {
                    try
                    {
                        var scanFiles = Directory.GetFiles(folder, exten);
                        if (scanFiles != null && scanFiles.Length > 1)
                        {
                            MyUtility.FileDeleteFromFolder(folder, delExts);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        // Cleanup connector tmp folders
        public void CleanupOldConnectorTmpFolders(string baseFolder)
        {
            try
            {
                string scansDir = baseFolder + "\\scans";
                foreach (var folder in Directory.GetDirectories(scansDir))
                {
                    try
                    {
                        DirectoryInfo di = new DirectoryInfo(folder);

                        if (di.Name.StartsWith("tmp"))
                        {
                            MyUtility.DeleteDir(folder);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Wipes scans\current, fetches scan file keys with retries, appends form file keys from
        /// one call that is not retried, then downloads each key into current. A key that fails
        /// every attempt is logged and the loop moves to the next key.
        /// </summary>
        private void DownloadScansForSpecialCase(string reportGuid, string baseFolder, string accountId, string siteName, string reportUser, string reportPwd)
        {
            string currentFolder = baseFolder + "\\scans\\current";

            try
            {
                string wantedFileKey = "";
                int slashPos = 0;
                string fname = "";
                string fpath = "";

                log.Write("Account ID: " + accountId);
                log.Write("Site Name: " + siteName);

                MyUtility.DeleteDir(currentFolder, 2000);
                MyUtility.CreateDir(currentFolder, 2000);

                var fileKeys = new List<string>();
                bool success = false;

                log.Write(string.Format("Calling WS to get file keys for download..."));
                // If every attempt fails, nothing is downloaded and current is left empty.
                for (int i = 1; i <= maxTries; i++)
                {
                    if (i != 1)
                    {
                        Thread.Sleep(triesSleepMs);
                    }

                    try
                    {
                        log.Write(string.Format("Get attempt {0} of {1}...", i, maxTries));
                        fileKeys = ws.GetScanFileKeysForReporter(Work.wsCipher, Work.wsDomain, reportUser, reportPwd, siteName).ToList();
                        log.Write("Success");
                        success = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        log.Write(ex.ToString());
                    }
                }

                if (success)
                {
                    log.Write("Getting scan files for special case site (key count: " + fileKeys.Count + ")...");
                    fileKeys.AddRange(ws.GetFormFileKeysForReporter(Work.wsCipher, Work.wsDomain, reportUser, reportPwd, siteName).ToList());

                    foreach (string k in fileKeys)
                    {
                        for (int i = 1; i <= maxTries; i++)
                        {
                            try
                            {
                                if (i != 1)
                                {
                                    Thread.Sleep(triesSleepMs);
                                }

                                // The file is named after the text following the key's last '/'.
                                // For example, a/b/x.ndf is saved as current\x.ndf, and two keys
                                // with the same final name write to the same file.
                                slashPos = k.LastIndexOf("/");
                                fname = k.Substring(slashPos + 1);

                                fpath = currentFolder + "\\" + fname;
                                log.Write("  Downloading file (try " + i.ToString() + " of " + maxTries + "): " + fname);

                                byte[] data = null;
                                NetworkDetectiveInspector.ReporterTransferService.ReporterTransferClient reporterTransfer = new NetworkDetectiveInspector.ReporterTransferService.ReporterTransferClient();
                                string cipher = Work.wsCipher;
                                string fileKey = k;
                                string domain = Work.wsDomain;
                                string user = reportUser;
                                string pwd = reportPwd;
                                reporterTransfer.GetFile(ref cipher, ref domain, ref fileKey, ref pwd, ref user, ref data);

                                // The bytes come back through the ref argument.
                                File.WriteAllBytes(fpath, data);
                                log.Write("    Success");
                                break;
                            }
                            catch (Exception ex)
                            {
                                log.Write("    " + ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    log.Write("FAILED. Too many failures.");
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.ToString());
            }

            log.Write("Finished downloading everything available for special case site.");
        }

        
        /// <summary>
        /// Gathers every output file whose lower-cased extension is in portalReportExts, tagged
        /// with the locale (defaulting to en-US), then sends them all in one call retried up to
        /// maxTries times. A file that cannot be read is left out.
        /// </summary>
        private void UploadReportsForPortal(string accountId, string siteName, string outdir, string locale, string reportUser, string reportPwd)
        {
            if(string.IsNullOrEmpty(locale)) {
                locale = "en-US";
            }
            
            var reports = new List<NetworkDetectiveInspector.ReporterTransferService.GeneratedReport>();
            log.Write("Getting reports for upload...");
            foreach (var f in Directory.GetFiles(outdir))
            {
                var fileInfo = new FileInfo(f);
                if (portalReportExts.Contains(fileInfo.Extension.ToLower()))
                {
                    try
                    {
                        log.Write("  Adding: " + fileInfo.Name);
                        var report = new NetworkDetectiveInspector.ReporterTransferService.GeneratedReport();
                        report.Locale = locale;
                        report.ReportBytes = File.ReadAllBytes(f);
                        report.ReportFileName = fileInfo.Name;
                        reports.Add(report);
                    }
                    catch (Exception ex)
                    {
                        log.Write("    " + ex.Message);
                    }
                }
            }

            for (int i = 1; i <= maxTries; i++)
            {
                // Reset on each attempt, so the path logged on a failure belongs to that attempt.
                string s3Path = "";

                try
                {
                    if (i != 1)
                    {
                        Thread.Sleep(triesSleepMs);
                    }

                    log.Write("  Uploading reports try (" + i.ToString() + " of " + maxTries.ToString() + ")...");
                    byte[] response = null;

                    NetworkDetectiveInspector.ReporterTransferService.ReporterTransferClient reporterTransfer = new NetworkDetectiveInspector.ReporterTransferService.ReporterTransferClient();
                    string cipher = Work.wsCipher;
                    string domain = Work.wsDomain;
                    string site = siteName;
                    string user = reportUser;
                    string pwd = reportPwd;
                    var reportArray = reports.ToArray();
                    reporterTransfer.PutGeneratedReportsWithLocale(ref cipher, ref domain, ref reportArray, ref s3Path, ref pwd, ref site, ref user, ref response);

                    log.Write("    Success");
                    break;
                }
                catch (Exception ex)
                {
                    log.Write("    " + ex.ToString());
                    log.Write("    S3 Path: " + s3Path);
                }
            }
        }

        private void CleanEdfs(string dir)
        {
            // Duplicate Exchange collections (e.g. Exchange 365) can break reporting, so keep only the newest one per collection signature

            try
            {
                // First, get a list of any edf dupes
                List<string> edfs = new List<string>();
                // Only top-level *.edf files are considered. With zero or one such file, nothing
                // is read or deleted.
                foreach (string f in Directory.GetFiles(dir, "*.edf"))
                {
                    edfs.Add(f);
                }

                if (edfs.Count > 1)
                {
                    // Read one at a time, parsing for correct key, and get newest
                    Dictionary<string, DataFile> res = new Dictionary<string, DataFile>();
                    log.Write("More than 1 EDF file is in the folder: + " + dir + ". Reading files to remove duplicate Exchange Server collections...");
                    foreach (var edf in edfs)
                    {
                        try
                        {
                            log.Write("  Processing: " + edf);
                            string edfDat = "";
                            // Reads edf/edf.dat from inside the archive. An empty result skips the
                            // file and keeps it.
                            Zip.GetFileContentsFromZip(edf, "edf/edf.dat", ref edfDat);

                            if (edfDat == "") { continue; }

                            // Files without a runDateFormattedUtc value are kept and never
                            // compared.
                            string dat = MyUtility.GetStringBetween(edfDat, "<runDateFormattedUtc>", "<").Trim();

                            if (dat == "")
                            {
                                log.Write("    Data from older collection that does not support comparing for duplicates.");
                                continue;
                            }

                            string exVer = MyUtility.GetStringBetween(edfDat, "<exchangeVersion>", "<").Trim();
                            log.Write("    Exchange Version: " + exVer);
                            log.Write("    Date: " + dat);

                            string baseKey = "";

                            // For example, version 365 with settingUser u gives key 365-u, version
                            // 2003 with server s gives 2003-s, and any other version v gives
                            // v-<machine>-<domain>.
                            if (exVer == "365")
                            {
                                // Exchange 365 -- user + version
                                string user = MyUtility.GetStringBetween(edfDat, "<settingUser>", "<").Trim();
                                log.Write("    User: " + user);

                                baseKey = String.Format("{0}-{1}", exVer, user);
                            }
                            else if(exVer == "2003")
                            {
                                // Exchange 2003 -- server + version
                                string server = MyUtility.GetStringBetween(edfDat, "<settingServer>", "<").Trim();
                                log.Write("    Server: " + server);

                                baseKey = String.Format("{0}-{1}", exVer, server);
                            }
                            else
                            {
                                // exchange 2007+ -- machineName + userDomain + version
                                string machineName = MyUtility.GetStringBetween(edfDat, "<machineName>", "<").Trim();
                                string userDomain = MyUtility.GetStringBetween(edfDat, "<userDomain>", "<").Trim();
                                log.Write("    Machine Name: " + machineName);
                                log.Write("    User Domain: " + userDomain);

                                baseKey = String.Format("{0}-{1}-{2}", exVer, machineName, userDomain);
                            }

                            log.Write("    Base Key: " + baseKey);

                            // Only the newest file per key survives. When dates are equal, the
                            // file listed later is the one deleted.
                            if (res.ContainsKey(baseKey))
                            {
                                log.Write("    DUP found.");
                                var dataFile = new DataFile(edf, dat);
                                if (dataFile.utcDateTime > res[baseKey].utcDateTime)
                                {
                                    log.Write("    This file is newer than the previous. Removing previous: " + res[baseKey].filePath);
                                    MyUtility.FileDelete(res[baseKey].filePath);
                                    res[baseKey] = dataFile;
                                }
                                else
                                {
                                    log.Write("    This file is older than the previous. Removing this one: " + dataFile.filePath);
                                    MyUtility.FileDelete(dataFile.filePath);
                                }
                            }
                            else
                            {
                                res.Add(baseKey, new DataFile(edf, dat));
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads every top-level output file whose lower-cased extension is in reportExts into
        /// memory. Unreadable files are logged and skipped.
        /// </summary>
        private List<NetworkDetectiveInspector.ReporterTransferService.IndocFile> GetInDocFiles(string reportFolder)
        {
            List<NetworkDetectiveInspector.ReporterTransferService.IndocFile> inDocFiles = new List<NetworkDetectiveInspector.ReporterTransferService.IndocFile>();

            foreach (var f in Directory.GetFiles(reportFolder))
            {
                try
                {
                    FileInfo fi = new FileInfo(f);
                    if (reportExts.Contains(fi.Extension.ToLower()))
                    {
                        var inDocFile = new NetworkDetectiveInspector.ReporterTransferService.IndocFile();
                        inDocFile.FileName = fi.Name;
                        inDocFile.FileBytes = File.ReadAllBytes(f);
            
                        inDocFiles.Add(inDocFile);                 
                    }
                }
                catch (Exception ex)
                {
                    log.Write(ex.ToString());
                }
            }


            return inDocFiles;

        }


        /// <summary>
        /// Uploads one file per call by reusing a single-element list, with up to maxTries attempts
        /// each. A file that fails every attempt is skipped and the rest continue, all under the
        /// same set name.
        /// </summary>
        public void PutClientViewReportSetWrapper(string accountId, string siteName, string reportSetName, List<NetworkDetectiveInspector.ReporterTransferService.IndocFile> indocFiles, Log log, string reportUser, string reportPwd)
        {
            List<NetworkDetectiveInspector.ReporterTransferService.IndocFile> uploadingFiles = new List<NetworkDetectiveInspector.ReporterTransferService.IndocFile>();

            foreach (var indocFile in indocFiles)
            {
                try
                {
                    uploadingFiles.Clear();
                    uploadingFiles.Add(indocFile);
                    log.Write("    Uploading file " + indocFile.FileName + ", bytes = " + indocFile.FileBytes.Length);

                    for (int i = 1; i <= maxTries; i++)
                    {
                        try
                        {
                            if (i != 1)
                            {
                                Thread.Sleep(triesSleepMs);
                            }

                            log.Write("      Try " + i.ToString() + " of " + maxTries.ToString() + "...");

                            byte[] response = null;
                            NetworkDetectiveInspector.ReporterTransferService.ReporterTransferClient reporterTransfer = new NetworkDetectiveInspector.ReporterTransferService.ReporterTransferClient();

                            string result = "";
                            string cipher = Work.wsCipher;
                            string domain = Work.wsDomain;
                            string site = siteName;
                            string user = reportUser;
                            string pwd = reportPwd;
                            string setName = reportSetName;
                            var fileArray = uploadingFiles.ToArray();
                            reporterTransfer.PutClientViewReportSet(ref cipher, ref domain, ref fileArray, ref result, ref pwd, ref setName, ref site, ref user, ref response);
                            log.Write("      Success.");
                            break;
                        }
                        catch (Exception ex)
                        {
                            log.Write("      " + ex.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Write(ex.Message);
                }
            }
        }

    }
}
