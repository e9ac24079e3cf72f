/*
 * Builds a plain-text identity report, one "Label: value" line each, from the version, device id,
 * Work flags, machine name, OS and uptime. GetApplianceType and GetApplianceRole are public so
 * other code can get the same labels.
 */
using System;
using System.Text;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// The appliance's identity: version, device, type and role, host and OS.
    /// </summary>
    static class Info
    {
        public static void Run(Cmd cmd)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Version: " + Version.version);
            sb.AppendLine("Device ID: " + Work.deviceId);
            sb.AppendLine("Type: " + GetApplianceType());
            sb.AppendLine("Role: " + GetApplianceRole());
            sb.AppendLine("Machine: " + Environment.MachineName);
            sb.AppendLine("OS: " + Environment.OSVersion.VersionString);
            // TickCount goes negative after about 24.9 days, and masking with int.MaxValue clears
            // the sign bit so the span is never negative. For example, 90061000 ms prints as
            // 1.01:01:01.
            sb.AppendLine("Uptime: " + TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue).ToString(@"d\.hh\:mm\:ss"));
            cmd.result = sb.ToString();
        }

        /// <summary>The device type the Work flags name.</summary>
        public static string GetApplianceType()
        {
            // The checks run in order and the first true flag wins. If several flags are set, the
            // earlier one names the type, and "Inspector" is used when none is set.
            if (Work.forDiscoveryAgent) return "Discovery Agent";
            if (Work.forRemoteDataCollector) return "Remote Data Collector";
            if (Work.forNetworkGlueCollector) return "Network Glue Collector";
            if (Work.forEvlaTroServer) return "Server";
            return "Inspector";
        }

        /// <summary>
        /// Checks go from the most specific role to the least, so a beta farm report server is
        /// never reported as just a farm report server. With no flag set, the role is "Collector".
        /// </summary>
        public static string GetApplianceRole()
        {
            if (Version.isBetaFarmReportServer) return "Beta Farm Report Server";
            if (Version.isFarmReportServer) return "Farm Report Server";
            if (Work.isReportServer) return "Report Server";
            return "Collector";
        }
    }
}
