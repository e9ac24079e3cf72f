/*
 * Builds the transfer object for a stored benchmark from its id, the type given by the caller
 * rather than the model's own Type, and its rules converted one by one through RulesMapper.
 */
using ComplianceMonitor.Models;
using ComplianceMonitorCommunicator.DTOs;
using System.Collections.Generic;
using System.Linq;

namespace ComplianceMonitor.Mappers
{
  public static class BenchmarkMapper
  {
    public static CISBenchmarkDataCollectionDto ToDto(this BenchmarkModel benchmarkModel, string benchmarkType, List<RuleModel> rules) {
      return new CISBenchmarkDataCollectionDto() {
        CISBenchmarkRules = RulesMapper.ToDTO(rules).ToList(),
        Id = benchmarkModel.BenchmarkId,
        Type = benchmarkType,
      };
    }
  }
}
