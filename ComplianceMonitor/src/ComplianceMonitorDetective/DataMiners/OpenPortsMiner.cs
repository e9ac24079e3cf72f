using System.Linq;
using System.Net.NetworkInformation;

namespace ComplianceMonitorDetective.DataMiners
{
    /// <summary>
    /// Pattern: TCP port numbers, comma-separated. The value lists those that have a listener, in pattern order.
    /// </summary>
    public class OpenPortsMiner : IDataMiner
    {
        public string Mine(string checkPattern)
        {
            var listening = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(e => e.Port).ToList();
            return string.Join(",", checkPattern.Split(',').Select(p => p.Trim()).Where(p => listening.Contains(int.Parse(p))));
        }
    }
}
