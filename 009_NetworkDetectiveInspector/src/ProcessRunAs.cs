using System;
using System.Diagnostics;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// Starts a process as another Windows user. Shape only until issue 10.
    /// </summary>
    public static class ProcessRunAs
    {
        public static Process StartProcess(string user, string domain, string pwd, string exe, string commandLine, string workDir)
        {
            throw new NotImplementedException("issue 10: ProcessRunAs.StartProcess");
        }
    }
}
