/*
 * Body that SendConfigurationData posts: the appliance, the benchmark Guid, a scan timestamp, and
 * one entry per rule.
 */
using System;
using System.Collections.Generic;

namespace ComplianceMonitorCommunicator.DTOs
{
    public class CMScanResultDto
    {
        public string ApplianceId { get; set; }
        public Guid BenchmarkId { get; set; }
        public DateTime Timestamp { get; set; }
        public List<CMScanResultRuleDto> Rules { get; set; }
    }

    /// <summary>
    /// Rule ids are Guids here, while the rule DTOs use string ids. Each result value is sent as a
    /// string.
    /// </summary>
    public class CMScanResultRuleDto
    {
        public Guid RuleId { get; set; }
        public string Value { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
