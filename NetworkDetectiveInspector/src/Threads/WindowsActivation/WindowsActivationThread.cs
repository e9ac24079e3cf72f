/*
 * Checks once a minute whether Windows is activated and, if it is not, installs a product key from
 * the backend once the appliance is old enough. Age comes from the creation time of
 * install-date.txt. At 25 or more whole days the thread fetches a key from the web service,
 * retrying every minute, and applies it through slmgr.vbs. The outer loop keeps checking until it
 * sees activation or finds the install-date file missing. It then reports the activation state to
 * the backend, retrying each minute until the call succeeds or the thread is stopped.
 */
using System;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using Utility;
using NetworkDetectiveInspector.com.evlatro.go;

namespace NetworkDetectiveInspector.Threads.WindowsActivation
{
    class WindowsActivationThread
    {
        Thread thread;
        private Log log = null;
        private bool running = true;
        fmit_na_ws ws = null;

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
            log = new Log(Program.applicationPath + "\\log", "windowsactivation.dbg");
            log.PreviousDirectory = Program.applicationPath + "\\log\\previous";
            log.LogsToKeep = Work.config.logsToKeep;
            log.Open();
            log.Write("Version: " + Version.version);
            log.Write("Device ID: " + Work.deviceId);
            log.Write("Entering main flow...");

            ws = Work.GetFmitNaWs();

            // firstTry limits startup messages to the first pass; lastCountInDays limits the
            // waiting message to once per day count.
            bool firstTry = true;
            int lastCountInDays = -1;
            string key = "";
            bool windowsActivated = false;

            while (running)
            {
                try
                {
                    windowsActivated = IsWindowsActivated();

                    if (windowsActivated)
                    {
                        log.Write("Windows is activated.");
                        break;
                    }

                    // Once a key has been fetched, later passes only re-check activation and never
                    // fetch or apply a key again.
                    if (key == "")
                    {
                        if (firstTry)
                        {
                            log.Write("Windows is not activated.");
                        }

                        if (!File.Exists("install-date.txt"))
                        {
                            log.Write("Missing install date file, automatic activation is disabled.");
                            // Leaving here still runs the backend report below, with
                            // windowsActivated false.
                            break;
                        }
                        FileInfo fi = new FileInfo("install-date.txt");

                        if (firstTry)
                        {
                            log.Write("Appliance Install Date: " + fi.CreationTimeUtc.ToString());
                        }

                        // Days counts whole elapsed days: a file created 24 days 23 hours ago
                        // gives 24 and the thread keeps waiting; an hour later it gives 25 and a
                        // key is fetched.
                        TimeSpan ts = DateTime.UtcNow.Subtract(fi.CreationTimeUtc);
                        if (ts.Days >= 25)
                        {
                            log.Write(ts.Days.ToString() + " day(s) have passed since the appliance was installed. 25+ days so getting a Windows Key...");

                            // If the thread is stopped before a key arrives, key stays empty and
                            // fails the format check below, so nothing is applied.
                            while (running)
                            {
                                try
                                {
                                    key = ws.GetApplianceKey(Work.deviceId);
                                    break;
                                } catch (Exception e)
                                {
                                    log.Write(e.ToString());
                                }

                                for (int i = 0; i < 60; i++)
                                {
                                    if (!running)
                                    {
                                        break;
                                    }
                                    Thread.Sleep(1000);
                                }
                            }

                            log.Write("Applying Windows Key...");
                            // Leaves after one run, whatever slmgr prints; only an exception leads
                            // to another attempt a minute later. The output is only logged, and
                            // activation is confirmed by a later IsWindowsActivated pass.
                            while(true) {
                                try
                                {
                                    if (!IsValidProductKey(key))
                                    {
                                        log.Write("Received Windows Key has an invalid format, not applying.");
                                        break;
                                    }

                                    using (var process = new System.Diagnostics.Process())
                                    {
                                        process.StartInfo.UseShellExecute = false;
                                        process.StartInfo.RedirectStandardOutput = true;
                                        process.StartInfo.RedirectStandardError = false;
                                        process.StartInfo.CreateNoWindow = true;
                                        process.StartInfo.FileName = "cscript.exe";
                                        process.StartInfo.Arguments = "c:\\windows\\system32\\slmgr.vbs /ipk " + key;
                                        process.StartInfo.Verb = "runas";
                                        process.Start();

                                        string token = process.StandardOutput.ReadToEnd().Trim();
                                        log.Write(token);
                                        break;
                                    }
                                } catch (Exception ex)
                                {
                                    log.Write(ex.ToString());
                                }

                                for (int i = 0; i < 60; i++)
                                {
                                    if (!running)
                                    {
                                        break;
                                    }
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                        else
                        {
                            if (firstTry || lastCountInDays != ts.Days)
                            {
                                log.Write(ts.Days.ToString() + " day(s) have passed since the appliance was installed. Waiting until 25 have passed.");
                                lastCountInDays = ts.Days;
                            }
                        }
                    }
                } catch (Exception e)
                {
                    log.Write(e.ToString());
                }

                firstTry = false;
                for (int i = 0; i < 60; i++)
                {
                    if (!running)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
            }

            // running is still true only when the loop ended through a break (activated or no
            // install-date file), so a stop skips the report.
            if (running)
            {
                try
                {
                    log.Write("Updating Windows Activation settting on backend, value: " + windowsActivated.ToString());
                    while (running)
                    {
                        try
                        {
                            // A new client is created on each attempt, held in a local that hides
                            // the ws field.
                            fmit_na_ws ws = Work.GetFmitNaWs();
                            ws.SetApplianceLicenseSuccess(Work.deviceId, windowsActivated);
                            log.Write("Success.");
                            break;
                        }
                        catch (Exception e)
                        {
                            log.Write("Failed: " + e.Message);
                        }

                        for (int i = 0; i < 60; i++)
                        {
                            if (!running)
                            {
                                break;
                            }
                            Thread.Sleep(1000);
                        }
                    }
                } catch (Exception e)
                {
                    log.Write("Failed: " + e.Message);
                }
            }

            log.Write("End of thread.");
        }

        /// <summary>
        /// Accepts only letters, digits and hyphens, so no other character reaches the slmgr
        /// argument string: AB12-CD34 passes, AB12 CD34 fails.
        /// </summary>
        private static bool IsValidProductKey(string key)
        {
            return !string.IsNullOrEmpty(key) && Regex.IsMatch(key, "^[A-Za-z0-9-]+$");
        }

        /// <summary>
        /// Queries WMI SoftwareLicensingProduct and returns true at the first product whose
        /// licensestatus is 1 and whose name starts with Windows, disposing each object as the loop
        /// moves on. Any WMI error gives false, which the thread treats as not activated.
        /// </summary>
        private bool IsWindowsActivated()
        {
            try
            {
                using ManagementClass cpuClass = new ManagementClass("root\\CIMV2:SoftwareLicensingProduct");
                using var CpuCol = cpuClass.GetInstances();
                foreach (ManagementObject mo in CpuCol)
                using (mo)
                {
                    object status = mo.GetPropertyValue("licensestatus");
                    if (status != null)
                    {
                        if (Convert.ToInt32(status.ToString()) == 1)
                        {
                            string name = mo.GetPropertyValue("name").ToString();
                            if (name.StartsWith("Windows"))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
