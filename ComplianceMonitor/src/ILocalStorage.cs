using ComplianceMonitor.Models;
using System;
using System.Collections.Generic;

namespace ComplianceMonitor
{
  /// <summary>
  /// Storage of benchmarks, their rules and the last values sent.
  /// </summary>
  public interface ILocalStorage
  {
    /// <summary>
    /// Returns the rules of the benchmark from the Rules table.
    /// </summary>
    List<RuleModel> LoadRules(string benchmarkId);

    /// <summary>
    /// Stores rules into Rules table.
    /// </summary>
    void SaveRules(List<RuleModel> rules);

    /// <summary>
    /// Gets the benchmark of the benchmarkType stored in the system
    /// </summary>
    BenchmarkModel GetBenchmark(string benchmarkType);

    /// <summary>
    /// Removes the benchmarkId from the system; removes all rules and all values with that benchmarkId
    /// </summary>
    void RemoveBenchmark(string benchmarkId);

    /// <summary>
    /// Stores a new benchmarkId reference with the benchmarkType
    /// </summary>
    bool SaveNewBenchmark(string benchmarkId, string benchmarkType);

    /// <summary>
    /// Add multiple new values.
    /// </summary>
    void AddNewValues(Dictionary<Guid, string> scanResults, DateTime dateTime);

    /// <summary>
    /// Update existing values of multiple values.
    /// </summary>
    void UpdateValues(Dictionary<Guid, string> scanResults, DateTime dateTime);

    /// <summary>
    /// Get previously stored values.
    /// </summary>
    Dictionary<Guid, string> GetPrevious(string benchmarkId);

    /// <summary>
    /// Creates the database when missing and applies pending migrations; call before anything else.
    /// </summary>
    void SelfCheck();

    /// <summary>
    /// Stored id for a benchmark type, or null when none is stored.
    /// </summary>
    string GetBenchmarkId(string benchmarkType);
  }
}
