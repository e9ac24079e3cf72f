/*
 * Polls the backend for commands and turns each new command into a queued task. Each round first
 * waits while a no-backend marker file exists. It then asks a lightweight timestamp page whether
 * anything has changed, and calls the main web service only when it has, or when that page is
 * disabled, unreachable, or overridden by a forced-check file. For one minute after a poll that
 * added a task or hit a web-service error, it keeps calling the web service every tasksSecsBackend
 * seconds, then sleeps tasksSecsPhp seconds before the next round. Every poll writes its outcome
 * to a result file under log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using Utility;
using NetworkDetectiveInspector.com.evlatro.go;

namespace NetworkDetectiveInspector.Threads.Tasks
{
    public class TasksThread
    {
        public Thread thread;
        private Log log = null;
        private bool running = true;
        fmit_na_ws ws = null;

        /// <summary>
        /// Timestamp-page polling allows up to 10 attempts, 5 s apart, each with a 10 s timeout, so
        /// one unanswered round can take about 150 s before it falls back to the web service.
        /// </summary>
        int maxPhpTries = 10;
        int msBetweenPhpTries = 5000;
        int msPhpTimeout = 10000;
        /// <summary>
        /// Last timestamp read from the page; a different value means the command queue changed.
        /// </summary>
        string currentPhpTs = "";
        List<string> ignoreOpcodesList = new List<string>();
        string lastPhpResultFile = "log\\last-php-result.txt";
        string lastWsResultFile = "log\\last-ws-result.txt";
        /// <summary>
        /// Start of the one-minute fast-poll window; it moves forward when a poll adds a task or
        /// the web service throws.
        /// </summary>
        DateTime lastBeAttemptWithChange = DateTime.Now;
        int lastCmdId = -1;

        /// <summary>
        /// Clears the loop flag, then aborts the thread; any error from Abort is swallowed.
        /// </summary>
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
            log = new Log(Program.applicationPath + "\\log", "tasks.dbg");
            log.PreviousDirectory = Program.applicationPath + "\\log\\previous";
            log.LogsToKeep = Work.config.logsToKeep;
            log.Open();
            log.Write("Version: " + Version.version);
            log.Write("Device ID: " + Work.deviceId);
            log.Write("Entering main flow...");

            ws = Work.GetFmitNaWs();

            TaskManager.WriteLog();

            while (running)
            {

                ProcessNoBackendRequest();

                try
                {
                    if (NeedToCallMainWs())
                    {
                        GetCommands();
                    }
                } catch (Exception e)
                {
                    log.Write("WS Exception: " + e.Message);
                    WriteResultFile(lastWsResultFile, e.Message);
                    lastBeAttemptWithChange = DateTime.Now;
                }

                try
                {
                    // While within 60 s of the last change, waits tasksSecsBackend seconds,
                    // checking the stop flag each second, then polls again; a change during this
                    // window pushes the deadline out. With tasksSecsBackend at 10 that is up to
                    // about six extra polls.
                    DateTime extraTime = lastBeAttemptWithChange.AddSeconds(60);
                    while (extraTime > DateTime.Now)
                    {
                        for (int i = 0; i < Work.config.tasksSecsBackend; i++)
                        {
                            // Returns rather than breaks, so a stop ends the thread at once.
                            if (!running) return;
                            Thread.Sleep(1000);
                        }

                        GetCommands();
                    }
                } catch (Exception e)
                {
                    WriteResultFile(lastWsResultFile, e.Message);
                }

                for (int i = 0; i < Work.config.tasksSecsPhp; i++)
                {
                    if (!running)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Returns true when the web service should be called. A disabled page gives true, and the
        /// chkbe.txt marker, deleted as it is read, forces true. Otherwise the page's FMIT_TS reply
        /// is read and its quoted value compared with currentPhpTs, giving true only when it
        /// differs. After maxPhpTries failed attempts it returns true, falling back to the web
        /// service.
        /// </summary>
        private bool NeedToCallMainWs()
        {
            if (!Work.config.usePhpPage) return true; //if php not enabled just keep calling main ws

            string url = Work.config.cmdTsPageUrl + "?rid=" + Work.deviceId;

            try
            {
                if (File.Exists("tmp\\chkbe.txt"))
                {
                    log.Write("Forcing check to backend has been requested. Usually performed after a collection has been completed to look for the next.");
                    MyUtility.FileDelete("tmp\\chkbe.txt");
                    return true;
                }
            } catch { }

            int i = 0;
            while (i < maxPhpTries)
            {
                try
                {
                    string body = "";
                    if (MyUtility.GetUrl(url, msPhpTimeout, ref body))
                    {
                        if (body.StartsWith("FMIT_TS"))
                        {
                            // Keeps only the text between single quotes; an empty result falls
                            // through to the retry pause without logging.
                            body = MyUtility.GetStringBetween(body, "'", "'");
                            if (body != "")
                            {
                                WriteResultFile(lastPhpResultFile, body);

                                // The first successful read always differs from the initial empty
                                // currentPhpTs, so startup leads to a web-service call.
                                if (body != currentPhpTs)
                                {
                                    currentPhpTs = body;
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        } else
                        {
                            log.Write("PHP Error: " + body);
                            WriteResultFile(lastPhpResultFile, body);
                        }
                    } else
                    {
                        log.Write("PHP Error: " + body);
                        WriteResultFile(lastPhpResultFile, body);
                    }
                }
                catch (Exception e)
                {
                    log.Write("PHP Exception: " + e.Message);
                    WriteResultFile(lastPhpResultFile, e.Message);
                }
                Thread.Sleep(msBetweenPhpTries);
                i++;
            }
            return true;
        }
        
        /// <summary>
        /// Fetches commands only when registration is in use and a registration code exists;
        /// otherwise it behaves as if the queue were empty. Each command is skipped if its opcode
        /// is ignored or its id was already requested; otherwise it is built into a Task and passed
        /// to TaskManager.AddTask. Exceptions, including those from writing the result file, reach
        /// StartThread.
        /// </summary>
        private void GetCommands()
        {
            com.evlatro.go.Command[] cs = null;

            if (Version.useRegistration && Work.registrationCode != "")
            {
                log.Write("Calling main WS to get list of commands (GNIS2).");
                cs = ws.GetNextInternalScan2(Work.wsCipher, Work.wsDomain, Work.deviceId, Work.registrationCode);
            }

            if (cs == null)
            {
                WriteResultFile(lastWsResultFile, "No commands in queue.");
            }
            else
            {
                WriteResultFile(lastWsResultFile, cs.Length.ToString() + " command(s) in queue.");
            }
            
            if (cs != null)
            {
                if (cs.Length < 1)
                {
                    log.Write("No commands in queue.");
                }
                else
                {
                    foreach (var c in cs)
                    {
                        if (ignoreOpcodesList.Contains(c.Opcode))
                        {
                            log.Write("Opcode of " + c.Opcode + " for id " + c.CommandId + " is in the ignore opcodes list.");
                            continue;
                        }

                        Task task = new Task();
                        // A non-numeric CommandId leaves id at 0, the value TryParse assigns on
                        // failure.
                        int.TryParse(c.CommandId, out task.id);

                        if (TaskManager.WasAlreadyRequested(task.id))
                        {
                            continue;
                        }

                        task.name = c.Opcode;

                        log.Write("Tasks from Backend:");
                        log.Write("  ID:   " + task.id.ToString());
                        log.Write("  Name: " + task.name);
                        log.Write("  Params:");
                        if (c.Parameters == null || c.Parameters.Length == 0)
                        {
                            log.Write("    <none>");
                        }
                        else
                        {
                            // Only commands that carry parameters reach this step. A name missing
                            // from collectionNames is stored as the opcode parameter, and unless
                            // it is a monitor task the name becomes cmd, so the task is handed to
                            // threads that ask for cmd.
                            if (!TaskManager.collectionNames.Contains(task.name.ToLower()))
                            {
                                //In this case, 'name' is a command like 'cmd' and the job is determined by the opcode.  
                                //Add opcode back in in case it is used by the code to reference the flag.
                                task.parameters.Add("opcode", task.name);
                                if (!TaskManager.MonitorTaskNames.Contains(task.name))
                                {
                                    task.name = "cmd";
                                }
                            }
                            
                            // The first value for a name wins, so an opcode parameter from the
                            // backend cannot replace the one added above. Only the logged copy of
                            // a password is masked; the task keeps the real value.
                            foreach (var p in c.Parameters)
                            {
                                string val = p.V;
                                if (p.N.ToLower() == "password")
                                {
                                    val = "xxxxxxxxxxxxxx";
                                }
                                log.Write("    " + p.N + ": " + val);
                                if (!task.parameters.ContainsKey(p.N))
                                {
                                    task.parameters.Add(p.N, p.V);
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(c.SiteName))
                        {
                            task.siteName = c.SiteName;
                        }

                        log.Write("  Site: " + task.siteName);
                        // Site parameters are kept only when the command names a site; password
                        // and pwd are masked in any case, in the log only.
                        if (!string.IsNullOrEmpty(task.siteName))
                        {
                            if (c.SiteParameters != null && c.SiteParameters.Length > 0)
                            {
                                log.Write("  Site Params:");
                                foreach (var p in c.SiteParameters)
                                {
                                    string val = p.Value;
                                    if (p.Name != null && (p.Name.ToLower() == "password" || p.Name.ToLower() == "pwd"))
                                    {
                                        val = "xxxxxxxxxxxxxx";
                                    }
                                    log.Write("    " + p.Name + ": " + val);
                                    if (!task.siteParameters.ContainsKey(p.Name))
                                    {
                                        task.siteParameters.Add(p.Name, p.Value);
                                    }
                                }
                            }
                        }

                        // A successful add logs the queue and reopens the fast-poll window.
                        if (TaskManager.AddTask(task))
                        {
                            TaskManager.WriteLog();
                            lastBeAttemptWithChange = DateTime.Now;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks, checking once a second, for as long as nobe.txt exists under rfshareBase, and
        /// does not look at the stop flag while waiting; errors while checking end the wait
        /// silently.
        /// </summary>
        private void ProcessNoBackendRequest()
        {
            try
            {
                string nobeFile = Work.rfshareBase + "nobe.txt";
                if (File.Exists(nobeFile))
                {
                    log.Write("IMPORTANT: No backend file located at " + nobeFile + ". Pausing backend connection until it is removed.");
                    log.Write("           This file is usually used during a VM NDA setup process.");

                    while (true)
                    {
                        if (!File.Exists(nobeFile))
                        {
                            log.Write("No backend file has been removed. Proceeding as normal.");
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Overwrites the file, relative to the working directory, with a local timestamp and the
        /// message; write errors reach the caller.
        /// </summary>
        private void WriteResultFile(string fname, string msg)
        {
            System.IO.File.WriteAllText(fname, System.DateTime.Now.ToString() + ": " + msg);
        }
    }
}
