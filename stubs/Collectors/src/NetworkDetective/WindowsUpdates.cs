// Stand-in for the engine's Windows Update collection (the list the Windows Update Agent keeps of installed updates).
// It reports what this computer says is installed: on Windows the hotfixes WMI lists (Win32_QuickFixEngineering),
// elsewhere the packages the Debian package database (/var/lib/dpkg/status) holds as installed.
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml.Linq;

namespace NetworkDetective
{
	public static partial class DataCollection
	{
		/// <summary>Writes workdir\outbase-updates.xml (one update element: id, title, installed) and returns its path.</summary>
		public static string RunWindowsUpdates(string workdir, string outbase)
		{
			XElement updates = new XElement("updates", new XAttribute("computer", Environment.MachineName),
				new XAttribute("collected", DateTime.Now.ToString("s")));
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT HotFixID, Description, InstalledOn FROM Win32_QuickFixEngineering"))
					foreach (ManagementBaseObject hotfix in searcher.Get())
						updates.Add(Update(hotfix["HotFixID"], hotfix["Description"], hotfix["InstalledOn"]));
			}
			else if (File.Exists("/var/lib/dpkg/status"))
			{
				foreach (string paragraph in File.ReadAllText("/var/lib/dpkg/status").Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					var fields = paragraph.Split('\n').Where(l => l.Contains(": ") && !l.StartsWith(" "))
						.GroupBy(l => l.Substring(0, l.IndexOf(": "))).ToDictionary(g => g.Key, g => g.First().Substring(g.Key.Length + 2));
					if (!fields.ContainsKey("Package") || !fields.ContainsKey("Status") || !fields["Status"].EndsWith(" installed"))
						continue;
					string list = "/var/lib/dpkg/info/" + fields["Package"] + ".list";
					updates.Add(Update(fields["Package"], fields["Package"] + " " + (fields.ContainsKey("Version") ? fields["Version"] : ""),
						File.Exists(list) ? File.GetLastWriteTime(list).ToString("s") : ""));
				}
			}
			string file = Path.Combine(workdir, outbase + "-updates.xml");
			updates.Save(file);
			return file;
		}

		static XElement Update(object id, object title, object installed)
		{
			return new XElement("update", new XAttribute("id", Convert.ToString(id)), new XAttribute("title", Convert.ToString(title)),
				new XAttribute("installed", Convert.ToString(installed)));
		}
	}
}
