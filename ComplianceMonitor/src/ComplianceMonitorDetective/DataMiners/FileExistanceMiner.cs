using System;
using System.IO;

namespace ComplianceMonitorDetective.DataMiners
{
    /// <summary>
    /// Pattern: a file or folder path; %VARIABLES% are expanded. The value is True or False.
    /// </summary>
    public class FileExistanceMiner : IDataMiner
    {
        public string Mine(string checkPattern)
        {
            string path = Environment.ExpandEnvironmentVariables(checkPattern);
            return (File.Exists(path) || Directory.Exists(path)).ToString();
        }
    }
}
