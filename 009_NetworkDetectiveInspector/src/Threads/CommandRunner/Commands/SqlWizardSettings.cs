using System;
using System.Diagnostics;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Tests the SQL collector's wizard settings: ssdc in test mode with the command's flags
    /// ('|' separated); its answer is the result.
    /// </summary>
    static class SqlWizardSettings
    {
        public static void Run(Cmd cmd)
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
                process.StartInfo.FileName = "collectors\\sqldc\\ssdc.exe";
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
