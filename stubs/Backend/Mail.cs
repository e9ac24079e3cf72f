// The backend's mail: the SendEmail service (SendEmail.svc, a message contract: To in the header, the rest in the
// body) and a small SMTP receiver on 127.0.0.1 that stands in for a site's own mail server. Both keep what they get.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Backend
{
    public class ReceivedMail
    {
        public string Via = "";          // "smtp" or "service"
        public string From = "";
        public List<string> To = new List<string>();
        public string Subject = "";
        public string Body = "";         // the service's body, or the whole message as the SMTP client sent it
        public string AttachmentName = "";
        public byte[] Attachment;
    }

    public partial class BackendServer
    {
        public List<ReceivedMail> Mails = new List<ReceivedMail>();
        TcpListener smtp;

        public int SmtpPort { get { return smtp == null ? 0 : ((IPEndPoint)smtp.LocalEndpoint).Port; } }

        string SendEmail(XElement header, XElement body)
        {
            Func<XElement, string, string> v = (e, n) => e?.Element(Tempuri + n)?.Value ?? "";
            var mail = new ReceivedMail() { Via = "service", From = v(body, "From"), Subject = v(body, "Subject"), Body = v(body, "Body"), AttachmentName = v(body, "AttachmentName") };
            mail.To.AddRange(v(header, "To").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            if (v(body, "Attachment") != "") mail.Attachment = Convert.FromBase64String(v(body, "Attachment"));
            string result = mail.To.Count == 0 ? "No recipient." : "Email sent.";
            if (mail.To.Count > 0) Mails.Add(mail);
            return Envelope(null, new XElement(Tempuri + "SendEmailResponse", new XElement(Tempuri + "Result", result)));
        }

        public void StopSmtp()
        {
            try { if (smtp != null) smtp.Stop(); } catch { }
        }

        /// <summary>Starts the SMTP receiver on 127.0.0.1:port (0: any free port); returns its port.</summary>
        public int StartSmtp(int port)
        {
            smtp = new TcpListener(IPAddress.Loopback, port);
            smtp.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c;
                    try { c = smtp.AcceptTcpClient(); } catch { break; }
                    ThreadPool.QueueUserWorkItem(_ => { try { SmtpSession(c); } catch { } finally { c.Close(); } });
                }
            }) { IsBackground = true }.Start();
            return SmtpPort;
        }

        void SmtpSession(TcpClient c)
        {
            var stream = c.GetStream();
            var r = new StreamReader(stream, Encoding.ASCII);
            var w = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            w.WriteLine("220 127.0.0.1 stand-in SMTP ready");
            var mail = new ReceivedMail() { Via = "smtp" };
            string line;
            while ((line = r.ReadLine()) != null)
            {
                string cmd = line.Length < 4 ? line.ToUpper() : line.Substring(0, 4).ToUpper();
                if (cmd == "EHLO" || cmd == "HELO") w.WriteLine("250 127.0.0.1");
                else if (cmd == "MAIL") { mail.From = Address(line); w.WriteLine("250 OK"); }
                else if (cmd == "RCPT" && Unreachable.Contains(Address(line))) w.WriteLine("550 5.1.1 <" + Address(line) + ">: mailbox unavailable");
                else if (cmd == "RCPT") { mail.To.Add(Address(line)); w.WriteLine("250 OK"); }
                else if (cmd == "RSET") { mail = new ReceivedMail() { Via = "smtp" }; w.WriteLine("250 OK"); }
                else if (cmd == "NOOP") w.WriteLine("250 OK");
                else if (cmd == "QUIT") { w.WriteLine("221 Bye"); return; }
                else if (cmd == "DATA")
                {
                    if (mail.To.Count == 0) { w.WriteLine("554 No valid recipients"); continue; }
                    w.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    var data = new StringBuilder();
                    // Only a line starting with ".." loses its first dot. RFC 5321 drops the
                    // leading dot of any line that starts with one (other than the lone "." that
                    // ends the data), so a line such as ".x" is kept whole here; a client that
                    // dot-stuffs never sends one.
                    while ((line = r.ReadLine()) != null && line != ".")
                        data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    mail.Body = data.ToString();
                    if (mail.Body.Length > MaxMailBytes)
                    {
                        mail = new ReceivedMail() { Via = "smtp" };
                        w.WriteLine("552 5.3.4 Message size exceeds fixed maximum message size");
                        continue;
                    }
                    foreach (string h in mail.Body.Split(new[] { "\r\n" }, StringSplitOptions.None))
                    {
                        if (h == "") break;
                        // Only the header line that starts with "Subject:" is read, and its text
                        // is kept as sent. A subject folded onto following lines that start with
                        // whitespace, as RFC 5322 allows, keeps only its first line, and RFC 2047
                        // encoded words are not decoded.
                        if (h.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase)) mail.Subject = h.Substring(8).Trim();
                    }
                    lock (Lock) Mails.Add(mail);
                    mail = new ReceivedMail() { Via = "smtp" };
                    w.WriteLine("250 OK: queued");
                }
                else w.WriteLine("502 Command not implemented");
            }
        }

        static string Address(string line)
        {
            int a = line.IndexOf('<'), b = line.IndexOf('>');
            return a >= 0 && b > a ? line.Substring(a + 1, b - a - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }
}
