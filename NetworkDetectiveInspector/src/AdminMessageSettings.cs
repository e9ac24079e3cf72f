/*
 * Loads the admin-message options from either a task's site parameters or an XML TaskSiteParams
 * element. The fields start at safe defaults, and haveSettings is raised only when an integer
 * alert mask is found. Callers check haveSettings before trusting the other fields.
 */
using System;
using NetworkDetectiveHelper.Util.Appliance;
using NetworkDetectiveInspector.Threads.Tasks;
using Utility;

namespace NetworkDetectiveInspector
{
    public class AdminMessageSettings
    {
        /// <summary>
        /// Set only after the alert value parses as an integer, so false means every other field
        /// still holds its default.
        /// </summary>
        public bool haveSettings = false;
        public bool includeRunLog = false;
        public string recipients = "";
        public string subject = "";
        /// <summary>
        /// Flags value; callers test single bits with a bitwise AND, so several alerts can be
        /// enabled at once.
        /// </summary>
        public AdminMessageAlerts alerts;

        /// <summary>
        /// Every exception is swallowed, so a failed load leaves the object at its defaults with
        /// haveSettings false.
        /// </summary>
        public void Load(Task task)
        {
            try
            {
                if ((task.siteParameters == null) || (task.siteParameters.Count < 1))
                {
                    return;
                }

                string val = task.siteParameters.GetValueFromDictionary(DetectorParameters.ADMIN_MESSAGE_ALERTS, "");
                int alertsInt;
                // The alert mask gates everything else: if it is missing or not numeric,
                // recipients, subject and the run-log flag are never read.
                if (int.TryParse(val, out alertsInt))
                {
                    alerts = (AdminMessageAlerts)alertsInt;

                    // Lower-cased before the comparison, so "True" or "TRUE" enable run logs; any
                    // other text leaves the flag false.
                    val = task.siteParameters.GetValueFromDictionary(DetectorParameters.ADMIN_OPTION_INCLUDE_RUN_LOG, "").ToLower();
                    if (val == "true")
                    {
                        includeRunLog = true;
                    }

                    recipients = task.siteParameters.GetValueFromDictionary(DetectorParameters.ADMIN_MESSAGE_RECIPIENTS, "");
                    subject = task.siteParameters.GetValueFromDictionary(DetectorParameters.ADMIN_MESSAGE_SUBJECT, "");

                    haveSettings = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// XML variant; unlike the task overload it has no try/catch, so exceptions reach the
        /// caller, and it trims every value it reads.
        /// </summary>
        public void Load(System.Xml.Linq.XElement root)
        {
            if (root.Element("TaskSiteParams").XnodeExists() && root.Element("TaskSiteParams").Element("adminmessagealerts").XnodeExists())
            {
                string val = root.Element("TaskSiteParams").Element("adminmessagealerts").GetXnodeValue().Trim().ToLower();
                int alertsInt;
                if (int.TryParse(val, out alertsInt))
                {
                    alerts = (AdminMessageAlerts)alertsInt;

                    val = root.Element("TaskSiteParams").Element("adminmessageincluderunlog").GetXnodeValue().Trim().ToLower();
                    if (val == "true")
                    {
                        includeRunLog = true;
                    }

                    recipients = root.Element("TaskSiteParams").Element("adminmessagerecipients").GetXnodeValue().Trim();
                    subject = root.Element("TaskSiteParams").Element("adminmessagesubject").GetXnodeValue().Trim();

                    haveSettings = true;
                }
            }
        }
   }
}
