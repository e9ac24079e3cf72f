// Stand-in for the appliance backend (the service 009 calls): answers SOAP for fmit_na_ws and ndportal_ws,
// the WCF transfer services (basicHttpBinding, SOAP 1.1) and the command timestamp page, on 127.0.0.1.
// It keeps a queue of commands per registered device and records what devices send back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Backend
{
    public class QueuedCommand
    {
        public int Id;
        public string DeviceId = "";
        public string Opcode = "";
        public string SiteName = "";
        public List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> SiteParameters = new List<KeyValuePair<string, string>>();
        /// <summary>Queued, Sent, then what the device reports (SetInternalScanStatus / SetInternalScan).</summary>
        public string Status = "Queued";
        public List<string> StatusHistory = new List<string>();
        public string Result;
    }

    public partial class BackendServer
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace GoNs = "http://go.evlatro.com/";
        static readonly XNamespace PortalNs = "http://ndportal.evlatro.com/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        readonly HttpListener listener = new HttpListener();
        public int Port { get; private set; }
        public readonly object Lock = new object();

        public Dictionary<string, string> Devices = new Dictionary<string, string>();          // device id -> registration code
        public List<QueuedCommand> Commands = new List<QueuedCommand>();
        public Dictionary<string, int> CommandCalls = new Dictionary<string, int>();          // device id -> GetNextInternalScan2 calls
        public Dictionary<string, string> Timestamps = new Dictionary<string, string>();      // device id -> queue timestamp
        public Dictionary<string, List<string>> Stats = new Dictionary<string, List<string>>();
        public Dictionary<string, bool> LicenseSuccess = new Dictionary<string, bool>();
        public List<string[]> AdminEvents = new List<string[]>();
        public Dictionary<string, byte[]> Logs = new Dictionary<string, byte[]>();            // appliance id -> uploaded log zip
        public Dictionary<string, byte[]> ScanFiles = new Dictionary<string, byte[]>();       // id -> file GetScan hands out
        public Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();         // id -> PutScan contents
        int nextId = 1000;

        public BackendServer(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { break; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }

        public void Register(string deviceId, string code)
        {
            lock (Lock) { Devices[deviceId] = code; }
        }

        public int AddCommand(string deviceId, string opcode, IEnumerable<KeyValuePair<string, string>> parameters, string siteName = "", IEnumerable<KeyValuePair<string, string>> siteParameters = null)
        {
            lock (Lock)
            {
                var c = new QueuedCommand() { Id = nextId++, DeviceId = deviceId, Opcode = opcode, SiteName = siteName ?? "" };
                // Like the backend, every command carries its ScanId (the service ignores it as a parameter).
                c.Parameters.Add(new KeyValuePair<string, string>("ScanId", c.Id.ToString()));
                if (parameters != null) c.Parameters.AddRange(parameters);
                if (siteParameters != null) c.SiteParameters.AddRange(siteParameters);
                Commands.Add(c);
                Timestamps[deviceId] = DateTime.UtcNow.Ticks.ToString();
                return c.Id;
            }
        }

        public QueuedCommand GetCommand(int id)
        {
            lock (Lock) { return Commands.FirstOrDefault(c => c.Id == id); }
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.ToLower();
            try
            {
                if (ctx.Request.HttpMethod == "GET" && path.EndsWith("/getcmdts.php"))
                {
                    Reply(ctx, 200, "text/html", TimestampPage(ctx.Request.QueryString["rid"] ?? ""));
                }
                else if (path.StartsWith("/download/") || path == "/admin/smclient")
                {
                    SmClientPage(ctx, path);
                }
                else if (path.StartsWith("/ndglue/"))
                {
                    Reply(ctx, 200, "application/json", UserTaskComplete(ctx));
                }
                else if (path == "/admin/file" || path == "/admin/upload" || (path == "/admin/command" && ctx.Request.HttpMethod == "POST"))
                {
                    Files(path, ctx);
                }
                else if (path == "/admin/abds" || path == "/admin/unitrends")
                {
                    Reply(ctx, 200, "text/plain", ApplianceAdmin(path, ctx));
                }
                else if (path.StartsWith("/api/"))
                {
                    Unitrends(ctx, path);
                }
                else if (path.StartsWith("/admin/"))
                {
                    Reply(ctx, 200, "text/plain", Admin(path, ctx.Request.QueryString));
                }
                else
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    XElement env = XElement.Parse(body);
                    string action = (ctx.Request.Headers["SOAPAction"] ?? "").Trim('"');
                    string op = action.Substring(action.LastIndexOf('/') + 1);
                    XElement answer;
                    if (path.EndsWith(".asmx"))
                    {
                        XNamespace ns = path.Contains("ndportal") ? PortalNs : GoNs;
                        XElement req = env.Element(Soap + "Body").Elements().First();
                        answer = new XElement(ns + (op + "Response"), Asmx(op, req, ns, ctx));
                        Reply(ctx, 200, "text/xml; charset=utf-8", Envelope(null, answer));
                    }
                    else if (path.Contains("zonescantransfer") || path.Contains("awsscantransfer"))
                    {
                        Reply(ctx, 200, "text/xml; charset=utf-8", ExternalScans(op, env));
                    }
                    else
                    {
                        Reply(ctx, 200, "text/xml; charset=utf-8", Wcf(op, env));
                    }
                }
            }
            catch (Exception e)
            {
                var fault = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message));
                try { Reply(ctx, 500, "text/xml; charset=utf-8", Envelope(null, fault)); } catch { }
            }
        }

        string TimestampPage(string rid)
        {
            if (rid == "test") return "FMIT_WS";
            lock (Lock)
            {
                string ts;
                Timestamps.TryGetValue(rid, out ts);
                return "FMIT_TS'" + (ts ?? "0") + "'";
            }
        }

        static string V(XElement req, XNamespace ns, string name)
        {
            var e = req.Element(ns + name);
            return e == null ? "" : e.Value;
        }

        object Asmx(string op, XElement req, XNamespace ns, HttpListenerContext ctx)
        {
            XName result = ns + (op + "Result");
            lock (Lock)
            {
                switch (op)
                {
                    case "GetNextInternalScan2":
                        {
                            string device = V(req, ns, "deviceId");
                            CommandCalls[device] = (CommandCalls.ContainsKey(device) ? CommandCalls[device] : 0) + 1;
                            string code;
                            var list = new XElement(result);
                            if (Devices.TryGetValue(device, out code) && code == V(req, ns, "registrationCode"))
                            {
                                foreach (var c in Commands.Where(x => x.DeviceId == device && (x.Status == "Queued" || x.Status == "Sent")))
                                {
                                    c.Status = "Sent";
                                    list.Add(new XElement(ns + "Command",
                                        new XElement(ns + "CommandId", c.Id),
                                        new XElement(ns + "Opcode", c.Opcode),
                                        new XElement(ns + "SiteName", c.SiteName),
                                        new XElement(ns + "Parameters", c.Parameters.Select(p => new XElement(ns + "NV", new XElement(ns + "N", p.Key), new XElement(ns + "V", p.Value)))),
                                        new XElement(ns + "SiteParameters", c.SiteParameters.Select(p => new XElement(ns + "SiteParameter", new XElement(ns + "Name", p.Key), new XElement(ns + "Value", p.Value))))));
                                }
                            }
                            return list;
                        }
                    case "CanConnect":
                        return new XElement(result, "true");
                    case "GetRequestorIp":
                        return new XElement(result, ctx.Request.RemoteEndPoint.Address.ToString());
                    case "GetApplianceKey":
                        // The Windows licence key service: this stand-in always refuses (no key).
                        return new XElement(result, "");
                    case "SetApplianceLicenseSuccess":
                        LicenseSuccess[V(req, ns, "deviceId")] = V(req, ns, "success") == "true";
                        return null;
                    case "SetInternalScan":
                        {
                            XElement scan = req.Element(ns + "scan");
                            var c = Commands.FirstOrDefault(x => x.Id.ToString() == V(scan, ns, "Id") && x.DeviceId == V(req, ns, "deviceId"));
                            if (c == null) throw new Exception("No such command for this device.");
                            string bin = V(scan, ns, "BinaryResults");
                            c.Result = bin == "" ? null : Encoding.UTF8.GetString(Convert.FromBase64String(bin));
                            c.Status = V(scan, ns, "Status");
                            c.StatusHistory.Add(c.Status);
                            return null;
                        }
                    case "SetInternalScanStatus":
                        {
                            var c = Commands.FirstOrDefault(x => x.Id.ToString() == V(req, ns, "id"));
                            if (c == null) throw new Exception("No such command.");
                            c.Status = V(req, ns, "status");
                            c.StatusHistory.Add(c.Status);
                            return null;
                        }
                    case "SetApplianceStats":
                        {
                            string device = V(req, ns, "deviceId");
                            if (!Stats.ContainsKey(device)) Stats[device] = new List<string>();
                            Stats[device].Add(V(req, ns, "stats"));
                            return null;
                        }
                    case "AddAdminEvent":
                        AdminEvents.Add(new[] { V(req, ns, "deviceId"), V(req, ns, "siteName"), V(req, ns, "src"), V(req, ns, "msg"), V(req, ns, "details") });
                        return null;
                    case "AddAdminEvent2":
                        AdminEvents.Add(new[] { V(req, ns, "accountId"), V(req, ns, "siteName"), V(req, ns, "src"), V(req, ns, "msg"), V(req, ns, "details") });
                        return null;
                }
                if (ReporterAsmxOps.Contains(op)) return ReporterAsmx(op, req, ns, result);
            }
            // Operations answered in the other files of this class: a method "Soap" + op (req, ns, result).
            var more = GetType().GetMethod("Soap" + op, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (more != null) return more.Invoke(this, new object[] { req, ns, result });
            object abds;
            if (Abds(op, req, ns, result, out abds)) return abds;
            throw new Exception("Operation " + op + " is not served by this stand-in.");
        }

        /// <summary>The WCF transfer services: message contracts with an id header and a Contents body.</summary>
        string Wcf(string op, XElement env)
        {
            XElement header = env.Element(Soap + "Header");
            XElement body = env.Element(Soap + "Body").Elements().First();
            string contents = body.Element(Tempuri + "Contents")?.Value ?? "";
            lock (Lock)
            {
                switch (op)
                {
                    case "PutLog":
                        Logs[header.Element(Tempuri + "ApplianceId").Value] = Convert.FromBase64String(contents);
                        return Envelope(null, null);
                    case "PutScan":
                    case "GetScan":
                        {
                            string id = header.Element(Tempuri + "Id").Value;
                            byte[] data = null;
                            if (op == "PutScan") Uploads[id] = Convert.FromBase64String(contents);
                            else if (!ScanFiles.TryGetValue(id, out data)) throw new Exception("No file for id " + id + ".");
                            return Envelope(new XElement(Tempuri + "Id", id),
                                new XElement(Tempuri + "ScanResponse", new XElement(Tempuri + "Contents", data == null ? "" : Convert.ToBase64String(data))));
                        }
                    case "GetAbdsAgent":
                        {
                            string platform = header.Element(Tempuri + "Platform")?.Value ?? "";
                            byte[] agent;
                            if (!AbdsAgents.TryGetValue(platform, out agent)) throw new Exception("No ABDS agent for platform " + platform + ".");
                            return Envelope(new[] { "DeviceId", "FileName", "Platform" }.Select(n => header.Element(Tempuri + n)),
                                new XElement(Tempuri + "AbdsAgentRequest", new XElement(Tempuri + "Contents", Convert.ToBase64String(agent))));
                        }
                }
                if (ReporterWcfOps.Contains(op)) return ReporterWcf(op, header, body);
            }
            if (op == "SendEmail") return SendEmail(header, body);
            throw new Exception("Operation " + op + " is not served by this stand-in.");
        }

        /// <summary>Operator's interface: /admin/register?device=&amp;code=, /admin/command?device=&amp;opcode=&amp;site=&amp;p.NAME=VALUE&amp;s.NAME=VALUE, /admin/state.</summary>
        string Admin(string path, System.Collections.Specialized.NameValueCollection q)
        {
            if (path == "/admin/register")
            {
                Register(q["device"], q["code"]);
                return "registered";
            }
            if (path == "/admin/command")
            {
                var p = q.AllKeys.Where(k => k.StartsWith("p.")).Select(k => new KeyValuePair<string, string>(k.Substring(2), q[k]));
                // ABDS_Licensed is the backend's licence answer for ABDS: the stand-in never gives it to a device.
                var s = q.AllKeys.Where(k => k.StartsWith("s.") && !k.Equals("s.ABDS_Licensed", StringComparison.OrdinalIgnoreCase))
                    .Select(k => new KeyValuePair<string, string>(k.Substring(2), q[k]));
                return AddCommand(q["device"], q["opcode"], p.ToList(), q["site"], s.ToList()).ToString();
            }
            lock (Lock)
            {
                var sb = new StringBuilder();
                foreach (var c in Commands)
                    sb.AppendLine(c.Id + " " + c.DeviceId + " " + c.Opcode + " " + c.Status + (c.Result == null ? "" : ": " + c.Result.Replace("\n", "\\n")));
                foreach (var e in AdminEvents) sb.AppendLine("admin event: " + string.Join(" | ", e));
                foreach (var u in UserTaskCallbacks) sb.AppendLine("usertask callback: " + u);
                foreach (var l in LicenseSuccess) sb.AppendLine("license " + l.Key + ": " + l.Value);
                foreach (var l in Logs) sb.AppendLine("logs " + l.Key + ": " + l.Value.Length + " bytes");
                foreach (var st in Stats) sb.AppendLine("stats " + st.Key + ": " + st.Value.Count);
                foreach (var m in Mails) sb.AppendLine("mail via " + m.Via + " from " + m.From + " to " + string.Join(",", m.To) + ": " + m.Subject);
                return sb.ToString();
            }
        }

        static string Envelope(object header, XElement body)
        {
            var env = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName));
            if (header != null) env.Add(new XElement(Soap + "Header", header));
            env.Add(new XElement(Soap + "Body", body));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + env.ToString(SaveOptions.DisableFormatting);
        }

        static void Reply(HttpListenerContext ctx, int status, string type, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.OutputStream.Close();
        }
    }
}
