/*
 * Rules table row shape: SaveRules writes it, LoadRules rebuilds it, and Name defaults to an empty
 * string.
 */
namespace ComplianceMonitor
{
  public class RuleModel
  {
    public long Id { get; set; }
    public string RuleId { get; set; }
    public string BenchmarkId { get; set; }
    public string CheckType { get; set; }
    public string CheckPattern { get; set; }
    public bool IsDeleted { get; set; }
    public string Name { get; set; } = string.Empty;

    public RuleModel() { }
  }
}
