using System;
using System.Collections.Generic;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Shape only until issue 9 writes the command.
    /// </summary>
    static class ListFinishedScans
    {
        public static void Run(Cmd cmd, string threadId)
        {
            throw new NotImplementedException("issue 9: ListFinishedScans.Run");
        }
    }
}
