using System;
using System.Diagnostics;
using System.IO;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Tests the network collector's wizard settings: nddc in test mode with the command's flags.
    /// </summary>
    static class NdcWizardSettings
    {
        public static void Run(Cmd cmd, Log log)
        {
            log.Write("Testing network collector settings...");
            RunTestMode(cmd, Path.Combine(Work.cwd, "collectors", "ndc", "nddc.exe"));
        }

        /// <summary>
        /// Runs the collector in test mode with the command's flags ('|' separated); its answer is the result.
        /// </summary>
        public static void RunTestMode(Cmd cmd, string collector)
        {
            try
            {
                string flags = "";
                if (cmd.parameters.ContainsKey("flags")) flags = cmd.parameters["flags"];
                string[] rawFlags = flags.Split('|');
                Process process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = collector;
                process.StartInfo.Arguments = "-test " + string.Join(" ", rawFlags);
                process.Start();
                string line = process.StandardOutput.ReadToEnd().Trim();
                string err = process.StandardError.ReadToEnd().Trim();
                process.WaitForExit();
                cmd.result = line;
                if (line == "" && err != "") cmd.errorList.Add(err);
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
