/*
 * Builds and delivers admin notifications for scan completion, failed scans and notification
 * errors. Each path loads or receives settings and tests its alert bit. It then writes plain-text
 * and HTML copies of the message into a per-task folder under the repository base and optionally
 * copies run logs there. FinishAdminMessage zips that folder as an attachment, emails the
 * plain-text body and records the outcome in a meta file. When forSds is set, scan events are
 * handed to AdminMessagesForSds instead. AdminMessageWrapper separately records a message in the
 * audit store and posts it to the portal with retries, and WriteFile/ReadFile persist a
 * marker-delimited text form of a message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NetworkDetectiveInspector.Threads.Tasks;
using NetworkDetectiveHelper.Util.Appliance;
using NetworkDetectiveInspector.Threads.CommandRunner;
using Utility;
using static System.String;

namespace NetworkDetectiveInspector
{
    public class AdminMessages
    {
        /// <summary>
        /// Opens html, head and body; the caller appends its content and must then call
        /// AddHtmlBottom to close body and html.
        /// </summary>
        private static void AddHtmlTop(StringBuilder sb, string siteName)
        {
            sb.AppendLine("<html>");
            sb.AppendLine("  <head>");
            sb.AppendLine("    <style type=\"text/css\">");
            sb.AppendLine("      .noreply { font-size:14px; font-style:italic; }");
            sb.AppendLine("      p + ul { margin-top: -10px; }");
            sb.AppendLine("    </style>");
            sb.AppendLine("  </head>");
            sb.AppendLine("  <body style=\"font-family: Calibri, Sans-Serif;\">");
            sb.AppendLine("    Site: " + siteName + "</br>");
            // Work.deviceId is shared static state, so every message built in this process shows
            // the same appliance id.
            sb.AppendLine("    Appliance ID: " + Work.deviceId + "</br>");
        }

        private static void AddHtmlBottom(StringBuilder sb)
        {
            sb.AppendLine("  </body>");
            sb.AppendLine("</html>");
        }

        /// <summary>
        /// Exceptions are caught and written to the log, so a failure to build or send the notice
        /// never reaches the scan that called this.
        /// </summary>
        public static void ScanCompletion(Task task, string scanType, Log log, bool forSds)
        {
            try
            {
                if (task == null)
                {
                    return;  // shouldn't happen...
                }

                // The SDS path skips the SMTP and alert-flag checks entirely and posts straight to
                // the portal.
                if (forSds)
                {
                    AdminMessagesForSds.ScanCompletion(task, scanType, log);
                    return;
                }

                // Check if admin messages are wanted...
                log.Write("Checking if admin messages are wanted for scan completion...");

                SmtpSettings smtpSettings = new SmtpSettings();
                smtpSettings.Load(task);

                AdminMessageSettings amSettings = new AdminMessageSettings();
                amSettings.Load(task);
                if (amSettings.haveSettings)
                {
                    // Bitwise test: any nonzero result means the ScanCompletion bit is set,
                    // whatever other alert bits are also on.
                    if ((amSettings.alerts & AdminMessageAlerts.ScanCompletion) > 0)
                    {
                        log.Write("Scan completion admin message is enabled.");
                        log.Write("Alert From Address: " + smtpSettings.alertFrom);

                        // Create admin messages folder and message...
                        log.Write("Generating admin message for scan type: " + scanType);
                        // Example: site "Acme", task id 42 gives repositoryBase +
                        // "Acme\admin-msgs\42\"; repositoryBase is concatenated directly, so it
                        // must end with a backslash.
                        string reposBase = Work.repositoryBase + task.siteName + "\\admin-msgs\\" + task.id + "\\";

                        log.Write("Create admin messages repository folder...");
                        // The folder is deleted and recreated so that files left by an earlier
                        // message for the same task id are not zipped into this attachment.
                        MyUtility.DeleteDir(reposBase, 2000);
                        MyUtility.CreateDir(reposBase, 2000);

                        // Plaintext admin message...
                        log.Write("Create plain text message file...");
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Site: " + task.siteName);
                        sb.AppendLine("Detector ID: " + Work.deviceId);
                        sb.AppendLine("");
                        sb.AppendLine("Scan completed successfully.");
                        File.WriteAllText(reposBase + "AdminMessage.txt", sb.ToString());
                        // Only the plain-text version becomes the email body; the HTML copy is
                        // just written to disk.
                        string body = sb.ToString();
                        sb.Clear();

                        // Html admin message...
                        log.Write("Create html message file...");
                        AddHtmlTop(sb, task.siteName);
                        sb.AppendLine("    <p>Scan completed successfully.</p>");
                        AddHtmlBottom(sb);

                        File.WriteAllText(reposBase + "AdminMessage.html", sb.ToString());

                        // Logs are copied into the message folder because FinishAdminMessage zips
                        // that whole folder as the attachment.
                        if (amSettings.includeRunLog)
                        {
                            log.Write("Include run logs is enabled.");
                            string sourceLogFolder = "";
                            if (scanType == "level 1")
                            {
                                // Nda logs...
                                log.Write("Getting level 1 scan logs...");
                                // Relative path, so it is resolved against the process's current
                                // working directory.
                                sourceLogFolder = @"tmp\ndc\";
                                CopyFilesWithFilter(sourceLogFolder, reposBase, "*.txt");
                                CopyFilesWithFilter(sourceLogFolder, reposBase, "*.log");
                                CopyFilesWithFilter(sourceLogFolder, reposBase, "*.ndp");
                            }
                            else if (scanType == "level 2")
                            {
                                // Level 2 scan log...
                                log.Write("Getting level 2 scan logs...");
                                // The level 2 branch copies only the two status files from
                                // Work.rfshareBase.
                                sourceLogFolder = @"tmp\openvas\";
                                MyUtility.CopyFile(Work.rfshareBase + "runscan.txt", reposBase + "runscan.txt");
                                MyUtility.CopyFile(Work.rfshareBase + "scanstatus.txt", reposBase + "scanstatus.txt");
                            }
                            else
                            {
                                log.Write("Unknown scan type to include logs. Scan type: " + scanType);
                            }


                        }
                        else
                        {
                            log.Write("Include run logs is disabled.");
                        }

                        // Runs whether or not any log copy succeeded; CopyFilesWithFilter swallows
                        // its own errors.
                        FinishAdminMessage(task.id.ToString(), amSettings, smtpSettings, reposBase, log, body);
                    }
                    else
                    {
                        log.Write("Scan completion admin message is disabled.");
                    }
                }
                else
                {
                    log.Write("Admin messages are not wanted at this time.");
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Wraps the single message in a one-item list so both overloads share one path.
        /// </summary>
        public static void FailedScan(Task task, string errorMsg, string scanType, Log log, bool forSds)
        {
            List<string> errors = new List<string>();
            errors.Add(errorMsg);
            FailedScan(task, errors, scanType, log, forSds);
        }

        /// <summary>
        /// Same flow as ScanCompletion, gated on the FailedScans bit, and the message lists every
        /// error; a null list throws inside the try and is only logged.
        /// </summary>
        public static void FailedScan(Task task, List<string> errorMsgs, string scanType, Log log, bool forSds)
        {
            try
            {
                if (task == null)
                {
                    return;  // shouldn't happen...
                }

                if (forSds)
                {
                    AdminMessagesForSds.FailedScan(task, errorMsgs, scanType, log);
                    return;
                }

                // Check if admin messages are wanted...
                log.Write("Checking if admin messages are wanted for failed scans...");

                SmtpSettings smtpSettings = new SmtpSettings();
                smtpSettings.Load(task);

                AdminMessageSettings amSettings = new AdminMessageSettings();
                amSettings.Load(task);
                if (amSettings.haveSettings)
                {
                    if ((amSettings.alerts & AdminMessageAlerts.FailedScans) > 0)
                    {
                        log.Write("Failed scans admin message is enabled.");

                        // Create admin messages folder and message...
                        log.Write("Generating admin message for scan type: " + scanType);
                        string reposBase = Work.repositoryBase + task.siteName + "\\admin-msgs\\" + task.id + "\\";

                        log.Write("Create admin messages repository folder...");
                        MyUtility.DeleteDir(reposBase, 2000);
                        MyUtility.CreateDir(reposBase, 2000);

                        // Plaintext admin message...
                        log.Write("Create plain text message file...");
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Site: " + task.siteName);
                        sb.AppendLine("Detector ID: " + Work.deviceId);
                        sb.AppendLine("");
                        sb.AppendLine("The following errors were encountered during the most recent scan:");
                        foreach (string err in errorMsgs)
                        {
                            sb.AppendLine("  - " + err);
                        }

                        File.WriteAllText(reposBase + "AdminMessage.txt", sb.ToString());
                        string body = sb.ToString();
                        sb.Clear();

                        // Html admin message...
                        AddHtmlTop(sb, task.siteName);
                        sb.AppendLine("    <p>The following errors were encountered during the most recent scan:</p>");
                        sb.AppendLine("    <ul style=\"list-style-type:disc\">");
                        foreach (string err in errorMsgs)
                        {
                            sb.AppendLine("      <li>" + err + "</li>");
                        }
                        sb.AppendLine("    </ul>");
                        AddHtmlBottom(sb);
                        File.WriteAllText(reposBase + "AdminMessage.html", sb.ToString());

                        if (amSettings.includeRunLog)
                        {
                            log.Write("Include run logs is enabled.");
                            string sourceLogFolder = "";
                            if (scanType == "level 1")
                            {
                                // Nda logs...
                                log.Write("Getting level 1 scan logs...");
                                sourceLogFolder = @"tmp\ndc\";
                                CopyFilesWithFilter(sourceLogFolder, reposBase, "*.txt");
                                CopyFilesWithFilter(sourceLogFolder, reposBase, "*.log");
                                CopyFilesWithFilter(sourceLogFolder, reposBase, "*.ndp");
                            }
                            else if (scanType == "level 2")
                            {
                                // Level 2 scan log...
                                log.Write("Getting level 2 scan logs...");
                                sourceLogFolder = @"tmp\openvas\";
                                MyUtility.CopyFile(Work.rfshareBase + "runscan.txt", reposBase + "runscan.txt");
                                MyUtility.CopyFile(Work.rfshareBase + "scanstatus.txt", reposBase + "scanstatus.txt");
                            }
                            else
                            {
                                log.Write("Unknown scan type to include logs. Scan type: " + scanType);
                            }


                        }
                        else
                        {
                            log.Write("Include run logs is disabled.");
                        }

                        FinishAdminMessage(task.id.ToString(), amSettings, smtpSettings, reposBase, log, body);
                    }
                    else
                    {
                        log.Write("Failed scans admin message is disabled.");
                    }
                }
                else
                {
                    log.Write("Admin messages are not wanted at this time.");
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Copies the files of one directory that match a search pattern such as "*.txt" into dst,
        /// without recursion. Any failure, for example a missing src folder, silently stops the
        /// remaining copies.
        /// </summary>
        public static void CopyFilesWithFilter(string src, string dst, string ext)
        {
            try
            {
                // Make sure a trailing backslash exists.
                if (!dst.EndsWith(@"\"))
                {
                    dst += @"\";
                }

                // Retrieve filenames of all files that have filter extension...
                string[] filePaths = Directory.GetFiles(src, ext);
                foreach (string filePath in filePaths)
                {
                    // Copy the file...
                    FileInfo fi = new FileInfo(filePath);
                    string dstPath = dst + fi.Name;
                    MyUtility.CopyFile(filePath, dstPath);
                }
            }
            catch { }
        }

        /// <summary>
        /// Serializes the recipients, alert mask, subject, send time and send error into
        /// AdminMessage.meta inside the message folder; errors are logged, not thrown.
        /// </summary>
        public static void CreateAdminMessageMetaFile(string reposBase, AdminMessageSettings adminMessageSettings, string emailSendingError, DateTime timeSent, Log log)
        {
            try
            {
                // Only the exact result text "Email sent." counts as success and is stored as an
                // empty SentError; any other text is kept as the error.
                if (emailSendingError == "Email sent.")
                {
                    // This is a successful case, no need for this info...
                    emailSendingError = "";
                }

                log.Write("Creating meta file...");

                // File info...
                string fname = reposBase + @"\" + "AdminMessage.meta";

                AdminMessageMetaInfo info = new AdminMessageMetaInfo();
                info.Recipients = adminMessageSettings.recipients;
                info.MessageAlert = adminMessageSettings.alerts;
                info.Subject = adminMessageSettings.subject;
                info.TimeSent = timeSent;
                info.SentError = emailSendingError;

                // Serialize metaData to XML...
                byte[] data = AdminMessageMetaInfo.MetaInfoToBytes(info);

                // Write Meta file...
                File.WriteAllBytes(fname, data);
                log.Write("Done.");
            }
            catch (Exception ex)
            {
                log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Sends the plain-text body to the configured recipients, optionally attaching a zip of
        /// the message folder. It always ends by writing the meta file, also when no mail is sent.
        /// </summary>
        private static void FinishAdminMessage(string id, AdminMessageSettings adminMessageSettings, SmtpSettings smtpSettings, string reposBase, Log log, string emailBody)
        {
            string res = "";
            // When recipients are empty this call time is what the meta file records; otherwise it
            // is reset just before sending.
            DateTime timeSent = DateTime.Now;

            // check for recipients...
            if (adminMessageSettings.recipients != "")
            {
                // Create recipients list...
                List<string> recipients = MyUtility.CleanupEmailToList(adminMessageSettings.recipients);

                    // If zipping fails after the name is set, the mail still goes out, with this
                    // name but a null buffer.
                    string attachmentName = "";
                    byte[] logAttachBuffer = null;

                    if (adminMessageSettings.includeRunLog)
                    {
                        try
                        {
                            attachmentName = "AdminMessageLogs-" + id + ".zip";
                            // The zip is built under tmp\ rather than inside reposBase, so the
                            // archive does not sit in the folder being compressed; it is deleted
                            // once read into memory.
                            string fullAttachmentPath = @"tmp\" + attachmentName;
                            // zip up attachment...
                            Zip.CompressFolderWithRemovedStartingPath(fullAttachmentPath, reposBase);
                            // load log files for attachments...
                            logAttachBuffer = File.ReadAllBytes(fullAttachmentPath);

                            MyUtility.FileDelete(fullAttachmentPath);
                        }
                        catch (Exception ex)
                        {
                            log.Write("Failed to create attachment zip. " + ex.Message);
                        }
                    }

                    // Taken after the zip work so the meta file records the moment of sending, not
                    // of preparation.
                    timeSent = DateTime.Now;

                    // send with logs attached...
                    res = SmtpHelper.SendEmailWrapper(smtpSettings.adminNoticeFrom, recipients, new List<string>(), new List<string>(), adminMessageSettings.subject, emailBody, logAttachBuffer, attachmentName, "  ", smtpSettings, log, smtpSettings.adminNoticeFromDisplayname);
            }
            else
            {
                res = "Recipients list is empty, skipping admin message notification.";
                log.Write(res);
            }

            // meta data file...
            AdminMessages.CreateAdminMessageMetaFile(reposBase, adminMessageSettings, res, timeSent, log);
        }


        /// <summary>
        /// Reports failed notification emails; errorMapping maps recipient text to its error
        /// message, and the caller passes settings already loaded rather than a task.
        /// </summary>
        public static void NotificationError(string siteName, string id, SmtpSettings smtpSettings, AdminMessageSettings adminMessageSettings, Log log, Dictionary<string, string> errorMapping, string logFolder)
        {
            try
            {
                if ((smtpSettings == null) || (adminMessageSettings == null))
                {
                    return;
                }

                // Make sure we're not using custom SMTP (on a copy: the caller goes on with its own)...
                smtpSettings = smtpSettings.Clone();
                smtpSettings.useCustom = false;

                // Check if admin messages are wanted...
                log.Write("Checking if admin messages are wanted for notification errors...");

                if (adminMessageSettings.haveSettings)
                {
                    if ((adminMessageSettings.alerts & AdminMessageAlerts.EmailNotificationError) > 0)
                    {
                        // Both placeholders are replaced per entry; for example key "Recipient1"
                        // and value "timeout" give "...email to Recipient1. Error Message:
                        // timeout".
                        string nfyErrorTextFormat =
                            "[NOTIFICATION ERROR] A error was encountered while attempting to send a notification email to RECIPIENTS_DATA. Error Message: ERROR_DATA";

                        log.Write("Notification error admin message is enabled.");

                        // Create admin messages folder and message...
                        log.Write("Generating admin message for notification error...");
                        string reposBase = Work.repositoryBase + siteName + "\\admin-msgs\\" + id + "\\";

                        log.Write("Create admin messages repository folder...");
                        MyUtility.DeleteDir(reposBase, 2000);
                        MyUtility.CreateDir(reposBase, 2000);

                        // Plaintext admin message...
                        log.Write("Create plain text message file...");
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Site: " + siteName);
                        sb.AppendLine("Detector ID: " + Work.deviceId);
                        sb.AppendLine("");
                        foreach (KeyValuePair<string, string> kvp in errorMapping)
                        {
                            sb.AppendLine(nfyErrorTextFormat.Replace("RECIPIENTS_DATA", kvp.Key).Replace("ERROR_DATA", kvp.Value));
                        }
                        File.WriteAllText(reposBase + "AdminMessage.txt", sb.ToString());
                        string body = sb.ToString();
                        sb.Clear();

                        // Html admin message...
                        AddHtmlTop(sb, siteName);
                        foreach (KeyValuePair<string, string> kvp in errorMapping)
                        {
                            sb.AppendLine(
                                "    <p>" +
                                nfyErrorTextFormat.Replace("RECIPIENTS_DATA", kvp.Key)
                                    .Replace("ERROR_DATA", kvp.Value) + "</p>");
                        }
                        AddHtmlBottom(sb);

                        File.WriteAllText(reposBase + "AdminMessage.html", sb.ToString());

                        // An empty logFolder skips log copying even when run logs are enabled;
                        // this path copies .txt, .config and .html files.
                        if (adminMessageSettings.includeRunLog && logFolder != "")
                        {
                            log.Write("Include run logs is enabled.");
                            CopyFilesWithFilter(logFolder, reposBase, "*.txt");
                            CopyFilesWithFilter(logFolder, reposBase, "*.config");
                            CopyFilesWithFilter(logFolder, reposBase, "*.html");
                        }
                        else
                        {
                            log.Write("Include run logs is disabled.");
                        }

                        FinishAdminMessage(id, adminMessageSettings, smtpSettings, reposBase, log, body);
                    }
                    else
                    {
                        log.Write("Notification error admin message is disabled.");
                    }
                }
                else
                {
                    log.Write("Admin messages are not wanted at this time.");
                }
            }
            catch (Exception ex)
            {
                log.Write(ex.ToString());
            }
        }


        /// <summary>
        /// True when ndaType is "DET" in any letter case, or when siteType is not the empty string;
        /// a null siteType also counts as set. A null ndaType throws inside the try, so the result
        /// is false even if siteType is set.
        /// </summary>
        public static bool WantScanAdminMsg(string ndaType, string siteType)
        {
            try {
                if (ndaType.ToUpper() == "DET")  // type DET identifies a detector
                {
                    return true;
                }
                if (siteType != "")  // if set, means appliance, otherwise its a detector
                {
                    return true;
                }
            } catch { }
            return false;
        }

        /// <summary>
        /// Reads both values from the task's site parameters; any exception yields false, so
        /// missing parameters mean no scan admin message.
        /// </summary>
        public static bool WantScanAdminMsg(Task task)
        {
            try
            {
                string siteType = task.siteParameters.GetKeyNoncase("SITETYPE");
                string ndaType = task.siteParameters.GetKeyNoncase("APPLIANCE_TYPE");
                return WantScanAdminMsg(ndaType, siteType);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Same lookup as the Task overload, taken from a command's site parameters.
        /// </summary>
        public static bool WantScanAdminMsg(Cmd cmd)
        {
            try
            {
                string siteType = cmd.siteParameters.GetKeyNoncase("SITETYPE");
                string ndaType = cmd.siteParameters.GetKeyNoncase("APPLIANCE_TYPE");
                return WantScanAdminMsg(ndaType, siteType);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// accountId defaults to empty, which makes the wrapper use the device-id portal call.
        /// </summary>
        public static void AdminMessageWrapper(String taskId, String siteName, String src, String msg, String details, Log log, String accountId = "")
        {
            AdminMsg adminMsg = new AdminMsg
            {
                taskId = taskId,
                siteName = siteName,
                src = src,
                msg = msg,
                details = details,
                accountId = accountId
            };
            AdminMessageWrapper(adminMsg, log);
        }

        /// <summary>
        /// Records the message in the audit store, then posts it to the portal and updates the
        /// audit entry with the transfer outcome. The outer catch swallows everything, so a null
        /// details or a failed audit write quietly ends the call.
        /// </summary>
        public static void AdminMessageWrapper(AdminMsg adminMsg, Log log)
        {

            try
            {
                // include refid in the message if not there
                string refid = String.Format("ref #{0}", adminMsg.taskId);
                // Mutates the caller's object; for task id 42 it appends " (ref #42)", and the
                // Contains check keeps a repeat call from adding the tag twice.
                if (!adminMsg.details.Contains(refid))
                {
                    adminMsg.details = adminMsg.details + " (" + refid + ")";
                }

                // Add to Audit db for bridging
                Audit.AddAdminMsg(adminMsg);

                log.Write("Generating admin message for source: " + adminMsg.src);
                log.Write("  Message: " + adminMsg.msg);
                log.Write("  Details: " + adminMsg.details);

                // Retries until one call succeeds or, after a failure, more than five minutes have
                // elapsed, sleeping five seconds between tries; with instantly failing calls that
                // is roughly 60 attempts.
                Stopwatch retryTimer = new Stopwatch();
                retryTimer.Start();
                TimeSpan maxt = new TimeSpan(0, 5, 0);
                String transfer = "Success.";
                while (true)
                {
                    log.Write("Uploading results...");
                    // Reset on every attempt so the logged and audited value reflects only the
                    // last try.
                    transfer = "Success.";
                    try
                    {
                        ndportal.ndportal_ws portalws = Work.GetNdPortalWs();

                        // this call requires the account_id to be passed in the site parameters from device.config
                        if (IsNullOrEmpty(adminMsg.accountId))
                        {
                            portalws.AddAdminEvent(adminMsg.siteName, Work.deviceId, adminMsg.src, adminMsg.msg, adminMsg.details, Version.useStaging, Version.useDev);
                        }
                        else
                        {
                            portalws.AddAdminEvent2(adminMsg.accountId, adminMsg.siteName, adminMsg.src, adminMsg.msg, adminMsg.details);
                        }
                        break;
                    }
                    catch (Exception ex) { transfer = "Failed. " + ex.Message; }
                    if (retryTimer.Elapsed > maxt) break;
                    System.Threading.Thread.Sleep(5000);
                }
                retryTimer.Stop();
                log.Write("  Transfer: " + transfer);
                // The audit row is keyed by taskId, so messages sharing a task id update the same
                // key.
                Audit.UpdateAdminMsg(adminMsg.taskId, "transfer", transfer);

            } catch { }
        }

        /// <summary>
        /// Builds a message and, when fname is given, also saves it. WriteFile swallows its own
        /// errors, so a failed write still returns the message; null comes back only if building it
        /// throws.
        /// </summary>
        public static AdminMsg CreateAdminMsg(String fname, String taskId, String siteName, String src, String msg, String details)
        {

            try {
                AdminMsg adminMsg = new AdminMsg
                {
                    taskId = taskId,
                    siteName = siteName,
                    src = src,
                    msg = msg,
                    details = details
                };

                if (!String.IsNullOrEmpty(fname))
                    WriteFile(fname, adminMsg);

                return adminMsg;

            } catch { }
            return null;
        }

        /// <summary>
        /// Writes three sections, each opened by "## SRC ##", "## MSG ##" or "## DETAILS ##" and
        /// closed by "## END ##", which is the layout ReadFile parses.
        /// </summary>
        public static void WriteFile(String fname, AdminMsg adminMsg)
        {
            try {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("## SRC ##");
                sb.AppendLine(adminMsg.src);
                sb.AppendLine("## END ##");

                sb.AppendLine("## MSG ##");
                sb.AppendLine(adminMsg.msg);
                sb.AppendLine("## END ##");

                sb.AppendLine("## DETAILS ##");
                sb.AppendLine(adminMsg.details);
                sb.AppendLine("## END ##");

                File.WriteAllText(fname, sb.ToString());
            } catch { }
        }

        /// <summary>
        /// Task id and site name come from the task, not the file; the three sections are taken
        /// between their start markers and "## END ##" and trimmed. Any failure, such as a missing
        /// file, returns null.
        /// </summary>
        public static AdminMsg ReadFile(Task task, String fname)
        {
            try {
                String data = File.ReadAllText(fname);

                AdminMsg adminMsg = new AdminMsg
                {
                    taskId = task.id.ToString(),
                    siteName = task.siteName
                };

                adminMsg.src = MyUtility.GetStringBetween(data, "## SRC ##", "## END ##").Trim();
                adminMsg.msg = MyUtility.GetStringBetween(data, "## MSG ##", "## END ##").Trim();
                adminMsg.details = MyUtility.GetStringBetween(data, "## DETAILS ##", "## END ##").Trim();

                return adminMsg;

            } catch { }
            return null;
        }

    }
}
