using System.Collections.Generic;

namespace NetworkDetectiveInspector.Threads.CommandRunner
{
    /// <summary>
    /// The command a worker is running: its parameters (keys lower case) and what it answers.
    /// A worker reuses one Cmd, so Reset clears it between commands.
    /// </summary>
    public class Cmd
    {
        public int id = -1;
        public string opcode = "";
        public Dictionary<string, string> parameters = new Dictionary<string, string>();
        public Dictionary<string, string> siteParameters = new Dictionary<string, string>();
        public string result = "";
        public List<string> errorList = new List<string>();
        public bool skipSendingResults = false;

        public void Reset()
        {
            id = -1;
            opcode = "";
            parameters.Clear();
            siteParameters.Clear();
            result = "";
            errorList.Clear();
            skipSendingResults = false;
        }
    }
}
