// Stand-in for the network collection engine's pre-scan: before a collection it checks what the run settings' targets
// answer (ping, reverse DNS, the remote management ports) and whether the external domains resolve, and writes what it
// found as XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace NetworkDetective
{
	public static partial class DataCollection
	{
		/// <summary>
		/// The pre-scan of a run file's flags into file: each target (the -ipranges list, else the domain controller of -dc,
		/// else this computer unless -skipscanhost; none with -skipnetwork) as &lt;host target address ping name&gt; with an
		/// &lt;open port&gt; per answering port, or an error; each -externaldomain (unless -skipwhois) as &lt;domain name
		/// addresses&gt;, addresses empty when it does not resolve.
		/// </summary>
		public static void RunPrescan(string file, IList<string> flags)
		{
			List<string> targets = Utility.MyUtility.ArgGetString(flags, "-ipranges", "")
				.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			string dc = Utility.MyUtility.ArgGetString(flags, "-dc", "");
			if (targets.Count < 1 && dc != "")
				targets.Add(dc.Split(':')[0]);
			if (targets.Count < 1 && !flags.Contains("-skipscanhost"))
				targets.Add(Environment.MachineName);
			if (flags.Contains("-skipnetwork"))
				targets.Clear();

			XElement prescan = new XElement("prescan", new XAttribute("collected", DateTime.Now.ToString("s")));
			foreach (string target in targets)
			{
				XElement host = new XElement("host", new XAttribute("target", target));
				try
				{
					IPAddress address = Dns.GetHostAddresses(target).First(a => a.AddressFamily == AddressFamily.InterNetwork);
					string name = target;
					try { name = Dns.GetHostEntry(address).HostName; } catch (SocketException) { }
					host.Add(new XAttribute("address", address), new XAttribute("ping", new Ping().Send(address, 1000).Status == IPStatus.Success), new XAttribute("name", name));
					int[] ports = { 22, 135, 139, 445, 3389, 5985 };
					TcpClient[] clients = ports.Select(p => new TcpClient()).ToArray();
					Task[] connects = ports.Select((p, i) => clients[i].ConnectAsync(address, p)).ToArray();
					try { Task.WaitAll(connects, 1000); } catch (AggregateException) { }
					host.Add(ports.Where((p, i) => connects[i].Status == TaskStatus.RanToCompletion).Select(p => new XElement("open", new XAttribute("port", p))));
					foreach (TcpClient client in clients)
						client.Close();
				}
				catch (Exception e)
				{
					host.Add(new XAttribute("error", e.GetBaseException().Message));
				}
				prescan.Add(host);
			}
			for (int i = 0; !flags.Contains("-skipwhois") && i + 1 < flags.Count; i++)
			{
				if (flags[i] != "-externaldomain")
					continue;
				string addresses = "";
				try { addresses = string.Join(" ", Dns.GetHostAddresses(flags[i + 1]).Select(a => a.ToString())); } catch (SocketException) { }
				prescan.Add(new XElement("domain", new XAttribute("name", flags[i + 1]), new XAttribute("addresses", addresses)));
			}
			prescan.Save(file);
		}
	}
}
