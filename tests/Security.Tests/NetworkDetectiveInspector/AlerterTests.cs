using System;
using System.IO;
using System.Linq;
using Backend;
using Xunit;

namespace Security.Tests.NetworkDetectiveInspector
{
	/// <summary>Alert configurations through the running service's AlerterThread.</summary>
	[Collection("Reporting")]
	public class AlerterTests
	{
		readonly ReportingRun rr;
		readonly BackendServer backend;

		public AlerterTests(ReportingRun rr)
		{
			this.rr = rr;
			backend = rr.Run.Backend;
		}

		string Scans(string site, string folder, params string[] computers)
		{
			string dir = Path.Combine(rr.Run.Dir, "repository", site, "scans", folder);
			Directory.CreateDirectory(dir);
			File.WriteAllBytes(Path.Combine(dir, "net.ndf"), ReportingRun.CollectionFile("computers", computers));
			return dir;
		}

		static string Config(string site, bool weekly, string recipient)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<PlusAlerts>\n  <SiteName>" + site + "</SiteName>\n  <IsWeekly>" + weekly.ToString().ToLower() + "</IsWeekly>\n"
				+ "  <DailyAlert>\n    <Subject>Changes</Subject>\n    <Recipients><string>" + recipient + "</string></Recipients>\n    <Enabled>true</Enabled>\n  </DailyAlert>\n</PlusAlerts>\n";
		}

		[Fact]
		public void DailyAndWeeklyAlertsCompareWithTheirOwnPreviousScansAndAreRecorded()
		{
			string site = "Alert Site";
			Scans(site, "current", "PC-ONE", "PC-TWO");
			Scans(site, "previous-alerting-daily", "PC-ONE");
			Scans(site, "previous-alerting-weekly", "PC-ONE", "PC-TWO", "PC-GONE");

			int daily = rr.Queue("alert.config", Config(site, false, "ops@example.test"), site);
			string outDir = Path.Combine(rr.Run.Dir, "repository", site, "alerts", daily.ToString());
			Assert.Equal(new[] { "Added\tnet.ndf/collection.s3db/computers\tname=PC-TWO" }, File.ReadAllLines(Path.Combine(outDir, "alerts.txt")));
			Assert.True(File.Exists(Path.Combine(outDir, "log.txt")) && File.Exists(Path.Combine(outDir, daily + ".config")));
			Assert.Equal("Finished", rr.AuditValue("select notes from alerter where req_id = @id and utc_completed <> ''", daily));

			int weekly = rr.Queue("alert.config", Config(site, true, "ops@example.test"), site);
			Assert.Equal(new[] { "Removed\tnet.ndf/collection.s3db/computers\tname=PC-GONE" }, File.ReadAllLines(Path.Combine(rr.Run.Dir, "repository", site, "alerts", weekly.ToString(), "alerts.txt")));
		}

		[Fact]
		public void AConfigurationThatCannotBeParsedGoesToTroubleshootAndBecomesAnAuditIssue()
		{
			int id = rr.Queue("alert.config", "<PlusAlerts><SiteName>Bad Site</SiteName><IsWeekly>false</IsWeekly><DailyAlert></PlusAlerts>", "Bad Site");
			Assert.True(File.Exists(Path.Combine(rr.Run.Dir, "troubleshoot", "alerter", id + ".config")));
			Assert.Equal("alerter", rr.AuditValue("select category from issues where req_id = @id", id.ToString()));
		}
	}
}
