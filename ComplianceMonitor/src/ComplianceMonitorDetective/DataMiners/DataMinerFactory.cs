/*
 * Maps each check type to the miner that reads its values, and runs the command-line tools that
 * AuditpolMiner and PolicyMiner parse. Each Create call builds a new miner, so
 * ComplianceMonitorCollector keeps one per check type for a single Collect call.
 */
using ComplianceMonitorCommon;
using System;
using System.Diagnostics;

namespace ComplianceMonitorDetective.DataMiners
{
    /// <summary>
    /// Reads the current value that one rule's CheckPattern names.
    /// </summary>
    public interface IDataMiner
    {
        string Mine(string checkPattern);
    }

    public class DataMinerFactory
    {
        public IDataMiner Create(CheckType checkType)
        {
            switch (checkType)
            {
                case CheckType.RegistryValue: return new RegistryValueMiner();
                case CheckType.FileExistance: return new FileExistanceMiner();
                case CheckType.OpenPorts: return new OpenPortsMiner();
                case CheckType.Policy: return new PolicyMiner();
                case CheckType.Auditpol: return new AuditpolMiner();
                case CheckType.DeviceInstallation: return new DeviceInstallationMiner();
                // An unmapped check type throws here; Collect catches it, logs the rule and leaves
                // it out.
                default: throw new ArgumentException($"No data miner for check type {checkType}");
            }
        }

        /// <summary>
        /// Runs a Windows tool found on the PATH and returns what it printed.
        /// </summary>
        internal static string RunTool(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            using (Process process = Process.Start(startInfo))
            {
                // Reading standard output to its end before waiting keeps the tool from blocking
                // on a full pipe buffer.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
