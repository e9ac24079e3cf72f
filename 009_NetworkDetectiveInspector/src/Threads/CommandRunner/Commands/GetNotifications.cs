using System;
using System.Collections.Generic;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Shape only until issue 9 writes the command.
    /// </summary>
    static class GetNotifications
    {
        public static void Run(Cmd cmd, string threadId, Log log)
        {
            throw new NotImplementedException("issue 9: GetNotifications.Run");
        }
    }
}
