using System;
using System.Collections.Generic;
using Utility;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// Sends mail through the site's SMTP server or the backend's mail service. Shape only until issue 10.
    /// </summary>
    public static class SmtpHelper
    {
        public static string SendEmailWrapper(string from, List<string> to, List<string> cc, List<string> bcc, string subject, string body, byte[] attachment, string attachmentName, string logIndent, SmtpSettings smtpSettings, Log log, string fromDisplayName)
        {
            throw new NotImplementedException("issue 10: SmtpHelper.SendEmailWrapper");
        }

        public static string SendEmailViaWs(string from, string fromDisplayName, List<string> to, List<string> cc, List<string> bcc, string subject, string body, byte[] attachment, string attachmentName)
        {
            throw new NotImplementedException("issue 10: SmtpHelper.SendEmailViaWs");
        }
    }
}
