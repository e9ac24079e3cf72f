using System;

namespace ComplianceMonitorDetective.DataMiners
{
    /// <summary>
    /// Pattern: an audit policy subcategory, e.g. Credential Validation. The value is its inclusion setting,
    /// e.g. Success and Failure; empty when auditpol does not know the subcategory.
    /// </summary>
    public class AuditpolMiner : IDataMiner
    {
        public string Mine(string checkPattern)
        {
            // CSV rows: Machine Name,Policy Target,Subcategory,Subcategory GUID,Inclusion Setting,Exclusion Setting
            string output = DataMinerFactory.RunTool("auditpol", $"/get /subcategory:\"{checkPattern}\" /r");
            foreach (string line in output.Split('\n'))
            {
                string[] columns = line.Trim().Split(',');
                if (columns.Length > 4 && string.Equals(columns[2], checkPattern, StringComparison.OrdinalIgnoreCase))
                    return columns[4];
            }
            return string.Empty;
        }
    }
}
