/*
 * Holds a site's SMTP server, port, security mode, credentials and the sender addresses for
 * alerts, reports and admin notices. The Task overload and the XML overload each build a string
 * dictionary, from the task's site parameters or from the TaskSiteParams children. They then hand
 * it to the private overload, which looks up every value by DetectorParameters key, ignoring case.
 * Clone returns a memberwise copy. Every field is a bool, an int or an immutable string, so
 * changing the copy leaves the original untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NetworkDetectiveHelper.Util.Appliance;
using NetworkDetectiveInspector.Threads.Tasks;
using Utility;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// A site's mail settings, from the task's site parameters or from a queued config's
    /// TaskSiteParams (the same names, any case).
    /// </summary>
    public class SmtpSettings
    {
        /// <summary>
        /// Read by SmtpHelper.SendEmailWrapper to choose the site's SMTP server over the mail
        /// service.
        /// </summary>
        public bool useCustom = false;
        public string server = "";
        public int port = 25;
        public string security = "";
        public string username = "";
        public string password = "";
        public string alertFrom = "";
        public string alertFromDisplayname = "";
        public string reportFrom = "";
        public string reportFromDisplayname = "";
        public string adminNoticeFrom = "";
        public string adminNoticeFromDisplayname = "";

        /// <summary>
        /// Always loads with forRs false, so here only the explicit flag can turn useCustom on.
        /// </summary>
        public void Load(Task task)
        {
            Load(task.siteParameters ?? new Dictionary<string, string>(), false);
        }

        /// <summary>
        /// forRs: a report server has no backend mail service, so the site's server is used
        /// whenever one is named.
        /// </summary>
        public void Load(XElement root, bool forRs)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            // Without a TaskSiteParams element the dictionary stays empty, and Load still runs and
            // overwrites every field from it.
            XElement site = root.Element("TaskSiteParams");
            if (site != null)
            {
                foreach (XElement e in site.Elements())
                {
                    // Only the element's local name is used, so namespaces are ignored. A repeated
                    // name keeps its last value. Values are trimmed.
                    p[e.Name.LocalName] = e.Value.Trim();
                }
            }
            Load(p, forRs);
        }

        /// <summary>
        /// A port that is no number gives 25.
        /// </summary>
        private void Load(Dictionary<string, string> p, bool forRs)
        {
            // The server is trimmed again, because values from task parameters are not trimmed on
            // the way in.
            server = p.GetKeyNoncase(DetectorParameters.SMTP_ADDRESS).Trim();
            // The flag matches "true" in any case. For example, with forRs true and server
            // "smtp.local", useCustom becomes true even when the flag is missing.
            useCustom = p.GetKeyNoncase(DetectorParameters.USE_CUSTOM_SMTP).ToLower() == "true" || (forRs && server != "");
            // A failed TryParse writes 0 into port and replaces the default 25, which is why the
            // next line checks. "abc" gives 0 and then 25, "-5" gives 25, and "587" stays 587.
            int.TryParse(p.GetKeyNoncase(DetectorParameters.SMTP_PORT), out port);
            if (port <= 0) port = 25;
            security = p.GetKeyNoncase(DetectorParameters.SMTP_SECURITY);
            username = p.GetKeyNoncase(DetectorParameters.SMTP_USERNAME);
            password = p.GetKeyNoncase(DetectorParameters.SMTP_PASSWORD);
            alertFrom = p.GetKeyNoncase(DetectorParameters.SMTP_ALERT_FROM);
            alertFromDisplayname = p.GetKeyNoncase(DetectorParameters.SMTP_ALERT_FROM_DISPLAY_NAME);
            reportFrom = p.GetKeyNoncase(DetectorParameters.SMTP_REPORT_FROM);
            reportFromDisplayname = p.GetKeyNoncase(DetectorParameters.SMTP_REPORT_FROM_DISPLAY_NAME);
            adminNoticeFrom = p.GetKeyNoncase(DetectorParameters.SMTP_ADMIN_NOTICE_FROM);
            adminNoticeFromDisplayname = p.GetKeyNoncase(DetectorParameters.SMTP_ADMIN_NOTICE_FROM_DISPLAY_NAME);
        }

        public SmtpSettings Clone()
        {
            return (SmtpSettings)MemberwiseClone();
        }
    }
}
