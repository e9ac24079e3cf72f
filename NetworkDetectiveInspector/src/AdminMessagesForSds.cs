/*
 * Posts scan completion and failure notices straight to the portal as admin events, without the
 * SMTP, settings or repository-folder steps of the email path. Both scan methods format a short
 * message and details string and hand them to AdminMessageWrapper. That method records the message
 * in the audit store, retries the portal call for up to five minutes and writes the transfer
 * result back to the audit entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Utility;
using NetworkDetectiveInspector.Threads.Tasks;

namespace NetworkDetectiveInspector
{
    public class AdminMessagesForSds

    {

        /// <summary>
        /// Same 5-minute, 5-second retry loop as AdminMessages, but always uses the device-id
        /// call (AddAdminEvent), even when an account id is set. It does not add the ref tag to
        /// details.
        /// </summary>
        public static void AdminMessageWrapper(AdminMsg adminMsg, Log log)
        {

            try
            {
                // Add to Audit db for bridging
                Audit.AddAdminMsg(adminMsg);

                log.Write("Generating admin message (sds) for source: " + adminMsg.src);
                log.Write("  Message: " + adminMsg.msg);
                log.Write("  Details: " + adminMsg.details);

                Stopwatch retryTimer = new Stopwatch();
                retryTimer.Start();
                TimeSpan maxt = new TimeSpan(0, 5, 0);
                String transfer = "Success.";
                while (true)
                {
                    log.Write("Uploading results...");
                    transfer = "Success.";
                    try
                    {
                        // Built with the default constructor on each attempt, unlike
                        // AdminMessages, which obtains its client from Work.GetNdPortalWs.
                        ndportal.ndportal_ws portalws = new ndportal.ndportal_ws();
                        portalws.AddAdminEvent(adminMsg.siteName, Work.deviceId, adminMsg.src, adminMsg.msg, adminMsg.details, Version.useStaging, Version.useDev);
                        break;
                    }
                    catch (Exception ex) { transfer = "Failed. " + ex.Message; }
                    if (retryTimer.Elapsed > maxt) break;
                    System.Threading.Thread.Sleep(5000);
                }
                retryTimer.Stop();
                log.Write("  Transfer: " + transfer);
                // The audit entry keeps only the last attempt's result, either "Success." or
                // "Failed. " plus that exception's message.
                Audit.UpdateAdminMsg(adminMsg.taskId, "transfer", transfer);

            } catch { }

        }


        /// <summary>
        /// Has no account id parameter; the wrapper above ignores one anyway.
        /// </summary>
        public static void AdminMessageWrapper(String taskId, String siteName, String src, String msg, String details, Log log)
        {
            AdminMsg adminMsg = new AdminMsg
            {
                taskId = taskId,
                siteName = siteName,
                src = src,
                msg = msg,
                details = details
            };
            AdminMessageWrapper(adminMsg, log);
        }





        /// <summary>
        /// Checks no alert settings, so every call posts a notice; the details are always empty.
        /// </summary>
        public static void ScanCompletion(Task task, string scanType, Log log)
        {
            try
            {
                if (task == null)
                {
                    return;  // shouldn't happen...
                }


                // This line is logged unconditionally, since this path has no setting to test.
                log.Write("Scan completion admin message is enabled.");


                string postMsg = "Scan completed successfully.";
                string postMsgDetails = "";
                AdminMessageWrapper(task.id.ToString(), task.siteName, scanType, postMsg, postMsgDetails, log);

               }
            catch (Exception ex)
            {
                log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// The error list becomes the details text, one "  - " line per error after a heading line;
        /// two errors give three lines. A null list throws and is only logged.
        /// </summary>
        public static void FailedScan(Task task, List<string> errorMsgs, string scanType, Log log)
        {
            try
            {
                if (task == null)
                {
                    return;  // shouldn't happen...
                }


                log.Write("Failed scans admin message is enabled.");

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("The following errors were encountered during the most recent scan:");
                foreach (string err in errorMsgs)
                {
                    sb.AppendLine("  - " + err);
                }

                string postMsg = "Scan completed with failure.";
                string postMsgDetails = sb.ToString();
                AdminMessageWrapper(task.id.ToString(), task.siteName, scanType, postMsg, postMsgDetails, log);
                
            }
            catch (Exception ex)
            {
                log.Write(ex.ToString());
            }
        }


    }
}
