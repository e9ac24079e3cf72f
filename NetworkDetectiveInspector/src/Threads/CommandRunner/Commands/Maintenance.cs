/*
 * Maps the action parameter to one of the Work flags for reboot, main service restart or
 * deprovisioning, and sets the answering result text. The flag is only set here and is never
 * cleared.
 */
using System;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Maintenance requests (parameter action = reboot | restart | deprovision): sets the flag the
    /// worker acts on once the result has reached the backend.
    /// </summary>
    static class Maintenance
    {
        public static void Run(Cmd cmd, Log log, int threadId)
        {
            string action = "";
            // Trimming and lowercasing make " Reboot " match "reboot". A missing parameter stays
            // empty and falls to the default case.
            if (cmd.parameters.ContainsKey("action")) action = cmd.parameters["action"].Trim().ToLower();
            log.Write("Maintenance action: " + action);
            switch (action)
            {
                case "reboot":
                    Work.reboot = true;
                    cmd.result = "Reboot requested.";
                    break;
                case "restart":
                    Work.restartMainService = true;
                    cmd.result = "Service restart requested.";
                    break;
                case "deprovision":
                    Work.deprovision = true;
                    cmd.result = "Deprovision requested.";
                    break;
                default:
                    // An unknown action sets no flag and leaves the result empty.
                    cmd.errorList.Add("Unknown maintenance action: " + action);
                    break;
            }
        }
    }
}
