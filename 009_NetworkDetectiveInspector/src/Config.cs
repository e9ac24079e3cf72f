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
        public int wsTimeoutMs = 100000;
        public string fmitNaWsUrl = "";
        public string ndPortalWsUrl = "";
        public string unitrendsScheme = "https";
        public string cmdTsPageUrl = "https://gatekeeper.example/cmd/getcmdts.php";
    }
}
