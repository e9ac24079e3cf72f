// The backend's ABDS (agent-based threat scan) operations of fmit_na_ws, and a Unitrends backup appliance's REST API
// (/api/login, /api/backups, /api/restores). ABDS answers with an empty answer (no ABDS site) for every device that
// a caller has not given a site with AddAbdsSite (an operator: /admin/abds); the appliance answers from the users,
// backups and restores it is given (/admin/unitrends). AbdsAgentTransfer's GetAbdsAgent hands out the agent an operator
// published for the platform (POST /admin/file?kind=abdsagent&id=PLATFORM).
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
        public Dictionary<string, int> AbdsSites = new Dictionary<string, int>();        // device -> ABDS site id
        public Dictionary<string, string> AbdsResults = new Dictionary<string, string>(); // ABDS scan id -> its results (JSON)
        public List<string> AbdsClosed = new List<string>();                              // closed ABDS scan ids
        public Dictionary<string, byte[]> AbdsAgents = new Dictionary<string, byte[]>();   // platform -> ABDS agent GetAbdsAgent hands out

        public Dictionary<string, string> UnitrendsUsers = new Dictionary<string, string>(); // user -> password
        public List<string> UnitrendsBackups = new List<string>();                           // JSON objects
        public List<string> UnitrendsRestores = new List<string>();
        readonly List<string> unitrendsTokens = new List<string>();

        public void AddAbdsSite(string deviceId, int siteId)
        {
            lock (Lock) AbdsSites[deviceId] = siteId;
        }

        bool Abds(string op, XElement req, XNamespace ns, XName result, out object answer)
        {
            answer = null;
            if (op != "GetAbdsSite" && op != "CloseAbdsScan" && op != "GetAbdsScan") return false;
            lock (Lock)
            {
                string device = V(req, ns, "deviceId"), scan = V(req, ns, "abdsScanId");
                int site;
                string text = "";
                if (AbdsSites.TryGetValue(device, out site))
                {
                    if (op == "GetAbdsSite")
                        text = "{\"id\": " + site + ", \"key\": \"abds-key-" + site + "\", \"name\": \"" + device + "\"}";
                    else if (op == "CloseAbdsScan" && AbdsResults.ContainsKey(scan))
                    {
                        if (!AbdsClosed.Contains(scan)) AbdsClosed.Add(scan);
                        text = "{\"id\": " + scan + ", \"state\": \"closed\", \"site_id\": " + site + "}";
                    }
                    else if (op == "GetAbdsScan" && AbdsResults.ContainsKey(scan))
                        text = "{\"id\": " + scan + ", \"state\": \"" + (AbdsClosed.Contains(scan) ? "finished" : "running") + "\", \"results\": " + AbdsResults[scan] + "}";
                }
                answer = new XElement(result, text);
            }
            return true;
        }

        /// <summary>
        /// Operator's calls: /admin/abds?device=ID&amp;site=N gives a device its ABDS site; POST /admin/abds?scan=ID gives
        /// an ABDS scan its results (the body, JSON); /admin/unitrends?user=U&amp;password=P adds an appliance user;
        /// POST /admin/unitrends?kind=backup|restore adds a backup or restore entry (the body, a JSON object).
        /// </summary>
        string ApplianceAdmin(string path, HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            lock (Lock)
            {
                if (path == "/admin/abds")
                {
                    if (q["device"] != null) AddAbdsSite(q["device"], int.Parse(q["site"]));
                    if (q["scan"] != null) AbdsResults[q["scan"]] = body;
                }
                else
                {
                    if (q["user"] != null) UnitrendsUsers[q["user"]] = q["password"] ?? "";
                    if (q["kind"] == "backup") UnitrendsBackups.Add(body);
                    else if (q["kind"] == "restore") UnitrendsRestores.Add(body);
                    else if (q["kind"] != null) throw new Exception("kind must be backup or restore.");
                }
            }
            return "ok";
        }

        void Unitrends(HttpListenerContext ctx, string path)
        {
            string what = path.Substring("/api/".Length).Trim('/');
            lock (Lock)
            {
                if (what == "login" && ctx.Request.HttpMethod == "POST")
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string user = Json(body, "username"), pwd = Json(body, "password");
                    string known;
                    if (!UnitrendsUsers.TryGetValue(user, out known) || known != pwd)
                    {
                        Reply(ctx, 401, "application/json", "{\"result\":[{\"message\":\"Invalid credentials.\"}]}");
                        return;
                    }
                    string token = Guid.NewGuid().ToString("N");
                    unitrendsTokens.Add(token);
                    Reply(ctx, 201, "application/json", "{\"auth_token\":\"" + token + "\"}");
                    return;
                }
                if (!unitrendsTokens.Contains(ctx.Request.Headers["AuthToken"] ?? ""))
                {
                    Reply(ctx, 401, "application/json", "{\"result\":[{\"message\":\"Not logged in.\"}]}");
                    return;
                }
                List<string> list = what == "backups" ? UnitrendsBackups : what == "restores" ? UnitrendsRestores : null;
                if (list == null)
                    Reply(ctx, 404, "application/json", "{\"result\":[{\"message\":\"No such resource.\"}]}");
                else
                    Reply(ctx, 200, "application/json", "{\"data\":[" + string.Join(",", list) + "],\"total\":" + list.Count + "}");
            }
        }

        /// <summary>A string member of a flat JSON object.</summary>
        static string Json(string json, string name)
        {
            int i = json.IndexOf("\"" + name + "\"");
            if (i < 0) return "";
            i = json.IndexOf('"', json.IndexOf(':', i) + 1);
            int j = json.IndexOf('"', i + 1);
            return i < 0 || j < 0 ? "" : json.Substring(i + 1, j - i - 1);
        }
    }
}
