/*
 * Carries out user account tasks against Active Directory. Run decrypts the command's flags and
 * splits them into one request per entry, in JSON or legacy pipe-separated format, then passes
 * each request's space-separated arguments to ProcessUserRequest. ProcessUserRequest validates
 * credentials on a domain controller and either just confirms them (getinfo) or changes the
 * password (setpwd), reporting back through its ref parameters. Run collects one JSON callback
 * item per request and stores the JSON as the command result. It then posts that JSON to the
 * usertaskcomplete endpoint on Work.userTaskCallbackHost and appends whether the post worked.
 */
using Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.DirectoryServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    public static class UserTask
    {
        public static void Run(Cmd cmd, Log log, int threadId)
        {
            try
            {
                //Get parameters.
                string flags = "";
                if (cmd.parameters.ContainsKey("flags"))
                {
                    flags = cmd.parameters["flags"];
                }

                //validate
                if (flags == "")
                {
                    cmd.result = "ERROR: Missing Flags parameter.";
                    log.Write(cmd.result);
                    return;
                }
                // Flags arrive encrypted and are decrypted only after the empty check; a
                // decryption failure lands in the outer catch and is added to cmd.errorList.
                flags = Utility.EncryptionUtil.Decrypt(flags);

                string[] flagEntries = null;
                ////===Check for new JSON
                if (flags.Trim().Contains("-json"))
                {
                    log.Write("Parsing flags with JSON format.");
                    Flags.IFlagParser flagParser = new Flags.JsonParser();
                    List<Dictionary<string, string>> requests = flagParser.ParseFlags(flags);

                    //just save the flags string as before, convert json to the old style
                    flagEntries = flagParser.DictsToString(requests).ToArray();
                }
                else
                {
                    log.Write("Parsing flags with Legacy format.");
                    // In the legacy format, requests are separated by "|" and empty entries are
                    // dropped; for example, "-task getinfo -user a|-task setpwd -user b" yields
                    // two requests.
                    flagEntries = flags.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                }

                List<string> resultParts = new List<string>();

                //these variables are needed for the callback
                string adResponseStatus = "Failed";
                string errorMessage = "";
                string action = "";
                string uid = "";

                //output object: wsCallback
                JObject wsCallback = new JObject();
                JArray data = new JArray();
                wsCallback["data"] = data;
                //out object: data item
                JObject cbData = new JObject();
                foreach (string flag in flagEntries)
                {
                    // Status and error are reset for each request, so one request's outcome does
                    // not carry into the next callback item.
                    adResponseStatus = "Failed";
                    errorMessage = "";

                    // Arguments are split on single spaces, so each value must be a single token,
                    // as in "-task setpwd -uid 7 -user bob".
                    List<string> params_ = flag.Split(' ').ToList();
                    ProcessUserRequest(params_, ref errorMessage, ref adResponseStatus, ref action, ref uid, log);
                    if (errorMessage.StartsWith("ERROR:"))
                    {
                        // The "ERROR:" prefix used internally is stripped before the message goes
                        // into the callback item.
                        errorMessage = MyUtility.GetStringAfter(errorMessage, "ERROR:").Trim();
                    }

                    cbData = new JObject();
                    // Each item has the form
                    // {"type":"usertask_callbacks","attributes":{"job_id","action","uid","ad_response_status":"Successful"
                    // or "Failed","error_message"}} inside the top-level "data" array.
                    cbData["type"] = "usertask_callbacks";
                    cbData["attributes"] = new JObject();
                    cbData["attributes"]["job_id"] = cmd.id;
                    cbData["attributes"]["action"] = action;
                    cbData["attributes"]["uid"] = uid;
                    cbData["attributes"]["ad_response_status"] = adResponseStatus;
                    cbData["attributes"]["error_message"] = errorMessage;
                    data.Add(cbData);
                }

                cmd.result = wsCallback.ToString();
                log.Write("Results for Callback: " + cmd.result);

                //WS Call
                log.Write("Calling WS Callback with results...");
                try
                {
                    UserTaskCompletedCallback(cmd.id, cmd.result);
                    log.Write("Success.");
                    cmd.result = cmd.result + Environment.NewLine + "Callback successful";
                }
                catch (Exception err)
                {
                    log.Write("ERROR: " + err.ToString());
                    // A failed callback is only noted in the result text; it is not added to
                    // errorList, so the command is still reported without error.
                    cmd.result = cmd.result + Environment.NewLine + "Callback failed - " + err.Message;
                }
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }

        private static string GetDomainController(Log log)
        {
            try
            {
                // Returns the first listed domain controller in lower case, or an empty string
                // when none is listed or the current domain cannot be read.
                Domain domain = Domain.GetCurrentDomain();
                if (domain.DomainControllers.Count > 0)
                {
                    return domain.DomainControllers[0].Name.ToLower();
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Posts a JSON body with account_id, agent_id, job_id and result to
        /// &lt;host&gt;/ndglue/v1/usertaskcomplete. WebClient throws on a failed request, and Run
        /// catches that.
        /// </summary>
        private static void UserTaskCompletedCallback(int jobId, string result)
        {
            string errMsg = "";
            if (result.StartsWith("ERROR:"))
            {
                errMsg = MyUtility.GetStringAfter(result, "ERROR:").Trim();
            }

            string wsHost = Work.userTaskCallbackHost;
            using (WebClient client = new WebClient())
            {
                SetHeaders(client.Headers);
                string url = wsHost + "/ndglue/v1/usertaskcomplete";
                JObject wsParams = new JObject();
                wsParams["account_id"] = Work.accountId;
                wsParams["agent_id"] = Work.deviceId;
                wsParams["job_id"] = jobId;
                wsParams["result"] = result;
                client.UploadString(new Uri(url), "POST", wsParams.ToString(Formatting.None));
            }
        }

        /// <summary>
        /// Adds the ndglue-token header and declares both the request body and the accepted
        /// response as JSON.
        /// </summary>
        private static void SetHeaders(WebHeaderCollection headers)
        {
            headers.Add("ndglue-token", "YOUR_GLUE_TOKEN");
            headers[HttpRequestHeader.ContentType] = "application/json";
            headers["Accept"] = "application/json";
        }

        /// <summary>
        /// Both ref outputs start as Failed and empty. Every early return leaves adResponseStatus
        /// at Failed with an "ERROR:" message, and only a completed getinfo or setpwd sets
        /// Successful.
        /// </summary>
        public static void ProcessUserRequest(List<string> args, ref string errMsg, ref string adResponseStatus, ref string task, ref string uid, Log log)
        {
            PrincipalContext ctx = null;
            UserPrincipal user = null;
            adResponseStatus = "Failed";
            errMsg = "";
            try
            {
                string domainController = MyUtility.ArgGetString(args, "-dc", "");
                uid = MyUtility.ArgGetString(args, "-uid", "");
                string saniUser = MyUtility.ArgGetString(args, "-user", "");
                string saniPwd = MyUtility.ArgGetString(args, "-userpwd", "");
                string saniAdminUser = MyUtility.ArgGetString(args, "-adminuser", "");
                string saniAdminPwd = MyUtility.ArgGetString(args, "-adminpwd", "");
                task = MyUtility.ArgGetString(args, "-task", "");
                string saniNewPwd = MyUtility.ArgGetString(args, "-newpwd", "");
                bool savePwd = false;

                // Only getinfo and setpwd are accepted; any other value, including a missing
                // -task, fails here before anything is logged.
                if (task != "getinfo" && task != "setpwd")
                {
                    errMsg = "ERROR: Invalid task for usertask command.";
                    return;
                }

                log.Write("Task: " + task);
                log.Write("User: " + saniUser);
                log.Write("UID: " + uid);
                if (saniUser == "")
                {
                    errMsg = "ERROR: USER parameter was not specified.";
                    return;
                }
                if (uid == "")
                {
                    errMsg = "ERROR: UID parameter was not specified.";
                    return;
                }
                if (domainController == "")
                {
                    log.Write("Domain Controller not specified, trying to determine...");
                    // With no -dc argument, the current machine's domain is asked for a
                    // controller; an empty answer ends the request below.
                    domainController = GetDomainController(log);
                    log.Write("Domain Controller: " + domainController);
                }

                if (domainController == "")
                {
                    errMsg = "ERROR: Domain controller not specified and could not be detected.";
                    return;
                }

                bool valid = false;
                // When both admin credentials are given, they authenticate the context and savePwd
                // is set, so setpwd resets the password with SetPassword and needs no old
                // password. Otherwise the user's own credentials are used, and ChangePassword
                // requires the current one.
                if (saniAdminUser != "" && saniAdminPwd != "")
                {//Admin account is specified, use it

                    if (domainController != "")
                    {
                        try
                        {
                            ctx = new PrincipalContext(ContextType.Domain, domainController, null, ContextOptions.Negotiate, saniAdminUser, saniAdminPwd);
                        }
                        catch (Exception)
                        {
                            //swallow this error, try it again without the contextoptions to get our domain controller
                            ctx = new PrincipalContext(ContextType.Domain, domainController, saniAdminUser, saniAdminPwd);

                        }

                    }
                    else
                    {
                        ctx = new PrincipalContext(ContextType.Domain, saniAdminUser, saniAdminPwd);
                    }
                    // This validates the admin account itself, not the target user, so the target
                    // only needs to exist for FindByIdentity below.
                    valid = ctx.ValidateCredentials(saniAdminUser, saniAdminPwd, ContextOptions.Negotiate);
                    savePwd = true;

                }
                else
                {
                    if (domainController != "")
                    {
                        ctx = new PrincipalContext(ContextType.Domain, domainController, saniUser, saniPwd);
                    }
                    else
                    {
                        ctx = new PrincipalContext(ContextType.Domain, saniUser, saniPwd);
                    }
                    valid = ctx.ValidateCredentials(saniUser, saniPwd);
                }
                if (valid == false)
                {
                    errMsg = "ERROR: Invalid credentials.";
                    return;
                }
                // Looks up the target by the -user value in the authenticated context; a missing
                // account stops with "Failed to find user".
                user = UserPrincipal.FindByIdentity(ctx, saniUser);
                if (user == null)
                {
                    errMsg = "ERROR: Failed to find user.";
                    return;
                }

                if (task == "setpwd")
                {
                    if (savePwd)
                    {
                        user.SetPassword(saniNewPwd);
                    }
                    else
                    {
                        user.ChangePassword(saniPwd, saniNewPwd);
                    }
                    // Save runs after either password call, and Successful is set only once both
                    // return without throwing.
                    user.Save();
                    log.Write("Password changed successfully.");
                    adResponseStatus = "Successful";
                }
                else
                {
                    //getinfo: the credentials have already been validated
                    log.Write("Credentials validated for getinfo.");
                    adResponseStatus = "Successful";
                }
            }
            catch (Exception err)
            {
                // Any directory exception, such as a rejected new password, becomes an "ERROR:"
                // message while the status stays Failed.
                errMsg = "ERROR: " + err.Message;
            }
            finally
            {
                // The context and the found user are disposed on every path, including the early
                // returns.
                if (ctx != null)
                {
                    ctx.Dispose();

                }
                if (user != null)
                {
                    user.Dispose();
                }
            }
        }
    }
}
