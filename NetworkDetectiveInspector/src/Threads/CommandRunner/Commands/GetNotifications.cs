/*
 * Reads each admin-msgs subfolder of the site under the repository lock and turns its
 * AdminMessage.meta and AdminMessage.txt into one JSON object. It returns them as a JSON array
 * sorted by send time, newest first. The subfolder name becomes the id.
 */
using System;
using System.IO;
using System.Linq;
using NetworkDetectiveHelper.Util.Appliance;
using Newtonsoft.Json.Linq;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// The site's stored admin notifications (admin-msgs\ID\, as AdminMessages writes them), newest
    /// first, as JSON: id, alert, subject, recipients, time sent, send error and the message text.
    /// </summary>
    static class GetNotifications
    {
        public static void Run(Cmd cmd, string threadId, Log log)
        {
            try
            {
                string folder = Path.Combine(SiteRepository.Folder(cmd), "admin-msgs");
                JArray list = new JArray();
                lock (Work.repositoryLock)
                {
                    // Without an admin-msgs folder the list stays empty and the result is "[]".
                    if (Directory.Exists(folder))
                    {
                        foreach (DirectoryInfo di in new DirectoryInfo(folder).GetDirectories())
                        {
                            string meta = Path.Combine(di.FullName, "AdminMessage.meta");
                            // A subfolder without a meta file is skipped silently. One whose meta
                            // cannot be decoded (BytesToMetaInfo returns null) is skipped and
                            // logged.
                            if (!File.Exists(meta)) continue;
                            AdminMessageMetaInfo info = AdminMessageMetaInfo.BytesToMetaInfo(File.ReadAllBytes(meta));
                            if (info == null)
                            {
                                log.Write("Unreadable " + meta);
                                continue;
                            }
                            string text = Path.Combine(di.FullName, "AdminMessage.txt");
                            JObject n = new JObject();
                            n["id"] = di.Name;
                            n["alert"] = info.GetMessageAlert();
                            n["subject"] = info.Subject;
                            n["recipients"] = info.Recipients;
                            n["timeSent"] = info.TimeSent;
                            n["sentError"] = info.SentError;
                            // A missing text file gives an empty message rather than skipping the
                            // notification.
                            n["message"] = File.Exists(text) ? File.ReadAllText(text) : "";
                            list.Add(n);
                        }
                    }
                }
                // Sorting happens after the lock is released. Each timeSent token is cast to
                // DateTime for the comparison, so an object whose value cannot be read as a date
                // throws, and the catch reports that instead of a list.
                cmd.result = new JArray(list.OrderByDescending(n => (DateTime)n["timeSent"])).ToString();
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
