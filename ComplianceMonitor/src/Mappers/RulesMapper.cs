using System.Collections.Generic;
using ComplianceMonitor.Models;
using ComplianceMonitorCommunicator.DTOs;
using ComplianceMonitorCommon;
using System.Linq;

namespace ComplianceMonitor.Mappers
{
  public static class RulesMapper
  {
    /// <summary>
    /// Id, BenchmarkId and IsDeleted are not carried over.
    /// </summary>
    public static CISBenchmarkRuleDataCollectionDto ToDTO(this RuleModel model)
    {
     return new CISBenchmarkRuleDataCollectionDto() {
          CheckPattern = model.CheckPattern,
          CheckType = model.CheckType,
          Id = model.RuleId,
          RuleName = model.Name
      };
    }

    /// <summary>
    /// Throws on a null list, which LoadRules returns on failure and which reaches here through
    /// LoadBenchmarkFromStorage.
    /// </summary>
    public static List<CISBenchmarkRuleDataCollectionDto> ToDTO(this List<RuleModel> model)
    {
      return model.Select(m => ToDTO(m)).ToList();
    }
  }
}
