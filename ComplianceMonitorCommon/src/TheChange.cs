/*
 * Records a value tied to a rule through RuleId, plus a timestamp.
 */
using System;

namespace ComplianceMonitorCommon
{
    public class TheChange
    {
        public Guid RuleId { get; set; }
        public string Value { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
