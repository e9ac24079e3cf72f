/*
 * Converts between shared, transfer and storage types. ToDTO turns one detected change into a
 * scan-result rule entry for posting. ToRuleModel turns a received rule into a Rules row bound to
 * the given benchmark id and marked not deleted, with Id and RuleName moved to RuleId and Name.
 */
using ComplianceMonitorCommon;
using ComplianceMonitorCommunicator.DTOs;
using ComplianceMonitor.Properties;


namespace ComplianceMonitor.Mappers
{
    public static class CollectedDataMapper
    {
        public static CMScanResultRuleDto ToDTO(this TheChange theDifference)
        {
            return new CMScanResultRuleDto
            {
                RuleId = theDifference.RuleId,
                Timestamp = theDifference.Timestamp,
                Value = theDifference.Value
            };
        }

        public static RuleModel ToRuleModel(this CISBenchmarkRuleDataCollectionDto ruleDto, string benchmarkId)
        {
            return new RuleModel() {
                CheckPattern = ruleDto.CheckPattern,
                CheckType = ruleDto.CheckType,
                RuleId = ruleDto.Id,
                Name = ruleDto.RuleName,
                BenchmarkId = benchmarkId,
                IsDeleted = false
            };
        }
    }
}
