/*
 * Describes one rule: its id, check kind and pattern; RuleName starts empty, CheckPattern null.
 */
using System;

namespace ComplianceMonitorCommon
{
    public class Rule
    {
        public Guid RuleId { get; set; }
        public CheckType CheckType { get; set; }
        public string CheckPattern { get; set; }
        public string RuleName { get; set; } = string.Empty;
    }
}
