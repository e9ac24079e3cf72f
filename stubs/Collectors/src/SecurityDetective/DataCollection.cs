// Stand-in for the security data collection engine (the Windows collector that tests ports and URLs and
// reads Wi-Fi, policy, screen saver and USB settings through Windows tools). It writes <sdfbase>.sdf, an XML
// file with one section per switch, each computed from what .NET reads of this computer and its registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Microsoft.Win32;
using Utility;

namespace SecurityDetective
{
	public static class DataCollection
	{
		/// <summary>
		/// Switches: -testports -testurls -wifi -policies -screensaver -usb, -sdfbase NAME, -frompush, and -nozip
		/// (without it the .sdf goes into NAME.zip).
		/// </summary>
		public static void Run(IList<string> args, string cwd)
		{
			string sdfbase = MyUtility.ArgGetString(args, "-sdfbase", NetworkDetective.DataCollection.GetLocalRunOutbase());
			XElement sdf = new XElement("sdf",
				new XAttribute("computer", Environment.MachineName),
				new XAttribute("fromPush", MyUtility.ArgHave(args, "-frompush")),
				new XAttribute("collected", DateTime.Now.ToString("s")));
			IPGlobalProperties ip = IPGlobalProperties.GetIPGlobalProperties();
			List<NetworkInterface> up = NetworkInterface.GetAllNetworkInterfaces()
				.Where(n => n.OperationalStatus == OperationalStatus.Up).ToList();

			if (MyUtility.ArgHave(args, "-testports"))
				sdf.Add(new XElement("testports",
					ip.GetActiveTcpListeners().Select(e => Listener("tcp", e)),
					ip.GetActiveUdpListeners().Select(e => Listener("udp", e))));
			if (MyUtility.ArgHave(args, "-testurls"))
				sdf.Add(new XElement("testurls", up.Select(n => new XElement("adapter",
					new XAttribute("name", n.Name),
					new XAttribute("dns", string.Join(" ", n.GetIPProperties().DnsAddresses)),
					new XAttribute("gateways", string.Join(" ", n.GetIPProperties().GatewayAddresses.Select(g => g.Address)))))));
			if (MyUtility.ArgHave(args, "-wifi"))
				sdf.Add(new XElement("wifi", NetworkInterface.GetAllNetworkInterfaces()
					.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
					.Select(n => new XElement("adapter",
						new XAttribute("name", n.Name),
						new XAttribute("status", n.OperationalStatus),
						new XAttribute("mac", n.GetPhysicalAddress())))));
			if (MyUtility.ArgHave(args, "-policies"))
				sdf.Add(new XElement("policies",
					Values(Registry.LocalMachine, @"SOFTWARE\Policies", true),
					Values(Registry.CurrentUser, @"Software\Policies", true)));
			if (MyUtility.ArgHave(args, "-screensaver"))
				sdf.Add(new XElement("screensaver", Values(Registry.CurrentUser, @"Control Panel\Desktop", false)
					.Where(v => ((string)v.Attribute("name")).StartsWith("ScreenSave", StringComparison.OrdinalIgnoreCase)
						|| (string)v.Attribute("name") == "SCRNSAVE.EXE")));
			if (MyUtility.ArgHave(args, "-usb"))
				sdf.Add(new XElement("usb",
					Values(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\USBSTOR", false),
					Values(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum\USBSTOR", true)));

			string file = sdfbase + ".sdf";
			sdf.Save(file);
			if (!MyUtility.ArgHave(args, "-nozip"))
			{
				Zip.Compress(sdfbase + ".zip", new List<string> { file }, "sdfziptmp");
				File.Delete(file);
			}
		}

		private static XElement Listener(string protocol, System.Net.IPEndPoint endPoint)
		{
			return new XElement("listener", new XAttribute("protocol", protocol),
				new XAttribute("address", endPoint.Address), new XAttribute("port", endPoint.Port));
		}

		/// <summary>The values under root\path (and its subkeys when recurse is set); none when the key is absent.</summary>
		private static IEnumerable<XElement> Values(RegistryKey root, string path, bool recurse)
		{
			List<XElement> values = new List<XElement>();
			using (RegistryKey key = root.OpenSubKey(path))
			{
				if (key == null)
					return values;
				foreach (string name in key.GetValueNames())
					values.Add(new XElement("value", new XAttribute("key", key.Name), new XAttribute("name", name),
						new XAttribute("data", Convert.ToString(key.GetValue(name)))));
				if (recurse)
					foreach (string sub in key.GetSubKeyNames())
						values.AddRange(Values(root, path + "\\" + sub, true));
			}
			return values;
		}
	}
}
