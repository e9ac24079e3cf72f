/*
 * Row shape that GetPrevious converts each CollectedValues row into.
 */
namespace ComplianceMonitor
{
    public class ValueModel
    {
        public long Id { get; set; }
        public string RuleId { get; set; }
        public string Value { get; set; }
        public string Timestamp { get; set; }

        public ValueModel() { }
    }
}
