using System;
using System.Collections.Generic;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Shape only until issue 9 writes the command.
    /// </summary>
    static class ListReports
    {
        public static List<string> reportExts = new List<string> { ".docx", ".xlsx", ".png", ".vsd", ".pptx", ".tif", ".zip" };

        public static void Run(Cmd cmd, string threadId, Log log)
        {
            throw new NotImplementedException("issue 9: ListReports.Run");
        }
    }
}
