/*
 * Queues alert configurations to the running service shared by the Reporting collection and checks
 * what its alerter leaves behind. A test lays out a site's scans under repository/SITE/scans,
 * where each folder holds a net.ndf built from a list of computer names. It then queues an
 * alert.config through rr.Queue, which returns the request id. That id locates the alerts,
 * admin-msgs and troubleshoot output and the audit rows. Mail goes to the backend, whose Mails and
 * Unreachable lists are read and changed only under backend.Lock.
 */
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

		/// <summary>
		/// Writes net.ndf for the given computers and returns its bytes, so later checks can tell
		/// which scan was moved to which folder.
		/// </summary>
		byte[] Scans(string site, string folder, params string[] computers)
		{
			string dir = Path.Combine(rr.Run.Dir, "repository", site, "scans", folder);
			Directory.CreateDirectory(dir);
			byte[] scan = ReportingRun.CollectionFile("computers", computers);
			File.WriteAllBytes(Path.Combine(dir, "net.ndf"), scan);
			return scan;
		}

		byte[] Scan(string site, string folder)
		{
			return File.ReadAllBytes(Path.Combine(rr.Run.Dir, "repository", site, "scans", folder, "net.ndf"));
		}

		/// <summary>
		/// The site name and recipient are placed into the XML as they are, so they must not
		/// contain markup characters.
		/// </summary>
		static string Config(string site, bool weekly, string recipient)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<PlusAlerts>\n  <SiteName>" + site + "</SiteName>\n  <IsWeekly>" + weekly.ToString().ToLower() + "</IsWeekly>\n"
				+ "  <DailyAlert>\n    <Subject>Changes</Subject>\n    <Recipients><string>" + recipient + "</string></Recipients>\n    <Enabled>true</Enabled>\n  </DailyAlert>\n</PlusAlerts>\n";
		}

		[Fact]
		public void DailyAndWeeklyAlertsCompareWithTheirOwnPreviousScansAndAreRecorded()
		{
			string site = "Alert Site";
			byte[] current = Scans(site, "current", "PC-ONE", "PC-TWO");
			byte[] daily1 = Scans(site, "previous-alerting-daily", "PC-ONE");
			byte[] weekly1 = Scans(site, "previous-alerting-weekly", "PC-ONE", "PC-TWO", "PC-GONE");

			// The daily alert compares current (PC-ONE, PC-TWO) with previous-alerting-daily
			// (PC-ONE), so PC-TWO is the only addition.
			int daily = rr.Queue("alert.config", Config(site, false, "ops@example.test"), site, "SmtpAddress", "127.0.0.1", "SmtpPort", rr.SmtpPort.ToString());
			string outDir = Path.Combine(rr.Run.Dir, "repository", site, "alerts", daily.ToString());
			Assert.Equal(new[] { "Added\tnet.ndf/collection.s3db/computers\tname=PC-TWO" }, File.ReadAllLines(Path.Combine(outDir, "alerts.txt")));
			Assert.True(File.Exists(Path.Combine(outDir, "log.txt")) && File.Exists(Path.Combine(outDir, daily + ".config")));
			// Completion is read from the alerter audit table: the notes say Finished and the
			// completion time is not empty.
			Assert.Equal("Finished", rr.AuditValue("select notes from alerter where req_id = @id and utc_completed <> ''", daily));
			lock (backend.Lock) Assert.Contains(backend.Mails, m => m.To.Contains("ops@example.test") && m.Subject == "Changes" && m.Body.Contains("PC-TWO"));
			// After the run, current becomes the daily baseline and the old one moves to
			// previous-alerting-daily2, while the weekly baseline is left as it was.
			Assert.Equal(current, Scan(site, "previous-alerting-daily"));
			Assert.Equal(daily1, Scan(site, "previous-alerting-daily2"));
			Assert.Equal(weekly1, Scan(site, "previous-alerting-weekly"));

			// The weekly baseline also held PC-GONE, so the weekly alert reports only that removal
			// and rotates the weekly files the same way.
			int weekly = rr.Queue("alert.config", Config(site, true, "ops@example.test"), site);
			Assert.Equal(new[] { "Removed\tnet.ndf/collection.s3db/computers\tname=PC-GONE" }, File.ReadAllLines(Path.Combine(rr.Run.Dir, "repository", site, "alerts", weekly.ToString(), "alerts.txt")));
			Assert.Equal(current, Scan(site, "previous-alerting-weekly"));
			Assert.Equal(weekly1, Scan(site, "previous-alerting-weekly2"));
		}

		[Fact]
		public void ARecipientThatCannotBeReachedGivesTheNotificationErrorAdminMessage()
		{
			string site = "Unreached Site";
			Scans(site, "current", "PC-ONE");
			lock (backend.Lock) backend.Unreachable.AddRange(new[] { "ops@client.test", "other@client.test" });
			// One line per recipient in sendEmailErrors.txt: a recipient listed twice is reported once.
			int id = rr.Queue("alert.config", Config(site, false, "ops@client.test;ops@client.test;other@client.test"), site, "SmtpAddress", "127.0.0.1", "SmtpPort", rr.SmtpPort.ToString(),
				"adminmessagealerts", "4", "adminmessagerecipients", "admin@msp.test");
			string msg = File.ReadAllText(Path.Combine(rr.Run.Dir, "repository", site, "admin-msgs", id.ToString(), "AdminMessage.txt"));
			Assert.Contains("[NOTIFICATION ERROR] A error was encountered while attempting to send a notification email to ops@client.test. Error Message: ", msg);
			Assert.Contains("notification email to other@client.test. Error Message: ", msg);
			// Three recipients are listed but only two are unique, so exactly two error lines must
			// appear.
			Assert.Equal(2, msg.Split('\n').Count(x => x.StartsWith("[NOTIFICATION ERROR]")));
			lock (backend.Lock) Assert.Contains(backend.Mails, m => m.To.Contains("admin@msp.test") && m.Body.Contains("other@client.test"));

			// With no mail server, a long list of recipients gives more output than a pipe holds: the alert still finishes.
			id = rr.Queue("alert.config", Config(site, false, string.Join(";", Enumerable.Range(0, 1000).Select(i => "user" + i + "@client.test"))), site);
			// More than 65536 bytes in stdout.txt shows that the run wrote more than a pipe buffer
			// holds and still reached Finished.
			Assert.True(new FileInfo(Path.Combine(rr.Run.Dir, "repository", site, "alerts", id.ToString(), "stdout.txt")).Length > 65536);
			Assert.Equal("Finished", rr.AuditValue("select notes from alerter where req_id = @id and utc_completed <> ''", id));
		}

		[Fact]
		public void AConfigurationThatCannotBeParsedGoesToTroubleshootAndBecomesAnAuditIssue()
		{
			int id = rr.Queue("alert.config", "<PlusAlerts><SiteName>Bad Site</SiteName><IsWeekly>false</IsWeekly><DailyAlert></PlusAlerts>", "Bad Site");
			// The malformed configuration is kept in troubleshoot/alerter under its request id.
			Assert.True(File.Exists(Path.Combine(rr.Run.Dir, "troubleshoot", "alerter", id + ".config")));
			// The issue is recorded after the configuration has left the queue.
			InspectorRun.Assert(() => "alerter".Equals(rr.AuditValue("select category from issues where req_id = @id", id.ToString())), 10, "no audit issue");
		}
	}
}
