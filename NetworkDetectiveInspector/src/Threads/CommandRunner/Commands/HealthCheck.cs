/*
 * Builds a key=value report: whether the backend web service answers, seconds since the last Linux
 * heartbeat, the queued task count, whether the repository base folder exists, and then whatever
 * Work.GetStats returns.
 */
using System;
using System.IO;
using System.Text;
using NetworkDetectiveInspector.Threads.Tasks;
using NetworkDetectiveInspector.Threads.WebServiceConnector;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// The appliance's health: backend connection, Linux heartbeat, queue, repository and the
    /// disk/process stats Work sends.
    /// </summary>
    static class HealthCheck
    {
        public static void Run(Cmd cmd)
        {
            StringBuilder sb = new StringBuilder();
            string ws;
            // A failed or throwing connection test still produces the rest of the report. An
            // exception adds its message after "Failed.".
            try
            {
                ws = Work.GetFmitNaWs().CanConnect() ? "Success." : "Failed.";
            }
            catch (Exception e)
            {
                ws = "Failed. " + e.Message;
            }
            sb.AppendLine("ws=" + ws);
            sb.AppendLine("hbsecs=" + IisConnectorThread.GetLastLinuxHeartbeatSeconds());
            // The task list is counted under its own lock, the same object TaskManager.tasks other
            // code can lock, so the count is read consistently.
            lock (TaskManager.tasks)
            {
                sb.AppendLine("queued=" + TaskManager.tasks.Count);
            }
            sb.AppendLine("repository=" + (Directory.Exists(Work.repositoryBase) ? "present" : "missing"));
            // Append, not AppendLine: the stats text is taken as it is, with no newline added.
            sb.Append(Work.GetStats());
            cmd.result = sb.ToString();
        }
    }
}
