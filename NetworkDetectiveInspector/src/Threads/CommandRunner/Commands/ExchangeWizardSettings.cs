/*
 * Runs the collectors\edc\eddc.exe tool in test mode with the command's pipe-separated flags and
 * stores its trimmed standard output as the command result. Any exception, such as the executable
 * not being found, is added to the command's error list instead.
 */
using System;
using System.Diagnostics;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    static class ExchangeWizardSettings
    {
        public static void Run(Cmd cmd)
        {
            try
            {
                string flags = "";
                if (cmd.parameters.ContainsKey("flags")) flags = cmd.parameters["flags"];
                string[] rawFlags = flags.Split('|');
                using Process process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = "collectors\\edc\\eddc.exe";
                // Pipe separators become spaces: flags "a|b" produce the arguments "-test a b".
                process.StartInfo.Arguments = "-test " + string.Join(" ", rawFlags);
                process.Start();
                // Standard error is drained asynchronously while standard output is read, so the
                // child process cannot block on a full error pipe.
                var errRead = process.StandardError.ReadToEndAsync();
                string line = process.StandardOutput.ReadToEnd().Trim();
                string err = errRead.Result.Trim();
                process.WaitForExit();
                cmd.result = line;
            }
            catch(Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
