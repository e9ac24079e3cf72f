/*
 * Answers local diagnostic requests that are signalled by marker files in the working directory.
 * Every two seconds the loop looks for getdiag.txt, getversion.txt and getlogs.txt. For each
 * marker found, it deletes the marker before doing the work; for the first two it also deletes the
 * previous result file. It then writes diagresults.txt or versionresults.txt, or builds a log zip
 * under tmp. The static test methods use the client that StartThread stores in the static ws
 * field, so TestRfWs depends on StartThread having run.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using Utility;

namespace NetworkDetectiveInspector.Threads.WebServiceConnector
{
    public class IisConnectorThread
    {
        Thread thread;
        private bool running = true;
        private Log log = null;
        /// <summary>
        /// Static, so it is shared by every instance and by the static TestRfWs.
        /// </summary>
        static NetworkDetectiveInspector.com.evlatro.go.fmit_na_ws ws;

        public void Stop()
        {
            try
            {
                running = false;
                thread.Abort();
            } catch { }
        }

        public void Start()
        {
            thread = new Thread(StartThread);
            thread.Start();
        }

        public void StartThread()
        {
            log = new Log(Program.applicationPath + "\\log", "iisconnector.dbg");
            log.PreviousDirectory = Program.applicationPath + "\\log\\previous";
            log.LogsToKeep = Work.config.logsToKeep;
            log.Open();
            log.Write("Version: " + Version.version);

            ws = Work.GetFmitNaWs();

            while (running)
            {
                try
                {
                    if (File.Exists("getdiag.txt"))
                    {
                        try
                        {
                            log.Write("Get diag requested.");

                            // Deleting the marker first keeps a failing request from being
                            // repeated every two seconds; deleting the old results first means no
                            // stale result file exists while new results are built.
                            MyUtility.FileDelete("diagresults.txt");
                            MyUtility.FileDelete("getdiag.txt");

                            string php = TestPhpPage();
                            string wsr = TestRfWs();
                            string type = Threads.CommandRunner.Commands.Info.GetApplianceType();
                            string role = Threads.CommandRunner.Commands.Info.GetApplianceRole();
                            string hbsecs = GetLastLinuxHeartbeatSeconds();
                            string externalip = "";
                            try
                            {
                                // A fresh client held in a local that hides the static ws; any
                                // failure leaves externalip empty.
                                NetworkDetectiveInspector.com.evlatro.go.fmit_na_ws ws = Work.GetFmitNaWs();
                                externalip = ws.GetRequestorIp();
                            } catch { }

                            // The result file holds one key=value pair per line.
                            string c = "php=" + php + Environment.NewLine;
                            c += "ws=" + wsr + Environment.NewLine;
                            c += "type=" + type + Environment.NewLine;
                            c += "role=" + role + Environment.NewLine;
                            c += "hbsecs=" + hbsecs + Environment.NewLine;
                            c += "externalip=" + externalip + Environment.NewLine;

                            File.WriteAllText("diagresults.txt", c);
                            log.Write("Get diag results: " + c);
                        } catch (Exception e)
                        {
                            // On failure the result file holds only the exception message.
                            File.WriteAllText("diagresults.txt", e.Message);
                            log.Write(e.Message);
                        }
                    }
                    if (File.Exists("getversion.txt"))
                    {
                        try
                        {
                            log.Write("Get version requested.");

                            MyUtility.FileDelete("versionresults.txt");
                            MyUtility.FileDelete("getversion.txt");

                            CommandRunner.Cmd cmd = new CommandRunner.Cmd();
                            Threads.CommandRunner.Commands.Info.Run(cmd);
                            File.WriteAllText("versionresults.txt", cmd.result);
                            log.Write("Get version results: " + cmd.result);
                        } catch (Exception e)
                        {
                            File.WriteAllText("versionresults.txt", e.Message);
                            log.Write(e.Message);
                        }
                    }
                    if (File.Exists("getlogs.txt"))
                    {
                        try
                        {
                            log.Write("Get logs requested.");

                            MyUtility.FileDelete("getlogs.txt");

                            // The zip is named after the device id and is the only output; no
                            // results text file is written for this request.
                            string zipFile = "tmp\\" + Work.deviceId + "-logs.zip";
                            string extraDir = "tmp\\getlogs-iis";
                            Threads.CommandRunner.Commands.GetLogs.BuildGetLogsZip(zipFile, extraDir);
                        }
                        catch (Exception e)
                        {
                            log.Write(e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Write(e.Message);
                }
                Thread.Sleep(2000);
            }
        }
        
        /// <summary>
        /// Tries the page up to three times, with a 10 s timeout and a 1 s pause. A reachable page
        /// counts as success only if its body contains FMIT_WS. A failed fetch that throws nothing
        /// keeps the previous message, so the result is the last exception text or the
        /// unknown-reason default.
        /// </summary>
        public static string TestPhpPage()
        {
            string url = Work.config.cmdTsPageUrl + "?rid=test";
            string body = "";
            string msg = "Failed. Unknown reason.";

            int i = 0;
            while (i < 3)
            {
                try
                {
                    bool success = MyUtility.GetUrl(url, 10000, ref body);
                    if (success)
                    {
                        if (body.Contains("FMIT_WS"))
                        {
                            return "Success.";
                        }
                        else
                        {
                            return "Failed.  Connection was succesful but results indicate outbound filtering is blocking PHP Page.";
                        }
                    }
                } catch (Exception e)
                {
                    msg = "Failed. " + e.Message;
                }
                Thread.Sleep(1000);
                i++;
            }

            return msg;
        }

        /// <summary>
        /// A false result from CanConnect gives the unknown-reason message, and an exception gives
        /// its text.
        /// </summary>
        public static string TestRfWs()
        {
            try
            {
                bool success = ws.CanConnect();
                if (success) return "Success.";
            }
            catch (Exception e)
            {
                return "Failed. " + e.Message;
            }
            return "Failed. Unknown reason.";
        }

        /// <summary>
        /// Returns the whole number of seconds since the heartbeat file under rfshareBase was last
        /// written. Invariant culture keeps the decimal separator a period, so the text before it
        /// is taken: an age of 93.75 s gives 93.
        /// </summary>
        public static string GetLastLinuxHeartbeatSeconds()
        {
            try
            {
                string hbf = Work.rfshareBase + "heartbeat.txt";
                if (File.Exists(hbf))
                {
                    FileInfo fi = new FileInfo(hbf);
                    System.TimeSpan ts = System.DateTime.Now.Subtract(fi.LastWriteTime);
                    return MyUtility.GetStringBefore(ts.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "", ".");
                } else
                {
                    return "<heartbeat file not present>";
                }
            }
            catch
            {

            }
            return "<unknown>";
        }
    }
}
