// The SmClient part of the backend stand-in: fmit_na_ws.GetSmclientInfo (the feed a discovery agent's SmClient
// reports to, encrypted as the service's Utility.EncryptionUtil reads it) and the SmClient download the service's
// smclientDownloadUrl points at: /download/smclient-x64|x86.hmacsha512 ("version hash") and .zip.
// Operators: /admin/smclient?version=V publishes a package; /admin/smclient?env=E&apikey=&baseurl=&feedid= sets a feed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        public Dictionary<string, string[]> SmClientFeeds = new Dictionary<string, string[]>();   // environment -> ApiKey, BaseUrl, FeedId
        public Dictionary<string, byte[]> SmClientPackages = new Dictionary<string, byte[]>();     // "x64"/"x86" -> the zip served
        public Dictionary<string, string> SmClientHmacs = new Dictionary<string, string>();        // "x64"/"x86" -> "version hash"

        /// <summary>
        /// Publishes SmClient version for both platforms: a zip that unpacks into the service's collectors folder as
        /// smclient\version.txt (which the smclient stand-in reports), with its HMAC-SHA512 (empty key) beside it.
        /// </summary>
        public void PublishSmClient(string version)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (var w = new StreamWriter(zip.CreateEntry("smclient/version.txt").Open()))
                w.Write(version);
            byte[] package = ms.ToArray();
            string hmac;
            using (var h = new HMACSHA512(new byte[0]))
                hmac = BitConverter.ToString(h.ComputeHash(package)).Replace("-", "").ToLower();
            lock (Lock)
            {
                foreach (string platform in new[] { "x64", "x86" })
                {
                    SmClientPackages[platform] = package;
                    SmClientHmacs[platform] = version + " " + hmac;
                }
            }
        }

        /// <summary>GetSmclientInfo(cipher, domain, deviceId, environment): the environment's feed for a registered device, or none.</summary>
        object SoapGetSmclientInfo(XElement req, XNamespace ns, XName result)
        {
            lock (Lock)
            {
                if (!Devices.ContainsKey(V(req, ns, "deviceId"))) throw new Exception("Unknown device.");
                string[] feed;
                if (!SmClientFeeds.TryGetValue(V(req, ns, "environment"), out feed)) return null;
                string json = "{\"Feeds\":[{\"ApiKey\":\"" + feed[0] + "\",\"BaseUrl\":\"" + feed[1] + "\",\"FeedId\":\"" + feed[2] + "\"}]}";
                return new XElement(result, Utility.EncryptionUtil.Encrypt(json));
            }
        }

        void SmClientPage(HttpListenerContext ctx, string path)
        {
            var q = ctx.Request.QueryString;
            if (path == "/admin/smclient")
            {
                if (q["version"] != null) PublishSmClient(q["version"]);
                if (q["env"] != null) lock (Lock) SmClientFeeds[q["env"]] = new[] { q["apikey"] ?? "", q["baseurl"] ?? "", q["feedid"] ?? "" };
                Reply(ctx, 200, "text/plain", "ok");
                return;
            }
            string name = path.Substring("/download/".Length);
            string platform = name.StartsWith("smclient-") ? name.Substring(9, 3) : "";
            byte[] data = null;
            lock (Lock)
            {
                if (name.EndsWith(".hmacsha512") && SmClientHmacs.ContainsKey(platform)) data = Encoding.ASCII.GetBytes(SmClientHmacs[platform]);
                else if (name.EndsWith(".zip") && SmClientPackages.ContainsKey(platform)) data = SmClientPackages[platform];
            }
            if (data == null)
            {
                Reply(ctx, 404, "text/plain", "Not found.");
                return;
            }
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.OutputStream.Close();
        }
    }
}
