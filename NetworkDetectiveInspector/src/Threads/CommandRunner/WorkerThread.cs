/*
 * Each WorkerThread repeatedly claims the next "cmd" task from TaskManager under the owner name
 * commandrunnerworker-<id>. It runs that task on a short-lived background thread and waits for it
 * before claiming another, then reports the outcome to the backend web service. ValidateTask
 * copies the task's opcode, id and parameters into the worker's single Cmd. RunCommand dispatches
 * on the lower-cased opcode to a command class and sends the result, and PerformWork resets the
 * Cmd afterwards. The task and cmd fields are shared between DoWork and the thread it starts.
 * StopWork ends the loop, after which DoneEvent is signalled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using NetworkDetectiveInspector.Threads.Tasks;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner
{
    public class WorkerThread
    {
        private Task task = null;
        private Cmd cmd = new Cmd();
        private Log log = null;
        private int _threadId;
        /// <summary>
        /// Stays unsignalled until DoWork leaves its loop, so a caller can wait on DoneEvent to
        /// know the worker has finished.
        /// </summary>
        private ManualResetEvent _doneEvent;
        /// <summary>
        /// One web service client per worker, created in the constructor and used to send every
        /// result.
        /// </summary>
        private com.evlatro.go.fmit_na_ws ws = null;
        private bool _stopWork = false;
        public bool running = true;
        public Thread myThread;

        public ManualResetEvent DoneEvent
        {
            get { return _doneEvent; }
            set { _doneEvent = value; }
        }

        /// <summary>
        /// Opens the worker's own log file, commandrunnerworker-&lt;id&gt;.dbg, so each worker
        /// writes to a separate file.
        /// </summary>
        public WorkerThread(int threadId)
        {
            _threadId = threadId;
            _doneEvent = new ManualResetEvent(false);
            ws = Work.GetFmitNaWs();
            log = new Log(Program.applicationPath + "\\log", "commandrunnerworker-" + _threadId + ".dbg");
            log.PreviousDirectory = Program.applicationPath + "\\log\\previous";
            log.LogsToKeep = Work.config.logsToKeep;
            log.Open();
            log.Write("Version: " + Version.version);
        }

        public void DoWork()
        {
            bool keepWorking = true;

            while (true)
            {
                try
                {
                    task = TaskManager.GetNextTask("cmd", "commandrunnerworker-" + _threadId);
                    if (task != null)
                    {
                        try
                        {
                            log.Write("Got task: " + task.id);
                            // The task runs on its own thread so this loop can keep checking the
                            // stop flag every 200 ms. If StopWork is requested while the task is
                            // still running, that thread is aborted.
                            Thread t = new Thread(PerformWork);
                            t.IsBackground = true;
                            t.Start();

                            while (t.IsAlive)
                            {
                                if (_stopWork == true)
                                {
                                    break;
                                }
                                Thread.Sleep(200);
                            }
                            if (t.IsAlive)
                            {
                                try { t.Abort(); } catch {}
                            }
                        }
                        catch { }
                    }
                }
                catch (Exception err)
                {
                    log.Write(err.Message);
                }

                // The stop flag is read under the same lock StopWork takes. After a stop the loop
                // exits; otherwise it pauses 250 ms before asking for the next task.
                lock (this)
                {
                    if (_stopWork) keepWorking = false;
                }

                if (!keepWorking) break;

                Thread.Sleep(250);
            }

            _doneEvent.Set();
        }

        public void StopWork()
        {
            lock (this)
            {
                _stopWork = true;
            }
        }

        /// <summary>
        /// Validates and runs the task, then marks it finished with Audit. cmd.Reset runs after
        /// both success and failure, but it is skipped when running was cleared by the time a
        /// command completes.
        /// </summary>
        private void PerformWork()
        {
            try
            {
                log.Write("New Command in task queue, validating params...");
                if (ValidateTask(task))
                {
                    log.Write("Params valid.");
                    log.Write("Running command " + cmd.opcode + " (" + cmd.id + ")...");
                    RunCommand();
                    Audit.FinishTask(cmd.id + "");
                    if (!running) return;
                }
                else
                {
                    log.Write("PARAMS NOT VALID!");
                }
            }
            catch (Exception err)
            {
                log.Write("TASK EXCEPTION: " + err.Message);
            }
            cmd.Reset();
        }

        /// <summary>
        /// Returns false when the task has no opcode parameter or anything throws, such as on null
        /// parameters. Keys are lower-cased when copied, so among keys that differ only in case the
        /// first one wins. opcode and scanid are not copied into cmd.parameters.
        /// </summary>
        private bool ValidateTask(Task task)
        {
            try
            {
                if (task.parameters.ContainsKey("opcode"))
                {
                    cmd.opcode = task.parameters["opcode"];
                    cmd.id = task.id;

                    // Site parameters are copied here only when a case-sensitive "Subdomain" key
                    // exists. The loop further down copies them regardless, and ContainsKey stops
                    // either pass from adding a key twice.
                    if (task.siteParameters != null && task.siteParameters.ContainsKey("Subdomain"))
                    {
                        foreach (KeyValuePair<string, string> param in task.siteParameters)
                        {
                            string key = param.Key.ToLower();
                            if (cmd.siteParameters.ContainsKey(key) == false)
                            {
                                cmd.siteParameters.Add(key, param.Value);
                            }
                        }
                    }

                    foreach (KeyValuePair<string, string> param in task.parameters)
                    {
                        string key = param.Key.ToLower();
                        if (key == "opcode" || key == "scanid")
                        {
                            //ignore
                        }
                        else if (!cmd.parameters.ContainsKey(key))
                        {
                            cmd.parameters.Add(key, param.Value);
                        }
                    }

                    if (task.siteParameters != null)
                    {
                        foreach (KeyValuePair<string, string> param in task.siteParameters)
                        {
                            string key = param.Key.ToLower();
                            if (!cmd.siteParameters.ContainsKey(key))
                            {
                                cmd.siteParameters.Add(key, param.Value);
                            }
                        }
                    }
                    return true;
                }
            }
            catch { }
            return false;
        }

        private void RunCommand()
        {
            // An id of -1 returns without running anything or reporting to the backend.
            if(cmd.id == -1) {
                return;
            }
            // Opcodes are matched in lower case, so "FileToInspector" and "filetoinspector" reach
            // the same handler. An unknown opcode becomes an error that is reported back like any
            // other.
            switch (cmd.opcode.ToLower())
            {
                case "info": Commands.Info.Run(cmd); break;
                case "ndcwizardsettings": Commands.NdcWizardSettings.Run(cmd, log); break;
                case "sqlwizardsettings": Commands.SqlWizardSettings.Run(cmd); break;
                case "exchangewizardsettings": Commands.ExchangeWizardSettings.Run(cmd); break;
                case "getlogs": Commands.GetLogs.Run(cmd, _threadId + ""); break;
                case "healthcheck": Commands.HealthCheck.Run(cmd); break;
                case "updateappliance": Commands.UpdateAppliance.Run(cmd); break;
                case "listfinishedscans": Commands.ListFinishedScans.Run(cmd, _threadId + ""); break;
                case "getfinishedscan": Commands.GetFinishedScan.Run(cmd, _threadId + ""); break;
                case "filetoinspector":
                    // Discovery agents refuse file-to-inspector and report the refusal as a normal
                    // result rather than an error.
                    if (Work.forDiscoveryAgent)
                    {
                        cmd.result = "This device type does not support file to inspector.";
                        break;
                    }
                    else
                    {
                        Commands.FileToInspector.Run(cmd, log, _threadId);
                        break;
                    }
                case "retrieveexternalscan":
                    if (Work.forDiscoveryAgent)
                    {
                        cmd.result = "This device type does not support retrieve external scan.";
                        break;
                    }
                    else
                    {
                        Commands.RetrieveExternalScan.Run(cmd, log);
                        break;
                    }
                case "getnotifications":
                    if (Work.forRemoteDataCollector || Work.forDiscoveryAgent)
                    {
                        cmd.result = "This device type does not support get notifications.";
                        break;
                    }
                    else
                    {
                        Commands.GetNotifications.Run(cmd, _threadId + "", log);
                        break;
                    }
                case "cancelscan":
                    {
                        // A missing or non-numeric cancelid leaves cancelid at 0, which is still
                        // passed to Work.CancelScans, and the collection runner's canceled flag is
                        // set either way.
                        int cancelid = 0;
                        try
                        {
                            if (cmd.parameters.ContainsKey("cancelid"))
                            {
                                int.TryParse(cmd.parameters["cancelid"], out cancelid);
                            }
                        }
                        catch { }
                        log.Write("ID to be canceled: " + cancelid);
                        Work.CancelScans(cancelid);
                        cmd.result = "Cancel scan received.";
                        CollectionRunner.CollectionRunnerThread.collectionCanceled = true;
                        break;
                    }
                case "listreports":
                    Commands.ListReports.Run(cmd, _threadId + "", log);
                    break;
                case "getreports":
                    Commands.GetReports.Run(cmd, log, _threadId + "");
                    break;
                case "getallscansandforms":
                    Commands.GetAllScansAndForms.Run(cmd, log, _threadId + "");
                    break;
                case "setsiteconfig":
                    Commands.SetSiteConfig.Run(cmd, log, _threadId + "");
                    break;
                case "maintenance":
                    Commands.Maintenance.Run(cmd, log, _threadId);
                    break;
                case "setautoupdate":
                    Commands.SetAutoUpdate.Run(cmd, log, _threadId);
                    break;
                case "usertask":
                    Threads.CommandRunner.Commands.UserTask.Run(cmd, log, _threadId);
                    break;
                default:
                    cmd.errorList.Add("Unknown opcode: " + cmd.opcode.ToLower());
                    break;
            }

            log.Write("Results: " + Environment.NewLine + cmd.result);
            if (cmd.errorList.Count > 0)
            {
                log.Write("Error: " + Environment.NewLine + string.Join(Environment.NewLine, cmd.errorList.ToArray()));
            }
            try
            {
                log.Write("Sending results to backend...");
                // Any error replaces the command's own result text; for example, errors "a" and
                // "b" are sent as "Error: a" and "b" on separate lines.
                if (cmd.errorList.Count > 0) cmd.result = "Error: " + string.Join(Environment.NewLine, cmd.errorList.ToArray());
                com.evlatro.go.Scan scan = new com.evlatro.go.Scan();
                scan.StartDate = DateTime.UtcNow;
                scan.RequestDate = scan.StartDate;
                scan.Id = cmd.id;
                // With skipSendingResults set, the scan is sent without BinaryResults being
                // assigned.
                if (!cmd.skipSendingResults)
                {
                    scan.BinaryResults = Encoding.UTF8.GetBytes(cmd.result.Trim());
                }
                // A successful retrieveexternalscan is sent with status Requested; every other
                // outcome, including a failed retrieveexternalscan, is marked Done.
                if (cmd.opcode.ToLower() == "retrieveexternalscan" && cmd.errorList.Count == 0)
                {
                    scan.Status = "Requested";
                }
                else
                {
                    scan.Status = "Done";
                }

                ws.SetInternalScan(scan, Work.deviceId);
                log.Write("Success.");
                // These flags are checked only after the result was sent, so the backend receives
                // the outcome before the process exits, reboots or asks the updater for a restart.
                if (Work.deprovision)
                {
                    log.Write("Asked to be deprovisioned, exiting.");
                    Environment.Exit(0);
                }
                if (Work.reboot)
                {
                    log.Write("Asked to be reboot...");
                    System.Diagnostics.Process.Start("ShutDown", "/r /t 0");
                }
                if (Work.restartMainService)
                {
                    log.Write("Asking updater to restart us...");
                    // The restart is requested by writing the main service name to restartnda.txt
                    // in the sibling updater folder, resolved against the working directory.
                    File.WriteAllText("..\\updater\\restartnda.txt", Work.mainServiceName);
                }

                log.Write("Finished.");
            }
            catch (Exception err)
            {
                // A failed report is only logged and RunCommand returns normally, so PerformWork
                // still marks the task finished with Audit.
                log.Write("EXCEPTION: " + Environment.NewLine + err.Message);
            }
        }
    }
}
