using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using NetworkDetectiveInspector.Threads.StatRunner;
using NetworkDetectiveInspector.Threads.Tasks;
using Utility;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// Process-wide settings of the service and the helpers every thread shares. Load reads each
    /// field from the exe.config's appSettings under the field's name (config fields too).
    /// </summary>
    public static class Work
    {
        public static Config config = new Config();

        public static string cwd = "";
        public static string deviceId = "";
        public static string registrationCode = "";
        public static string accountId = "";
        public static string wsCipher = "";
        public static string wsDomain = "";
        public static string wcfHost = "";
        public static string repositoryBase = "c:\\repository\\";
        public static string rfshareBase = "c:\\rfshare\\";
        public static string proxyFile = "proxy.settings";
        public static string accessibleIpsFile = "tmp\\accessible-ips.txt";
        public static string extraDbParamsNoPwd = "";
        public static string mainServiceName = "NetworkDetectiveInspector";
        public static string userTaskCallbackHost = "https://callback-service.example";

        public static bool forDiscoveryAgent = false;
        public static bool forEvlaTroServer = false;
        public static bool forNetworkGlueCollector = false;
        public static bool forRemoteDataCollector = false;
        public static bool isReportServer = false;

        public static bool deprovision = false;
        public static bool reboot = false;
        public static bool restartMainService = false;

        public static object repositoryLock = new object();
        public static List<string> betaAccountIds = new List<string>();
        public static List<string> scanFileExts = new List<string>() { ".ndf", ".cdf", ".sdf", ".wdf", ".ldf", ".hdf", ".pci", ".pcd", ".edf", ".ddf", ".zip" };

        public static TimeSpan defaultScanTimeout = TimeSpan.FromHours(24);
        public static TimeSpan defaultScanTimeoutForRdc = TimeSpan.FromHours(24);

        /// <summary>The collector programs CancelScans ends.</summary>
        static List<string> collectorNames = new List<string>() { "nddc", "nacmdline", "rftdc", "kprobe", "ssdc", "eddc", "WmiDispatcherCmdLine", "huntressscan" };

        /// <summary>
        /// Reads the appSettings into the fields of the same name; lists are comma separated,
        /// TimeSpans in d.hh:mm:ss. The base folders get their trailing backslash.
        /// </summary>
        public static void Load()
        {
            var settings = ConfigurationManager.AppSettings;
            foreach (string key in settings.AllKeys)
            {
                FieldInfo f = typeof(Work).GetField(key, BindingFlags.Public | BindingFlags.Static);
                object target = null;
                if (f == null)
                {
                    f = typeof(Config).GetField(key, BindingFlags.Public | BindingFlags.Instance);
                    target = config;
                }
                if (f == null) continue;
                string v = settings[key];
                if (f.FieldType == typeof(List<string>))
                    f.SetValue(target, v.Split(',').Select(s => s.Trim()).Where(s => s != "").ToList());
                else if (f.FieldType == typeof(TimeSpan))
                    f.SetValue(target, TimeSpan.Parse(v));
                else
                    f.SetValue(target, Convert.ChangeType(v, f.FieldType));
            }
            if (!repositoryBase.EndsWith("\\")) repositoryBase += "\\";
            // A relative repository is the install folder's; the programs the threads start run elsewhere.
            repositoryBase = Path.Combine(cwd, repositoryBase);
            if (!rfshareBase.EndsWith("\\")) rfshareBase += "\\";
            // Collectors write it from their own folder: a relative name is taken from the install folder.
            if (!Path.IsPathRooted(accessibleIpsFile)) accessibleIpsFile = Path.Combine(cwd, accessibleIpsFile);
            betaAccountIds = betaAccountIds.Select(s => s.ToUpper()).ToList();

            Version.useRftdc = File.Exists(Version.rftdcFile);
            Version.isFarmReportServer = File.Exists(Version.farmReportServerFile);
            Version.useGvm10 = File.Exists(Version.gvm10File);
        }

        public static com.evlatro.go.fmit_na_ws GetFmitNaWs()
        {
            com.evlatro.go.fmit_na_ws ws = new com.evlatro.go.fmit_na_ws();
            ws.Url = config.fmitNaWsUrl;
            return ws;
        }

        public static ndportal.ndportal_ws GetNdPortalWs()
        {
            ndportal.ndportal_ws ws = new ndportal.ndportal_ws();
            ws.Url = config.ndPortalWsUrl;
            return ws;
        }

        /// <summary>
        /// Sends the appliance's disks and its five busiest processes to the backend.
        /// </summary>
        public static void SendStats(com.evlatro.go.fmit_na_ws ws, Log log)
        {
            try
            {
                ws.SetApplianceStats(wsCipher, wsDomain, deviceId, GetStats());
            }
            catch (Exception e)
            {
                log.Write("SendStats Exception: " + e.Message);
            }
        }

        /// <summary>
        /// One line per fixed disk (disk=name total avail) and per busy process
        /// (process=name id cpu% memory), busiest first. CPU is measured over one second.
        /// </summary>
        public static string GetStats()
        {
            StringBuilder sb = new StringBuilder();
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                try
                {
                    if (!d.IsReady || d.DriveType != DriveType.Fixed) continue;
                    Disk disk = new Disk() { drive = d.Name, totalBytes = d.TotalSize, availBytes = d.AvailableFreeSpace };
                    sb.AppendLine("disk=" + disk.drive + " " + disk.totalBytes + " " + disk.availBytes);
                }
                catch { }
            }

            Dictionary<int, TimeSpan> before = new Dictionary<int, TimeSpan>();
            foreach (Process p in Process.GetProcesses())
            {
                try { before[p.Id] = p.TotalProcessorTime; } catch { }
            }
            Thread.Sleep(1000);
            List<ProcessStat> stats = new List<ProcessStat>();
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    TimeSpan start;
                    if (!before.TryGetValue(p.Id, out start)) continue;
                    double cpu = (p.TotalProcessorTime - start).TotalMilliseconds / 10.0 / Environment.ProcessorCount;
                    stats.Add(new ProcessStat() { name = p.ProcessName, id = p.Id, cpu = Math.Round(cpu, 1), mem = p.WorkingSet64 });
                }
                catch { }
            }
            stats.Sort(new ProcessStatCpuComparer());
            foreach (ProcessStat s in stats.Take(5))
            {
                sb.AppendLine("process=" + s.name + " " + s.id + " " + s.cpu + " " + s.mem);
            }
            return sb.ToString();
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// The working folder of a process on Linux ("" elsewhere): the collectors that the collections start by a
        /// relative or backslash path (the push dispatcher, ssdc) are known by it.
        /// </summary>
        static string WorkingFolder(int pid)
        {
            try
            {
                byte[] buffer = new byte[4096];
                int n = readlink("/proc/" + pid + "/cwd", buffer, buffer.Length);
                return n > 0 ? Encoding.UTF8.GetString(buffer, 0, n) : "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Marks the running collection canceled and ends the collector programs started from this
        /// install's collectors folder (one collection runs at a time, so these belong to the scan
        /// being cancelled).
        /// </summary>
        public static void CancelScans(int id)
        {
            // Set before the collectors end, so the collection waiting on them sees it was canceled.
            Threads.CollectionRunner.CollectionRunnerThread.collectionCanceled = true;
            string collectors = Path.Combine(cwd, "collectors");
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    string exe = "";
                    try { exe = p.MainModule.FileName; } catch { }
                    string cmdLine = "";
                    if (File.Exists("/proc/" + p.Id + "/cmdline"))
                    {
                        cmdLine = File.ReadAllText("/proc/" + p.Id + "/cmdline").Replace('\0', ' ');
                    }
                    bool ours = exe.StartsWith(collectors, StringComparison.OrdinalIgnoreCase) || cmdLine.Contains(collectors + Path.DirectorySeparatorChar)
                        || WorkingFolder(p.Id).StartsWith(collectors + Path.DirectorySeparatorChar);
                    if (ours && collectorNames.Any(n => (exe + " " + cmdLine).IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        p.Kill();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// An override file's number (hours or minutes) clamped to min..max; def when the file is
        /// missing or holds no number.
        /// </summary>
        public static TimeSpan GetTimeSpanFromFile(string file, TimeSpan def, int min, int max, string unit)
        {
            try
            {
                int n;
                if (File.Exists(file) && int.TryParse(File.ReadAllText(file).Trim(), out n))
                {
                    n = Math.Max(min, Math.Min(max, n));
                    return unit == "minutes" ? TimeSpan.FromMinutes(n) : TimeSpan.FromHours(n);
                }
            }
            catch { }
            return def;
        }

        /// <summary>The site parameter SdsVersion2 is "true".</summary>
        public static bool IsForSdsVersion2(Task task)
        {
            return task.siteParameters.GetKeyNoncase(NetworkDetectiveHelper.Util.Appliance.DetectorParameters.SDS_VERSION_2).ToLower() == "true";
        }

        /// <summary>
        /// Rebuilds the bundle the push dispatcher copies to remote computers
        /// (collectors\wmidispatcher\NetworkDetectiveDataCollectorNoRun.exe) from collectors\ndc.
        /// </summary>
        public static void MakePushBundle(Log log)
        {
            try
            {
                string bundle = Path.Combine(cwd, "collectors", "wmidispatcher", "NetworkDetectiveDataCollectorNoRun.exe");
                log.Write("Rebuilding the push bundle " + bundle + "...");
                Directory.CreateDirectory(Path.GetDirectoryName(bundle));
                Zip.CompressFolderWithRemovedStartingPath(bundle, Path.Combine(cwd, "collectors", "ndc"));
                log.Write("Push bundle rebuilt.");
            }
            catch (Exception e)
            {
                log.Write("MakePushBundle Exception: " + e.Message);
            }
        }

        /// <summary>dst's files are replaced by src's (dst is created when missing).</summary>
        public static void UpdatePreviousFolderFiles(string src, string dst)
        {
            MyUtility.RecreateDirClean(dst, 2000);
            MyUtility.CopyDirectory(src, dst);
        }
    }
}
