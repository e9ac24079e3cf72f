// The stand-in backend's external scan services (ZoneScanTransfer, AwsScanTransfer: files a test or operator
// gives it, uploads kept) and the usertask completion callback (POST /ndglue/v1/usertaskcomplete, kept).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

        public Dictionary<string, byte[]> ZoneScanFiles = new Dictionary<string, byte[]>();     // id -> zone scan GetScan hands out
        public Dictionary<string, byte[]> ZoneUploads = new Dictionary<string, byte[]>();       // id -> zone PutScan contents
        public Dictionary<string, byte[][]> AwsScanFiles = new Dictionary<string, byte[][]>();  // guid -> AWS scans GetAwsScan hands out
        public Dictionary<string, byte[][]> AwsUploads = new Dictionary<string, byte[][]>();    // guid -> PutAwsScan contents
        public List<string> UserTaskCallbacks = new List<string>();                              // bodies posted with a glue token

        string ExternalScans(string op, XElement env)
        {
            XElement header = env.Element(Soap + "Header");
            XElement body = env.Element(Soap + "Body").Elements().First();
            XElement contents = body.Element(Tempuri + "Contents");
            lock (Lock)
            {
                switch (op)
                {
                    case "PutScan":
                    case "GetScan":
                        {
                            string id = header.Element(Tempuri + "Id").Value;
                            byte[] data = null;
                            if (op == "PutScan") ZoneUploads[id] = Convert.FromBase64String(contents?.Value ?? "");
                            else if (!ZoneScanFiles.TryGetValue(id, out data)) throw new Exception("No zone scan for id " + id + ".");
                            return Envelope(new XElement(Tempuri + "Id", id),
                                new XElement(Tempuri + "ZoneScanResponse", new XElement(Tempuri + "Contents", data == null ? "" : Convert.ToBase64String(data))));
                        }
                    case "PutAwsScan":
                    case "GetAwsScan":
                        {
                            string guid = header.Element(Tempuri + "Guid").Value;
                            byte[][] data = null;
                            if (op == "PutAwsScan") AwsUploads[guid] = (contents == null ? new XElement[0] : contents.Elements()).Select(e => Convert.FromBase64String(e.Value)).ToArray();
                            else if (!AwsScanFiles.TryGetValue(guid, out data)) throw new Exception("No AWS scan for " + guid + ".");
                            return Envelope(new XElement(Tempuri + "Guid", guid),
                                new XElement(Tempuri + "AwsScanResponse", new XElement(Tempuri + "Contents", new XAttribute(XNamespace.Xmlns + "a", Arrays.NamespaceName),
                                    (data ?? new byte[0][]).Select(d => new XElement(Arrays + "base64Binary", Convert.ToBase64String(d))))));
                        }
                }
            }
            throw new Exception("Operation " + op + " is not served by this stand-in.");
        }

        /// <summary>
        /// Operator's files: POST /admin/command?... queues the command with the body as the file ScanTransfer hands
        /// out for it; POST /admin/file?kind=zone|aws&amp;id=ID gives an external scan (aws: each POST adds one scan to
        /// the GUID), kind=abdsagent&amp;id=PLATFORM publishes the ABDS agent; GET /admin/upload?id=ID answers what a device uploaded through ScanTransfer.
        /// </summary>
        void Files(string path, HttpListenerContext ctx)
        {
            string id = ctx.Request.QueryString["id"] ?? "";
            if (path == "/admin/upload")
            {
                byte[] up;
                lock (Lock) Uploads.TryGetValue(id, out up);
                if (up == null) throw new Exception("Nothing uploaded for id " + id + ".");
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.ContentLength64 = up.Length;
                ctx.Response.OutputStream.Write(up, 0, up.Length);
                ctx.Response.OutputStream.Close();
                return;
            }
            var ms = new MemoryStream();
            ctx.Request.InputStream.CopyTo(ms);
            string kind = ctx.Request.QueryString["kind"] ?? "";
            lock (Lock)
            {
                if (path == "/admin/command")
                {
                    id = Admin(path, ctx.Request.QueryString);
                    ScanFiles[id] = ms.ToArray();
                    kind = "command";
                }
                else if (kind == "zone") ZoneScanFiles[id] = ms.ToArray();
                else if (kind == "aws") AwsScanFiles[id] = (AwsScanFiles.ContainsKey(id) ? AwsScanFiles[id] : new byte[0][]).Concat(new[] { ms.ToArray() }).ToArray();
                else if (kind == "abdsagent") AbdsAgents[id] = ms.ToArray();
                else throw new Exception("kind must be zone, aws or abdsagent.");
            }
            Reply(ctx, 200, "text/plain", kind == "command" ? id : kind + " file for " + id + ": " + ms.Length + " bytes");
        }

        string UserTaskComplete(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST" || string.IsNullOrEmpty(ctx.Request.Headers["ndglue-token"]))
                throw new Exception("A POST with an ndglue-token is expected.");
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            lock (Lock) UserTaskCallbacks.Add(body);
            return "{\"status\":\"ok\"}";
        }
    }
}
