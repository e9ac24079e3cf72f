/*
 * Each Get clears the last answer and error, logs in once if no token is held, then GETs the
 * endpoint and parses its JSON. The token is reused by the instance's later calls. Failures are
 * caught, never thrown: they land in LastErrorFull, with the reply body appended for web errors.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnitrendsUtil
{
    /// <summary>
    /// REST client of a Unitrends backup appliance: POST /api/login gives an auth_token, sent as the
    /// AuthToken header of GET /api/backups and /api/restores. host is "name[:port]", reached by the
    /// scheme of the setting unitrendsScheme (https). After each call LastJsonObject holds the answer and LastErrorFull
    /// is "" or the error.
    /// </summary>
    public class UnitrendsHelper
    {
        public string LastErrorFull = "";
        public object LastJsonObject = null;

        string user = "";
        string pwd = "";
        string baseUrl = "";
        /// <summary>
        /// Empty until a login succeeds; Call sends the AuthToken header only once it is set.
        /// </summary>
        string token = "";

        public UnitrendsHelper()
        {
        }

        public UnitrendsHelper(string user, string pwd, string host)
        {
            this.user = user;
            this.pwd = pwd;
            baseUrl = NetworkDetectiveInspector.Work.config.unitrendsScheme + "://" + host.TrimEnd('/') + "/api/";
        }

        public void GetBackups()
        {
            Get("backups");
        }

        public void GetRestores()
        {
            Get("restores");
        }

        private void Get(string what)
        {
            // Cleared first so a failure never leaves the previous answer in place.
            LastErrorFull = "";
            LastJsonObject = null;
            try
            {
                if (token == "")
                {
                    JObject login = JObject.Parse(Call("login", JsonConvert.SerializeObject(new { username = user, password = pwd })));
                    // A missing auth_token gives "", so the throw below fires and the next Get
                    // tries to log in again.
                    token = (string)login["auth_token"] ?? "";
                    if (token == "") throw new Exception("No auth_token in the login answer.");
                }
                // JToken, so an array answer parses as well as an object.
                LastJsonObject = JToken.Parse(Call(what, null));
            }
            catch (WebException e)
            {
                string body = "";
                try
                {
                    // e.Response is null when no reply arrived; the empty catch then keeps body
                    // empty.
                    using (StreamReader r = new StreamReader(e.Response.GetResponseStream()))
                        body = r.ReadToEnd();
                }
                catch { }
                LastErrorFull = e.Message + (body == "" ? "" : " " + body);
            }
            catch (Exception e)
            {
                LastErrorFull = e.Message;
            }
        }

        private string Call(string path, string postJson)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                if (token != "") wc.Headers["AuthToken"] = token;
                // A null postJson means GET; otherwise the JSON is POSTed.
                return postJson == null ? wc.DownloadString(baseUrl + path) : wc.UploadString(baseUrl + path, postJson);
            }
        }
    }
}
