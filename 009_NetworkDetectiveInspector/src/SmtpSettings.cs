using System;
using System.Xml.Linq;
using NetworkDetectiveInspector.Threads.Tasks;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// A site's mail settings. The loaders are shapes until issues 10 (Task) and 12 (XML).
    /// </summary>
    public class SmtpSettings
    {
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

        public void Load(Task task)
        {
            throw new NotImplementedException("issue 10: SmtpSettings.Load");
        }

        public void Load(XElement root, bool forRs)
        {
            throw new NotImplementedException("issue 12: SmtpSettings.Load");
        }
    }
}
