/*
 * Sends one email either through the site's own SMTP server or through the backend mail web
 * service, and returns a result string that the caller logs and gets back. SendEmailWrapper picks
 * the route from SmtpSettings.useCustom. SendEmailViaWs packs comma-joined address lists into one
 * SendEmailRequest and returns the service's Result text. SendEmailViaSmtp builds a MailMessage
 * and sends it itself. Both send methods catch every exception and turn it into an "Email failed.
 * " string, so a failed send shows up as text rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using NetworkDetectiveInspector.SendEmailService.svc;
using Utility;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// Sends mail through the site's SMTP server or the backend's mail service. The answer holds
    /// "sent" on success; otherwise it is the error (a too large message says "size exceeds").
    /// </summary>
    public static class SmtpHelper
    {
        public static string SendEmailWrapper(string from, List<string> to, List<string> cc, List<string> bcc, string subject, string body, byte[] attachment, string attachmentName, string logIndent, SmtpSettings smtpSettings, Log log, string fromDisplayName)
        {
            string res;
            // A null settings object and a false useCustom both fall back to the mail service.
            if (smtpSettings != null && smtpSettings.useCustom)
            {
                // The to list is joined here and in both send methods with no null check, so
                // callers must always pass a list, even an empty one.
                log.Write(logIndent + "Sending email to " + string.Join(",", to) + " through " + smtpSettings.server + ":" + smtpSettings.port + "...");
                res = SendEmailViaSmtp(from, fromDisplayName, to, cc, bcc, subject, body, attachment, attachmentName, smtpSettings);
            }
            else
            {
                log.Write(logIndent + "Sending email to " + string.Join(",", to) + " through the mail service...");
                res = SendEmailViaWs(from, fromDisplayName, to, cc, bcc, subject, body, attachment, attachmentName);
            }
            // The result is logged on success and on failure alike.
            log.Write(logIndent + res);
            return res;
        }

        /// <summary>The backend's mail service (SendEmailService, endpoint in the exe.config).</summary>
        public static string SendEmailViaWs(string from, string fromDisplayName, List<string> to, List<string> cc, List<string> bcc, string subject, string body, byte[] attachment, string attachmentName)
        {
            // Declared outside the try so that the catch can abort a client that was already
            // created.
            SendEmailClient client = null;
            try
            {
                client = new SendEmailClient();
                // Null cc and bcc lists become empty strings. A null attachment name or display
                // name becomes "". A null attachment is passed through as it is.
                SendEmailRequest req = new SendEmailRequest(string.Join(",", to), attachment, attachmentName ?? "", string.Join(",", bcc ?? new List<string>()), body, string.Join(",", cc ?? new List<string>()), from, fromDisplayName ?? "", subject);
                // A null Result from the service is returned as "". Close runs only on this
                // success path.
                string res = client.SendEmail(req).Result ?? "";
                client.Close();
                return res;
            }
            catch (Exception e)
            {
                // In WCF, Abort rather than Close is the usual teardown after a failure, because
                // Close on a faulted channel can throw again.
                if (client != null) client.Abort();
                return "Email failed. " + e.Message;
            }
        }

        private static string SendEmailViaSmtp(string from, string fromDisplayName, List<string> to, List<string> cc, List<string> bcc, string subject, string body, byte[] attachment, string attachmentName, SmtpSettings s)
        {
            try
            {
                using (SmtpClient smtp = new SmtpClient(s.server, s.port))
                using (MailMessage msg = new MailMessage())
                {
                    // SSL is on for any security value other than "" or "none" in any case. For
                    // example "TLS" turns it on and "None" leaves it off.
                    smtp.EnableSsl = s.security != "" && s.security.ToLower() != "none";
                    // With an empty username no credentials are set, so the client's defaults
                    // apply.
                    if (s.username != "")
                    {
                        smtp.Credentials = new NetworkCredential(s.username, s.password);
                    }
                    msg.From = new MailAddress(from, fromDisplayName ?? "");
                    // A malformed address throws here. The outer catch reports it as a failed
                    // email.
                    to.ForEach(a => msg.To.Add(a));
                    (cc ?? new List<string>()).ForEach(a => msg.CC.Add(a));
                    (bcc ?? new List<string>()).ForEach(a => msg.Bcc.Add(a));
                    msg.Subject = subject;
                    msg.Body = body;
                    // A null or zero-length attachment is simply left off.
                    if (attachment != null && attachment.Length > 0)
                    {
                        // The attachment owns the MemoryStream, and it is disposed together with
                        // msg when the using block ends.
                        msg.Attachments.Add(new Attachment(new MemoryStream(attachment), attachmentName));
                    }
                    smtp.Send(msg);
                }
                return "Email sent.";
            }
            catch (Exception e)
            {
                // The inner exception's message is appended when there is one, because the outer
                // message alone may not show the underlying cause.
                return "Email failed. " + e.Message + (e.InnerException != null ? " " + e.InnerException.Message : "");
            }
        }
    }
}
