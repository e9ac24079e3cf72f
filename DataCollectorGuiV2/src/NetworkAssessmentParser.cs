using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

// What the pre-scan analyzer reads: a pre-scan's data and the findings drawn from it.
namespace NetworkAssessmentParser
{
    /// <summary>
    /// A pre-scan read from its file: a row per target and per external domain (target, name, address, ping, open
    /// ports, finding) and a summary. A computer is ready for the remote collection when both RPC and SMB answer.
    /// </summary>
    public class PrescanResults
    {
        private static Dictionary<int, string> portNames = new Dictionary<int, string>() { { 22, "SSH" }, { 135, "RPC" }, { 139, "NetBIOS" }, { 445, "SMB" }, { 3389, "RDP" }, { 5985, "WinRM" } };

        public List<string[]> rows = new List<string[]>();
        public string summary;

        public PrescanResults(string file)
        {
            XElement prescan = XElement.Load(file);
            int hosts = 0, ready = 0, domains = 0, resolved = 0;

            foreach (XElement host in prescan.Elements("host"))
            {
                hosts++;
                List<int> open = host.Elements("open").Select(o => (int)o.Attribute("port")).ToList();
                string finding;
                if (host.Attribute("error") != null)
                {
                    finding = "Not found: " + (string)host.Attribute("error");
                }
                else if (!(bool)host.Attribute("ping") && open.Count == 0)
                {
                    finding = "Does not answer";
                }
                else
                {
                    List<string> closed = new[] { 135, 445 }.Where(p => !open.Contains(p)).Select(p => portNames[p] + " (" + p + ")").ToList();
                    if (closed.Count == 0) ready++;
                    finding = closed.Count == 0 ? "Ready for remote collection" : "Blocked: " + string.Join(" and ", closed) + " closed";
                }
                string ping = host.Attribute("ping") == null ? "" : (bool)host.Attribute("ping") ? "Yes" : "No";
                rows.Add(new[] { (string)host.Attribute("target"), (string)host.Attribute("name") ?? "", (string)host.Attribute("address") ?? "", ping,
                    string.Join(", ", open.Select(p => portNames.ContainsKey(p) ? portNames[p] : p.ToString())), finding });
            }

            foreach (XElement domain in prescan.Elements("domain"))
            {
                domains++;
                string addresses = (string)domain.Attribute("addresses");
                if (addresses != "") resolved++;
                rows.Add(new[] { (string)domain.Attribute("name"), "", addresses, "", "", addresses != "" ? "External domain resolves" : "External domain does not resolve" });
            }

            summary = ready + " of " + hosts + " computers ready for remote collection, " + resolved + " of " + domains + " external domains resolve.";
        }
    }
}
