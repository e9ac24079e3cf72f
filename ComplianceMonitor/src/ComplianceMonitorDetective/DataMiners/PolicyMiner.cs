using System;
using System.Collections.Generic;
using System.IO;

namespace ComplianceMonitorDetective.DataMiners
{
    /// <summary>
    /// Pattern "Section\Key" of the local security policy as secedit exports it, e.g. System Access\MinimumPasswordLength.
    /// The text after '='; empty when the policy does not set the key.
    /// </summary>
    public class PolicyMiner : IDataMiner
    {
        private Dictionary<string, string> policy;

        public string Mine(string checkPattern)
        {
            if (policy == null)
                policy = Export();
            return policy.TryGetValue(checkPattern, out string value) ? value : string.Empty;
        }

        /// <summary>
        /// The export is an INF file: "[Section]" lines, each followed by "Key = Value" lines.
        /// </summary>
        private static Dictionary<string, string> Export()
        {
            string file = Path.GetTempFileName();
            try
            {
                DataMinerFactory.RunTool("secedit", $"/export /cfg \"{file}\" /quiet");
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string section = string.Empty;
                foreach (string line in File.ReadAllLines(file))
                {
                    string text = line.Trim();
                    int equals = text.IndexOf('=');
                    if (text.StartsWith("["))
                        section = text.Trim('[', ']');
                    else if (equals > 0)
                        values[section + "\\" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
                return values;
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
