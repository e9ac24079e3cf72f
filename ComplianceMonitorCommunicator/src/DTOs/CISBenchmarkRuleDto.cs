/*
 * Full rule record linked to its benchmark through the string BenchmarkId. It repeats the check
 * fields of the data-collection rule and adds level, remediation and value-format fields.
 */
namespace ComplianceMonitorCommunicator.DTOs
{
    public class CISBenchmarkRuleDto
    {
        public string Id { get; set; }
        public string BenchmarkId { get; set; }
        /// <summary>
        /// RuleSourceId and Level are non-nullable ints, so JSON that omits them deserializes as 0.
        /// </summary>
        public int RuleSourceId { get; set; }
        public int Level { get; set; }
        public string RuleName { get; set; }
        public string CheckType { get; set; }
        public string CheckPattern { get; set; }
        public string Title { get; set; }
        public string BenchmarkValue { get; set; }
        public string RemediationPlan { get; set; }
        public string CISSafeguards1 { get; set; }
        public string CISSafeguards2 { get; set; }
        public string CISSafeguards3 { get; set; }
        public bool V8IG1 { get; set; }
        public bool V8IG2 { get; set; }
        public bool V8IG3 { get; set; }
        public string ValueCheck { get; set; }
        public string ValueFormat { get; set; }
        public string ValueFormatForNull { get; set; }
    }
}
