namespace NetworkDetectiveInspector
{
    /// <summary>
    /// Timings, log counts and the backend addresses the threads read through Work.config. Each
    /// field can be set in the exe.config's appSettings under its own name.
    /// </summary>
    public class Config
    {
        public int logsToKeep = 10;
        public int statusUpdateSecs = 60;
        public int tasksSecsBackend = 10;
        public int tasksSecsPhp = 30;
        public bool usePhpPage = true;
        public string fmitNaWsUrl = "";
        public string ndPortalWsUrl = "";
        public string unitrendsScheme = "https";
        public string cmdTsPageUrl = "https://gatekeeper.example/cmd/getcmdts.php";
        /// <summary>Where RdcCollection gets SmClient: this address + "-x64" or "-x86", then ".hmacsha512" and ".zip".</summary>
        public string smclientDownloadUrl = "https://download.vendor.example/download/smclient";
    }
}
