// Stand-in for the local computer collection engine (the Windows collector that reads WMI, the registry,
// event logs and gpresult). It gathers what .NET reads of this computer into <outbase>.cdf (a zip holding
// computer.xml) and <outbase>.wdf (the running processes), and writes scan-date.txt.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace NetworkDetective
{
	public class CyberScanSettings
	{
	}

	public static partial class DataCollection
	{
		public static string version = typeof(DataCollection).Assembly.GetName().Version.ToString();

		/// <summary>The caller's raw command line, for options the caller does not parse itself.</summary>
		public static List<string> argList = new List<string>();

		/// <summary>Machine name plus the MAC of the first adapter that is up (loopback aside).</summary>
		public static string GetLocalRunOutbase()
		{
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
				if (nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
					return Environment.MachineName + "-" + nic.GetPhysicalAddress();
			return Environment.MachineName;
		}

		/// <summary>Writes workdir\outbase.cdf, workdir\outbase.wdf and workdir\scan-date.txt ("" is the current folder).</summary>
		public static void RunLocal(string cwd, string workdir, string outbase, string comment, bool silent, string option6,
			bool fromPush, bool intentSentAlready, bool option9, bool option10, bool option11, bool option12,
			string option13, string option14, string scanType, bool option16, bool option17, int option18,
			CyberScanSettings cyberScanSettings, bool option20)
		{
			DateTime now = DateTime.Now;
			XElement computer = new XElement("computer",
				new XAttribute("name", Environment.MachineName),
				new XAttribute("domain", Environment.UserDomainName),
				new XAttribute("user", Environment.UserName),
				new XAttribute("os", Environment.OSVersion.VersionString),
				new XAttribute("is64bit", Environment.Is64BitOperatingSystem),
				new XAttribute("processors", Environment.ProcessorCount),
				new XAttribute("scanType", scanType),
				new XAttribute("comment", comment),
				new XAttribute("fromPush", fromPush),
				new XAttribute("collected", now.ToString("s")),
				NetworkInterface.GetAllNetworkInterfaces().Select(nic => new XElement("adapter",
					new XAttribute("name", nic.Name),
					new XAttribute("type", nic.NetworkInterfaceType),
					new XAttribute("status", nic.OperationalStatus),
					new XAttribute("mac", nic.GetPhysicalAddress()),
					new XAttribute("addresses", string.Join(" ", nic.GetIPProperties().UnicastAddresses.Select(a => a.Address))))),
				DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => new XElement("drive",
					new XAttribute("name", d.Name),
					new XAttribute("type", d.DriveType),
					new XAttribute("format", d.DriveFormat),
					new XAttribute("size", d.TotalSize),
					new XAttribute("free", d.AvailableFreeSpace))));

			string cdf = Path.Combine(workdir, outbase + ".cdf");
			File.Delete(cdf);
			using (ZipArchive zip = ZipFile.Open(cdf, ZipArchiveMode.Create))
			using (Stream entry = zip.CreateEntry("computer.xml").Open())
				computer.Save(entry);

			new XElement("processes",
				new XAttribute("computer", Environment.MachineName),
				// A process that ends while it is listed has no name any more; it is left out.
				Process.GetProcesses().Select(p =>
				{
					try { return new XElement("process", new XAttribute("id", p.Id), new XAttribute("name", p.ProcessName)); }
					catch (InvalidOperationException) { return null; }
				}))
				.Save(Path.Combine(workdir, outbase + ".wdf"));

			File.WriteAllText(Path.Combine(workdir, "scan-date.txt"), now.ToString("yyyy-MM-dd HH:mm:ss"));
		}
	}
}
