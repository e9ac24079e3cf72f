/*
 * Validates the enabled parameter and writes it as the whole content of the updater's
 * autoupdate.txt.
 */
using System;
using System.IO;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Switches the updater's automatic updates on or off (parameter enabled = true|false): the
    /// updater reads ..\updater\autoupdate.txt.
    /// </summary>
    static class SetAutoUpdate
    {
        public static void Run(Cmd cmd, Log log, int threadId)
        {
            try
            {
                string enabled = "";
                // Trimming and lowercasing make " TRUE " acceptable. The file then receives
                // exactly "true" or "false".
                if (cmd.parameters.ContainsKey("enabled")) enabled = cmd.parameters["enabled"].Trim().ToLower();
                if (enabled != "true" && enabled != "false")
                {
                    // Any other value, including a missing one, writes nothing.
                    cmd.errorList.Add("Parameter enabled must be true or false.");
                    return;
                }
                log.Write("Automatic updates: " + enabled);
                // The path is relative, so it resolves against the process's current directory,
                // not applicationPath.
                File.WriteAllText("..\\updater\\autoupdate.txt", enabled);
                cmd.result = "Automatic updates " + (enabled == "true" ? "enabled." : "disabled.");
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
