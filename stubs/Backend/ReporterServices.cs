// The backend's services for the inspector's Reporter (and the SMTP receiver's refusals): fmit_na_ws Audit2 and the portal site's scan/form keys,
// the ReporterTransfer WCF service (site files by key, connector listings and downloads, the reports put to the
// portal and the client portal), the InDoc service; and TLS in front of them all (the Reporter reaches them at
// https://<wcfHost>/remotewcf/...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Backend
{
    public class ConnectorFileEntry
    {
        public string Label = "";
        public string Name = "";
        public DateTime Utc;
        public byte[] Data;
    }

    public partial class BackendServer
    {
        static readonly string[] ReporterAsmxOps = { "Audit2", "GetScanFileKeysForReporter", "GetFormFileKeysForReporter" };
        static readonly string[] ReporterWcfOps = { "GetFile", "PutGeneratedReportsWithLocale", "PutClientViewReportSet", "ListConnectorFiles", "GetConnectorFile", "PutIndocData" };

        public Dictionary<string, string> ReportUsers = new Dictionary<string, string>();                  // portal user -> password
        public Dictionary<string, byte[]> SiteFiles = new Dictionary<string, byte[]>();                    // "<site>/scans/<name>" or "<site>/forms/<name>" -> bytes
        public Dictionary<string, List<ConnectorFileEntry>> Connectors = new Dictionary<string, List<ConnectorFileEntry>>();
        public List<string> ConnectorDownloads = new List<string>();                                      // "<connector>/<label>/<name>" per download
        public List<string[]> Audits = new List<string[]>();                                              // Audit2: account, device, src, msg, details
        public Dictionary<string, Dictionary<string, byte[]>> PortalReports = new Dictionary<string, Dictionary<string, byte[]>>();     // site -> report -> bytes
        public Dictionary<string, Dictionary<string, byte[]>> ClientPortal = new Dictionary<string, Dictionary<string, byte[]>>();      // "<site>/<set>" -> file -> bytes
        public Dictionary<string, byte[]> Indoc = new Dictionary<string, byte[]>();                        // "<account>/<site>/<file>" -> bytes
        public List<string> Unreachable = new List<string>();                                            // addresses the SMTP receiver refuses
        public int MaxMailBytes = int.MaxValue;                                                          // larger messages the SMTP receiver refuses

        /// <summary>Accepts TLS on 127.0.0.1:tlsPort with the certificate and passes the plain bytes to the HTTP port.</summary>
        public void StartTls(int tlsPort, X509Certificate2 cert)
        {
            var tls = new TcpListener(IPAddress.Loopback, tlsPort);
            tls.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = tls.AcceptTcpClient(); } catch { break; }
                    new Thread(() => Relay(client, cert)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Relay(TcpClient client, X509Certificate2 cert)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream()))
                using (var plain = new TcpClient("127.0.0.1", Port))
                {
                    ssl.AuthenticateAsServer(cert, false, SslProtocols.Tls12, false);
                    var up = plain.GetStream();
                    var back = new Thread(() => { try { up.CopyTo(ssl); } catch { } try { client.Close(); } catch { } }) { IsBackground = true };
                    back.Start();
                    try { ssl.CopyTo(up); } catch { }
                    try { plain.Client.Shutdown(SocketShutdown.Send); } catch { }
                    back.Join();
                }
            }
            catch { }
        }

        void CheckUser(string user, string pwd)
        {
            string known;
            if (!ReportUsers.TryGetValue(user ?? "", out known) || known != pwd) throw new Exception("Invalid user name or password.");
        }

        object ReporterAsmx(string op, XElement req, XNamespace ns, XName result)
        {
            if (op == "Audit2")
            {
                Audits.Add(new[] { V(req, ns, "accountId"), V(req, ns, "deviceId"), V(req, ns, "src"), V(req, ns, "msg"), V(req, ns, "details") });
                return null;
            }
            CheckUser(V(req, ns, "user"), V(req, ns, "pwd"));
            string prefix = V(req, ns, "siteName") + (op == "GetScanFileKeysForReporter" ? "/scans/" : "/forms/");
            return new XElement(result, SiteFiles.Keys.Where(k => k.StartsWith(prefix)).OrderBy(k => k).Select(k => new XElement(ns + "string", k)));
        }

        string ReporterWcf(string op, XElement header, XElement body)
        {
            Func<string, string> h = name => header?.Element(Tempuri + name)?.Value ?? "";
            Func<string, string> b = name => body.Element(Tempuri + name)?.Value ?? "";
            var headers = header == null ? new List<XElement>() : header.Elements().Select(e => new XElement(e)).ToList();
            switch (op)
            {
                case "GetFile":
                    {
                        CheckUser(h("UserName"), h("Password"));
                        byte[] data;
                        if (!SiteFiles.TryGetValue(h("FileKey"), out data)) throw new Exception("No file for key " + h("FileKey") + ".");
                        return Envelope2(headers, new XElement(Tempuri + "FileMessage", new XElement(Tempuri + "Contents", Convert.ToBase64String(data))));
                    }
                case "PutGeneratedReportsWithLocale":
                    {
                        CheckUser(h("UserName"), h("Password"));
                        string site = h("SiteName");
                        if (!PortalReports.ContainsKey(site)) PortalReports[site] = new Dictionary<string, byte[]>();
                        foreach (var r in body.Element(Tempuri + "Reports").Elements())
                            PortalReports[site][r.Element(Tempuri + "Locale").Value + "/" + r.Element(Tempuri + "ReportFileName").Value] = Convert.FromBase64String(r.Element(Tempuri + "ReportBytes").Value);
                        headers.RemoveAll(e => e.Name.LocalName == "S3Path");
                        headers.Add(new XElement(Tempuri + "S3Path", "reports/" + site + "/" + DateTime.UtcNow.ToString("yyyyMMddHHmmss")));
                        return Envelope2(headers, new XElement(Tempuri + "GeneratedReportsMessage", new XElement(Tempuri + "Response", Convert.ToBase64String(Encoding.UTF8.GetBytes("ok")))));
                    }
                case "PutClientViewReportSet":
                    {
                        CheckUser(h("UserName"), h("Password"));
                        string set = h("SiteName") + "/" + h("ReportSetName");
                        if (!ClientPortal.ContainsKey(set)) ClientPortal[set] = new Dictionary<string, byte[]>();
                        foreach (var f in body.Element(Tempuri + "Files").Elements())
                            ClientPortal[set][f.Element(Tempuri + "FileName").Value] = Convert.FromBase64String(f.Element(Tempuri + "FileBytes").Value);
                        headers.RemoveAll(e => e.Name.LocalName == "Result");
                        headers.Add(new XElement(Tempuri + "Result", "Success"));
                        return Envelope2(headers, new XElement(Tempuri + "ClientViewReportSetMessage", new XElement(Tempuri + "Response", Convert.ToBase64String(Encoding.UTF8.GetBytes("ok")))));
                    }
                case "ListConnectorFiles":
                    {
                        CheckUser(b("userName"), b("password"));
                        List<ConnectorFileEntry> files;
                        if (!Connectors.TryGetValue(b("connectorId"), out files)) throw new Exception("Unknown connector " + b("connectorId") + ".");
                        DateTime since = DateTime.UtcNow.AddDays(-int.Parse(b("daysBack")));
                        return Envelope2(headers, new XElement(Tempuri + "ListConnectorFilesResponse", new XElement(Tempuri + "ListConnectorFilesResult",
                            files.Where(f => f.Utc >= since).Select(f => new XElement(Tempuri + "ConnectorFile",
                                new XElement(Tempuri + "FileName", f.Name), new XElement(Tempuri + "Label", f.Label), new XElement(Tempuri + "LastModifiedUtc", f.Utc.ToString("yyyy-MM-ddTHH:mm:ssZ")))))));
                    }
                case "GetConnectorFile":
                    {
                        CheckUser(b("userName"), b("password"));
                        List<ConnectorFileEntry> files;
                        Connectors.TryGetValue(b("connectorId"), out files);
                        var file = files?.FirstOrDefault(f => f.Label == b("label") && f.Name == b("fileName"));
                        if (file == null) throw new Exception("No such connector file.");
                        ConnectorDownloads.Add(b("connectorId") + "/" + file.Label + "/" + file.Name);
                        return Envelope2(headers, new XElement(Tempuri + "GetConnectorFileResponse", new XElement(Tempuri + "GetConnectorFileResult", Convert.ToBase64String(file.Data))));
                    }
                default: // PutIndocData
                    Indoc[h("AccountId") + "/" + h("SiteName") + "/" + h("FileName")] = Convert.FromBase64String(b("Data"));
                    return Envelope2(headers, new XElement(Tempuri + "IndocDataMessage"));
            }
        }

        static string Envelope2(List<XElement> headers, XElement body)
        {
            var env = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName));
            if (headers.Count > 0) env.Add(new XElement(Soap + "Header", headers));
            env.Add(new XElement(Soap + "Body", body));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + env.ToString(SaveOptions.DisableFormatting);
        }
    }
}
