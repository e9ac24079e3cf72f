using ComplianceMonitorCommon;
using ComplianceMonitorDetective.DataMiners;
using System.Collections.Generic;

namespace ComplianceMonitorDetective
{
    public interface IComplianceMonitorCollectorFactory
    {
        IComplianceMonitorCollector CreateCollector(List<Rule> rules);
    }

    /// <summary>
    /// Builds a collector for one scan; its values come from the miners of the given factory.
    /// </summary>
    public class ComplianceMonitorCollectorFactory : IComplianceMonitorCollectorFactory
    {
        private readonly DataMinerFactory dataMinerFactory;

        public ComplianceMonitorCollectorFactory(DataMinerFactory dataMinerFactory)
        {
            this.dataMinerFactory = dataMinerFactory;
        }

        public IComplianceMonitorCollector CreateCollector(List<Rule> rules)
        {
            return new ComplianceMonitorCollector(rules, dataMinerFactory);
        }
    }
}
