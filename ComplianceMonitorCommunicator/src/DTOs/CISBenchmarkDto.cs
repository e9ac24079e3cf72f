/*
 * Richer benchmark record with version and name, unlike the lighter CISBenchmarkDataCollectionDto
 * that GetBenchmark deserializes.
 */
using System;
using System.Collections.Generic;

namespace ComplianceMonitorCommunicator.DTOs
{
    public class CISBenchmarkDto
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public List<CISBenchmarkRuleDto> CISBenchmarkRules { get; set; }
    }
}
