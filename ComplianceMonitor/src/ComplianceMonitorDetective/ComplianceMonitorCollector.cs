using ComplianceMonitorCommon;
using ComplianceMonitorDetective.DataMiners;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComplianceMonitorDetective
{
    public interface IComplianceMonitorCollector
    {
        Dictionary<Guid, string> Collect();
        List<TheChange> GetChanges(Dictionary<Guid, string> previous, Dictionary<Guid, string> current, DateTime timestampUtc);
    }

    /// <summary>
    /// Reads the current value of each rule with the miner of its check type.
    /// </summary>
    public class ComplianceMonitorCollector : IComplianceMonitorCollector
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private readonly List<Rule> rules;
        private readonly DataMinerFactory dataMinerFactory;

        public ComplianceMonitorCollector(List<Rule> rules, DataMinerFactory dataMinerFactory)
        {
            this.rules = rules;
            this.dataMinerFactory = dataMinerFactory;
        }

        /// <summary>
        /// One value per rule id; a rule whose source cannot be read is logged and left out.
        /// </summary>
        public Dictionary<Guid, string> Collect()
        {
            var miners = new Dictionary<CheckType, IDataMiner>();
            var values = new Dictionary<Guid, string>();
            foreach (Rule rule in rules)
            {
                try
                {
                    if (!miners.ContainsKey(rule.CheckType))
                        miners[rule.CheckType] = dataMinerFactory.Create(rule.CheckType);
                    values[rule.RuleId] = miners[rule.CheckType].Mine(rule.CheckPattern);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"Collecting rule {rule.RuleId} ({rule.CheckType} {rule.CheckPattern}) failed");
                }
            }
            return values;
        }

        /// <summary>
        /// A change for each current value that has no previous value or a different one; previous may be null.
        /// </summary>
        public List<TheChange> GetChanges(Dictionary<Guid, string> previous, Dictionary<Guid, string> current, DateTime timestampUtc)
        {
            return current.Where(c => previous == null || !previous.TryGetValue(c.Key, out string value) || value != c.Value)
                .Select(c => new TheChange { RuleId = c.Key, Value = c.Value, Timestamp = timestampUtc })
                .ToList();
        }
    }
}
