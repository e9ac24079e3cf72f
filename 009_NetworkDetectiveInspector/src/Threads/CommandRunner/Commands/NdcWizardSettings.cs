using System;
using System.Diagnostics;
using Utility;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Tests the network collector's wizard settings: nddc in test mode with the command's flags
    /// ('|' separated); its answer is the result.
    /// </summary>
    static class NdcWizardSettings
    {
        public static void Run(Cmd cmd, Log log)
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
                process.StartInfo.FileName = System.IO.Path.Combine(Work.cwd, "collectors", "ndc", "nddc.exe");
                process.StartInfo.Arguments = "-test " + string.Join(" ", rawFlags);
                log.Write("Testing network collector settings...");
                process.Start();
                string line = process.StandardOutput.ReadToEnd().Trim();
                string err = process.StandardError.ReadToEnd().Trim();
                process.WaitForExit();
                if (err != "") log.Write("nddc: " + err);
                cmd.result = line;
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
