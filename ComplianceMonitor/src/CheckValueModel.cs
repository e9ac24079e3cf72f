/*
 * Plain property bag for a stored check value: record id, rule id, value and timestamp text.
 */
namespace ComplianceMonitor
{
    internal class CheckValueModel
    {

        public long Id { get; set; }
        public string RuleId { get; set; }
        public string Value { get; set; }
        public string Timestamp { get; set; }

        public CheckValueModel() { }
    }
}
