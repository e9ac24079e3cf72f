// ReportGenerator.exe: stand-in for the report renderer.
//   ReportGenerator -xml cfg -ndz current -ndzp previous -outdir out -log out\log.txt -sitecfg site.cfg [-proxy f] [-forfarm]
// Reads the schedule (SelectedReports/string, SiteName, Customization/Locale, InDocWanted) and the scans, and writes
// one <report>.docx per selected report into -outdir: the site's configuration, each scan source with its records,
// and what changed since the previous scans; plus "Portal Data.json" unless InDocWanted is "false".
//
// AlertGenerator.exe: stand-in for the alert generator.
//   AlertGenerator -xml cfg -ndz current -ndzp previous -outdir out -log out\log.txt -deviceid id [-rfsharebase d] [-proxy f]
// Compares the current scans with the previous ones (no previous scans: a baseline, no alerts) and writes the changes
// to -outdir\alerts.txt (change<TAB>source<TAB>record), leaving out records that hold an ignored item's text.
// Each alert block of the configuration (an element with Recipients/string, Subject, Enabled, SuppressNoIssueAlerts)
// is mailed to each recipient through the SMTP server of the configuration's site parameters (SmtpAddress, SmtpPort,
// SmtpSecurity, SmtpUsername, SmtpPassword, SmtpAlertFrom, SmtpAlertFromDisplayName, any case);
// -outdir\sendEmailErrors.txt gets "recipient<TAB>error" for each recipient it could not reach.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;

namespace Tools
{
	static class Generators
	{
		public static int Report(Args a)
		{
			string outdir = Program.P(a.Get("-outdir", ""));
			Directory.CreateDirectory(outdir);
			var log = new Log(Program.P(a.Get("-log", Path.Combine(outdir, "log.txt"))));
			XElement cfg = XElement.Load(Program.P(a.Get("-xml", "")));
			string site = Value(cfg, "SiteName");
			var reports = cfg.Elements("SelectedReports").Elements("string").Select(e => e.Value.Trim()).Where(r => r != "").Distinct().ToList();
			log.Write("Report generation for site '" + site + "': " + string.Join(", ", reports) + (a.Has("-forfarm") ? " (farm)" : ""));

			var cur = ScanReader.ReadFolder(Program.P(a.Get("-ndz", "")));
			var prev = ScanReader.ReadFolder(Program.P(a.Get("-ndzp", "")));
			var siteCfg = new SortedDictionary<string, List<string>>();
			string siteCfgFile = Program.P(a.Get("-sitecfg", ""));
			if (File.Exists(siteCfgFile)) ScanReader.ReadFile(siteCfgFile, "site.cfg", siteCfg);
			var changes = ScanReader.Compare(cur, prev);
			log.Write("Scans: " + cur.Count + " current source(s), " + prev.Count + " previous; " + changes.Count + " change(s).");

			foreach (string report in reports)
			{
				var doc = new List<string[]>();
				doc.Add(new[] { "h", report });
				doc.Add(new[] { "p", "Site: " + site + "    Generated: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "    Locale: " + Value(cfg, "Locale") });
				doc.Add(new[] { "h", "Site configuration" });
				doc.AddRange(siteCfg.SelectMany(s => s.Value).Select(r => new[] { "p", r }));
				doc.Add(new[] { "h", "Scan data" });
				foreach (var s in cur)
				{
					doc.Add(new[] { "b", s.Key + " (" + s.Value.Count + ")" });
					doc.AddRange(s.Value.Select(r => new[] { "p", r }));
				}
				doc.Add(new[] { "h", "Changes since the previous scans" });
				doc.AddRange(changes.Select(c => new[] { "p", c[0] + " in " + c[1] + ": " + c[2] }));
				string file = Path.Combine(outdir, string.Concat(report.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch)) + ".docx");
				WriteDocx(file, doc);
				log.Write("Wrote " + Path.GetFileName(file));
			}

			if (Value(cfg, "InDocWanted").ToLower() != "false")
			{
				var json = new StringBuilder("{" + Json.Pair("site", site) + "," + Json.Pair("generated", DateTime.UtcNow.ToString("o")) + ",\"reports\":["
					+ string.Join(",", reports.Select(Json.Str)) + "],\"scans\":[");
				json.Append(string.Join(",", cur.Select(s => "{" + Json.Pair("source", s.Key) + ",\"records\":[" + string.Join(",", s.Value.Select(Json.Str)) + "]}")));
				json.Append("],\"changes\":[" + string.Join(",", changes.Select(c => "{" + Json.Pair("change", c[0]) + "," + Json.Pair("source", c[1]) + "," + Json.Pair("record", c[2]) + "}")) + "]}");
				File.WriteAllText(Path.Combine(outdir, "Portal Data.json"), json.ToString());
				log.Write("Wrote Portal Data.json");
			}
			log.Write("Report generation complete.");
			return 0;
		}

		public static int Alert(Args a)
		{
			string outdir = Program.P(a.Get("-outdir", ""));
			Directory.CreateDirectory(outdir);
			var log = new Log(Program.P(a.Get("-log", Path.Combine(outdir, "log.txt"))));
			XElement cfg = XElement.Load(Program.P(a.Get("-xml", "")));
			string site = Value(cfg, "SiteName");
			log.Write("Alerts for site '" + site + "' (weekly: " + Value(cfg, "IsWeekly") + ", device " + a.Get("-deviceid", "") + ")");

			var cur = ScanReader.ReadFolder(Program.P(a.Get("-ndz", "")));
			var prev = ScanReader.ReadFolder(Program.P(a.Get("-ndzp", "")));
			var ignored = cfg.Descendants().Where(e => e.Name.LocalName == "IgnoredItems").SelectMany(e => e.Descendants()).Where(e => !e.HasElements)
				.Select(e => e.Value.Trim()).Where(v => v != "").ToList();
			var alerts = new List<string[]>();
			if (prev.Count == 0)
				log.Write("No previous scans: this run is the baseline.");
			else
				alerts = ScanReader.Compare(cur, prev).Where(c => !ignored.Any(i => c[2].Contains(i))).ToList();
			File.WriteAllLines(Path.Combine(outdir, "alerts.txt"), alerts.Select(c => string.Join("\t", c)));
			log.Write(alerts.Count + " alert(s) written to alerts.txt");

			string server = Value(cfg, "SmtpAddress");
			string from = Value(cfg, "SmtpAlertFrom");
			var errors = new List<string>();
			foreach (var block in cfg.Descendants().Where(e => e.Element("Recipients") != null))
			{
				if (Value(block, "Enabled").ToLower() == "false") continue;
				if (alerts.Count == 0 && Value(block, "SuppressNoIssueAlerts").ToLower() == "true")
				{
					log.Write(block.Name.LocalName + ": no alerts, mail suppressed.");
					continue;
				}
				string subject = Value(block, "Subject");
				if (subject == "") subject = "Alerts for " + site;
				string body = "Site: " + site + Environment.NewLine + alerts.Count + " alert(s)" + Environment.NewLine + Environment.NewLine
					+ string.Join(Environment.NewLine, alerts.Select(c => c[0] + " in " + c[1] + ": " + c[2]));
				foreach (string to in block.Element("Recipients").Elements("string").SelectMany(e => e.Value.Split(';', ',')).Select(x => x.Trim()).Where(x => x != ""))
				{
					try
					{
						if (server == "") throw new Exception("no SMTP server is set in the alert configuration");
						using (var smtp = new SmtpClient(server, int.TryParse(Value(cfg, "SmtpPort"), out int port) ? port : 25))
						using (var msg = new MailMessage(new MailAddress(from == "" ? "alerts@" + server : from, Value(cfg, "SmtpAlertFromDisplayName")), new MailAddress(to)))
						{
							string security = Value(cfg, "SmtpSecurity").ToLower();
							smtp.EnableSsl = security != "" && security != "none";
							if (Value(cfg, "SmtpUsername") != "") smtp.Credentials = new NetworkCredential(Value(cfg, "SmtpUsername"), Value(cfg, "SmtpPassword"));
							msg.Subject = subject;
							msg.Body = body;
							smtp.Send(msg);
						}
						log.Write("Sent '" + subject + "' to " + to);
					}
					catch (Exception e)
					{
						string err = (e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
						errors.Add(to + "\t" + err);
						log.Write("FAILED to send to " + to + ": " + err);
					}
				}
			}
			if (errors.Count > 0) File.WriteAllLines(Path.Combine(outdir, "sendEmailErrors.txt"), errors);
			log.Write("Alert generation complete.");
			return 0;
		}

		/// <summary>The first element of that name (any case) at or under e, "" when there is none.</summary>
		static string Value(XElement e, string name)
		{
			var x = e.DescendantsAndSelf().FirstOrDefault(d => string.Equals(d.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
			return x == null ? "" : x.Value.Trim();
		}

		/// <summary>A minimal Word document: "h" headings, "b" bold lines, "p" paragraphs.</summary>
		static void WriteDocx(string file, List<string[]> paragraphs)
		{
			XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
			var body = new XElement(w + "body", paragraphs.Select(p => new XElement(w + "p",
				p[0] == "h" ? new XElement(w + "pPr", new XElement(w + "pStyle", new XAttribute(w + "val", "Heading1"))) : null,
				new XElement(w + "r", p[0] != "p" ? new XElement(w + "rPr", new XElement(w + "b")) : null,
					new XElement(w + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), new string(p[1].Where(ch => ch >= ' ' || ch == '\t').ToArray()))))));
			if (File.Exists(file)) File.Delete(file);
			using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
			{
				Action<string, string> add = (name, text) =>
				{
					using (var sw = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) sw.Write(text);
				};
				add("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
				add("_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
				add("word/document.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + new XElement(w + "document", new XAttribute(XNamespace.Xmlns + "w", w), body).ToString(SaveOptions.DisableFormatting));
			}
		}
	}
}
