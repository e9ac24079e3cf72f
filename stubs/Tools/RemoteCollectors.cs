// The collectors that the push dispatcher runs on a remote computer (009 WmiDispatcherCollection), which this
// project does not hold; each writes into the folder it is started in, named after the computer:
//   sddc.exe [-common] [-logins] [-nozip]  security data: -common <name>.sdf (the security engine of stubs/Collectors),
//                                          -logins <name>.ldf (the log-ins recorded in the system's wtmp file)
//   hipaadc.exe [-hipaadeep]               output\<name>.hdf: files holding social security or medical record numbers
//   pcidc.exe [-deep]                      output\<name>.pci (quick) or .pcd (deep): files holding card numbers (Luhn)
// The file scans read the Documents, Desktop and Downloads folders of the user's profile: quick, their files up to
// 1 MB; deep, their whole trees, files up to 20 MB.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Tools
{
	static class RemoteCollectors
	{
		public static int Sddc(Args a)
		{
			string name = Environment.MachineName;
			if (a.Has("-common"))
				SecurityDetective.DataCollection.Run(new List<string> { "-testports", "-testurls", "-wifi", "-policies", "-screensaver", "-usb", "-nozip", "-frompush", "-sdfbase", name }, Environment.CurrentDirectory);
			if (a.Has("-logins"))
				new XElement("ldf", new XAttribute("computer", name), Logins("/var/log/wtmp")).Save(name + ".ldf");
			return 0;
		}

		/// <summary>The user log-ins (type 7) of a Linux wtmp file: 384-byte records of line, user, host and time.</summary>
		static IEnumerable<XElement> Logins(string wtmp)
		{
			byte[] data = File.Exists(wtmp) ? File.ReadAllBytes(wtmp) : new byte[0];
			Func<int, int, string> text = (at, len) => Encoding.ASCII.GetString(data, at, len).TrimEnd('\0');
			for (int r = 0; r + 384 <= data.Length; r += 384)
				if (BitConverter.ToInt16(data, r) == 7)
					yield return new XElement("login", new XAttribute("user", text(r + 44, 32)), new XAttribute("line", text(r + 8, 32)),
						new XAttribute("host", text(r + 76, 256)), new XAttribute("time", DateTimeOffset.FromUnixTimeSeconds(BitConverter.ToInt32(data, r + 340)).ToString("s")));
		}

		public static int Hipaadc(Args a)
		{
			var patterns = new Dictionary<string, Regex>
			{
				{ "ssn", new Regex(@"\b\d{3}-\d{2}-\d{4}\b") },
				{ "mrn", new Regex(@"\b(MRN|Medical Record( Number)?)\s*[:#]?\s*\d{5,}", RegexOptions.IgnoreCase) }
			};
			return FileScan("hdf", a.Has("-hipaadeep"), ".hdf", patterns, m => true);
		}

		public static int Pcidc(Args a)
		{
			var patterns = new Dictionary<string, Regex> { { "card", new Regex(@"\b\d(?:[ -]?\d){12,18}\b") } };
			bool deep = a.Has("-deep");
			return FileScan(deep ? "pcd" : "pci", deep, deep ? ".pcd" : ".pci", patterns, Luhn);
		}

		static int FileScan(string root, bool deep, string ext, Dictionary<string, Regex> patterns, Func<string, bool> valid)
		{
			string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			var result = new XElement(root, new XAttribute("computer", Environment.MachineName), new XAttribute("scan", deep ? "deep" : "quick"));
			foreach (string folder in new[] { "Documents", "Desktop", "Downloads" }.Select(f => Path.Combine(profile, f)).Where(Directory.Exists))
			{
				result.Add(new XElement("folder", folder));
				foreach (string file in Directory.EnumerateFiles(folder, "*", deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
				{
					try
					{
						if (new FileInfo(file).Length > (deep ? 20 : 1) * 1024 * 1024) continue;
						string content = File.ReadAllText(file);
						var found = patterns.Select(p => new { type = p.Key, count = p.Value.Matches(content).Cast<Match>().Count(m => valid(m.Value)) }).Where(x => x.count > 0).ToList();
						if (found.Count > 0)
							result.Add(new XElement("file", new XAttribute("path", file), found.Select(x => new XElement("match", new XAttribute("type", x.type), new XAttribute("count", x.count)))));
					}
					catch (Exception e)
					{
						result.Add(new XElement("error", new XAttribute("path", file), e.Message));
					}
				}
			}
			Directory.CreateDirectory("output");
			result.Save(Path.Combine("output", Environment.MachineName + ext));
			return 0;
		}

		static bool Luhn(string number)
		{
			string digits = new string(number.Where(char.IsDigit).ToArray());
			int sum = 0;
			for (int i = 0; i < digits.Length; i++)
			{
				int d = digits[digits.Length - 1 - i] - '0';
				if (i % 2 == 1) d = d * 2 > 9 ? d * 2 - 9 : d * 2;
				sum += d;
			}
			return sum % 10 == 0;
		}
	}
}
