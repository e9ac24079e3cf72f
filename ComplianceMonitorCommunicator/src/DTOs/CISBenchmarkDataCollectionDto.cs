/*
 * Payload that GetBenchmark returns: a benchmark id and type, plus its rules with their check type
 * and pattern.
 */
using System;
using System.Collections.Generic;

namespace ComplianceMonitorCommunicator.DTOs
{
    public class CISBenchmarkDataCollectionDto
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public List<CISBenchmarkRuleDataCollectionDto> CISBenchmarkRules { get; set; }
    }
}
