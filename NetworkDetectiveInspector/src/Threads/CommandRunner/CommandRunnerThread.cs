/*
 * Hosts the command runner. Start launches a background thread that opens its own log, starts five
 * WorkerThread instances that pull and execute commands, and then idles in a one-second sleep loop
 * until Stop clears the running flag. Stop marks every pooled worker as not running and aborts the
 * host thread. The static helpers give other code retrying access to the backend: UploadData
 * pushes a byte payload through the scan transfer service, and ChangeStatusWrapper and
 * ChangeStatus set a job's status through the web service from Work.GetFmitNaWs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Utility;
using System.ServiceModel;

namespace NetworkDetectiveInspector.Threads.CommandRunner
{
    public class CommandRunnerThread
    {
        public bool running = true;
        private Thread thread;
        private Cmd cmd = new Cmd();
        private Log log;
        /// <summary>
        /// Static, so every instance shares one pool; workers are added in EnterFlow and never
        /// removed, and Stop walks whatever the list holds.
        /// </summary>
        private static List<WorkerThread> threadPool = new List<WorkerThread>();

        public void Stop()
        {
            // The catch swallows anything thrown here. For example, if Stop runs before
            // StartThread has created the log, log.Write throws first and the worker flags are
            // left unchanged.
            try
            {
                log.Write("Asked to stop running.");
                foreach (WorkerThread worker in threadPool)
                {
                    worker.running = false;
                }
                running = false;
                thread.Abort();
            }
            catch { }
        }

        public void Start()
        {
            thread = new Thread(StartThread);
            thread.Start();
        }

        public void StartThread()
        {
            log = new Log(Program.applicationPath + "\\log", "commandrunner.dbg");
            log.PreviousDirectory = Program.applicationPath + "\\log\\previous";
            log.LogsToKeep = Work.config.logsToKeep;
            log.Open();
            log.Write("Version: " + Version.version);
            EnterFlow();
        }

        private void EnterFlow()
        {
            log.Write("Starting command runner worker threads...");
            // Workers are numbered 1 to 5, and that number selects each worker's log file and task
            // owner name; they are background threads, so they never keep the process alive.
            for (int i = 0; i < 5; i++)
            {
                WorkerThread state = new WorkerThread(i + 1);
                state.myThread = new Thread(state.DoWork);
                state.myThread.IsBackground = true;
                state.myThread.Start();
                threadPool.Add(state);
            }

            log.Write("Entering main loop...");
            while (running)
            {
                Thread.Sleep(1000);
            }
        }

        public static string UploadData(byte[] data, int dbid, Log log)
        {
            string lastError = "";
            bool success = false;
            // Up to 10 attempts. Each failure waits 5 seconds, including the last one, so an
            // upload that never succeeds sleeps at least 50 seconds in total.
            for (int i = 0; i < 10; i++)
            {
                lastError = "";
                try
                {
                    log.Write("Uploading data...");
                    ScanTransferService.ScanTransferClient client = new ScanTransferService.ScanTransferClient();
                    string dbid2 = dbid + "";
                    log.Write("Bytes to upload: " + data.Length);
                    client.PutScan(ref dbid2, ref data);
                    success = true;
                }
                catch (Exception err)
                {
                    lastError = err.Message;
                    log.Write("UploadData Upload Exception: " + err.Message);
                    if (err.InnerException != null)
                    {
                        log.Write("UploadData Inner Exception: " + err.InnerException.Message);
                        lastError = err.InnerException.Message;
                    }
                    Thread.Sleep(5000); //sleep 5 seconds
                    continue;
                }
                break;
            }
            if (success)
            {
                log.Write("Success.");
                return "";
            }
            else
            {
                log.Write("Max 10 tries exceeded. Upload failed.");
                // Returns an empty string on success and otherwise this text plus the last error,
                // preferring the inner exception's message, so callers test for an empty string
                // rather than a boolean.
                return "Max 10 tries exceeded. Upload failed. " + lastError;
            }
        }

        public static bool ChangeStatusWrapper(int dbid, string status, Log log)
        {
            bool success = false;

            // Each outer attempt calls ChangeStatus, which already retries up to 300 times one
            // second apart. A service that never answers therefore costs about 10 × (299 s + 5 s)
            // = 3040 s, roughly 51 minutes, before false is returned.
            for (int i = 0; i < 10; i++)
            {
                log.Write("Setting status to " + status + "...");
                try
                {
                    if (ChangeStatus(dbid, status, log))
                    {
                        success = true;
                        break;
                    }
                }
                catch (Exception err)
                {
                    log.Write("UploadScan Status Exception: " + err.Message);
                }
                Thread.Sleep(5000); //sleep 5 seconds
            }

            if (success)
            {
                log.Write("Success.");
            }
            else
            {
                log.Write("Max 10 tries exceeded. Status change failed.");
            }
            return success;
        }

        public static bool ChangeStatus(string dbid, string status, Log log)
        {
            try
            {
                // A non-numeric id such as "abc" makes int.Parse throw, which is logged and
                // becomes a false result.
                int dbid_int = int.Parse(dbid);
                return ChangeStatus(dbid_int, status, log);
            }
            catch (Exception err)
            {
                log.Write("ChangeStatus Exception: " + err.Message);
            }
            return false;
        }

        public static bool ChangeStatus(int dbid, string status, Log log)
        {
            for (int i = 1; i <= 300; i++)
            {
                // There is no pause before the first try, so 300 tries sleep 299 seconds in total.
                if (i != 1) Thread.Sleep(1000);
                try
                {
                    com.evlatro.go.fmit_na_ws ws = Work.GetFmitNaWs();
                    ws.SetInternalScanStatus(dbid, status);
                    return true;
                }
                catch (Exception err)
                {
                    log.Write("ChangeStatus Exception (try " + i + " of 300): " + err.Message);
                }
            }

            return false;
        }
    }
}
