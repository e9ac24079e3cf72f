/*
 * One rule within the GetBenchmark payload: its identity and name, plus its check type and
 * pattern.
 */
namespace ComplianceMonitorCommunicator.DTOs
{
    public class CISBenchmarkRuleDataCollectionDto
    {
        public string Id { get; set; }
        public string RuleName { get; set; }
        public string CheckType { get; set; }
        public string CheckPattern { get; set; }
    }
}
