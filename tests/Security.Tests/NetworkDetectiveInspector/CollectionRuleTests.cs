/*
 * Unit tests for the inspector's collection helpers, run in-process. They cover SMTP settings read
 * from site parameters or a config element, admin messages written under the repository, timeout
 * files, the push bundle and the per-domain merge. Work.repositoryBase and Work.cwd are statics
 * that each test points at its own temp folder. The class therefore joins the InspectorWork
 * collection so that tests which set them do not run in parallel. Each test also opens its own Log
 * in that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using global::NetworkDetectiveInspector;
using global::NetworkDetectiveInspector.Threads.Tasks;
using global::NetworkDetectiveHelper.Merger;
using Utility;
using Xunit;

namespace Security.Tests.NetworkDetectiveInspector
{
	/// <summary>The rules the collections and admin messages rest on; they set Work's statics.</summary>
	[Collection("InspectorWork")]
	public class CollectionRuleTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "nda-rules-" + Guid.NewGuid().ToString("N"));
		readonly Log log;

		public CollectionRuleTests()
		{
			Directory.CreateDirectory(dir);
			// Admin messages are written below this base, at SITE/admin-msgs/ID/AdminMessage.txt.
			Work.repositoryBase = dir + Path.DirectorySeparatorChar;
			log = new Log(dir, "t.dbg");
			log.Open();
		}

		public void Dispose()
		{
			// Errors while deleting are ignored, so cleanup cannot fail a test.
			try { Directory.Delete(dir, true); } catch { }
		}

		[Fact]
		public void SmtpSettingsComeFromTheSiteParametersInAnyCase()
		{
			var task = new Task();
			// The keys differ in case from the names that are read, and the port is not a number:
			// the lookup ignores case, and the unparsable port falls back to 25.
			task.siteParameters["usecustomsmtp"] = "True";
			task.siteParameters["SMTPADDRESS"] = "mail.site.example";
			task.siteParameters["SmtpPort"] = "x";
			task.siteParameters["SmtpAdminNoticeFrom"] = "nda@site.example";
			var s = new SmtpSettings();
			s.Load(task);
			Assert.True(s.useCustom);
			Assert.Equal("mail.site.example", s.server);
			Assert.Equal(25, s.port);
			Assert.Equal("nda@site.example", s.adminNoticeFrom);
		}

		[Fact]
		public void SmtpSettingsFromAConfigUseTheSiteServerOnAReportServerOnly()
		{
			var root = XElement.Parse("<ScheduledReport><TaskSiteParams><smtpaddress>127.0.0.1</smtpaddress><smtpport>2525</smtpport><smtpreportfrom>r@site.example</smtpreportfrom></TaskSiteParams></ScheduledReport>");
			var s = new SmtpSettings();
			// The second argument decides whether the config's server is used. False leaves
			// useCustom off even though an address is given, while the port and report sender are
			// still read.
			s.Load(root, false);
			Assert.False(s.useCustom);
			Assert.Equal(2525, s.port);
			Assert.Equal("r@site.example", s.reportFrom);
			s = new SmtpSettings();
			s.Load(root, true);
			Assert.True(s.useCustom);
		}

		[Fact]
		public void ANotificationErrorLeavesTheCallersSmtpSettingsAlone()
		{
			var smtp = new SmtpSettings() { useCustom = true, server = "127.0.0.1" };
			var am = new AdminMessageSettings() { haveSettings = true, alerts = global::NetworkDetectiveHelper.Util.Appliance.AdminMessageAlerts.EmailNotificationError, recipients = "admin@site.example" };
			// NotificationError writes the message, and the caller's settings object keeps
			// useCustom true afterward.
			AdminMessages.NotificationError("SiteN", "12", smtp, am, log, new Dictionary<string, string>() { { "a@b.example", "mailbox full" } }, "");
			Assert.True(smtp.useCustom);
			Assert.Contains("a@b.example", File.ReadAllText(Path.Combine(dir, "SiteN", "admin-msgs", "12", "AdminMessage.txt")));
		}

		/// <summary>
		/// AdminMessageAlerts is a string bit mask here: 1 gives only the completion message, 2
		/// only the failed-scan message, and 4 neither of them.
		/// </summary>
		[Theory]
		[InlineData("1", true, false)]
		[InlineData("2", false, true)]
		[InlineData("4", false, false)]
		public void EachAlertBitSendsItsOwnMessage(string alerts, bool completion, bool failure)
		{
			var task = new Task() { id = 40, siteName = "SiteM" };
			task.siteParameters["AdminMessageAlerts"] = alerts;
			string msg = Path.Combine(dir, "SiteM", "admin-msgs", "40", "AdminMessage.txt");
			AdminMessages.ScanCompletion(task, "level 1", log, false);
			Assert.Equal(completion, File.Exists(msg) && File.ReadAllText(msg).Contains("Scan completed successfully."));
			// The folder is created first so that File.Delete does not throw when the completion
			// message was never written.
			Directory.CreateDirectory(Path.GetDirectoryName(msg));
			File.Delete(msg);
			AdminMessages.FailedScan(task, "boom", "level 1", log, false);
			Assert.Equal(failure, File.Exists(msg) && File.ReadAllText(msg).Contains("  - boom"));
		}

		[Fact]
		public void TimeoutFilesAreClampedAndIgnoredWhenUnreadable()
		{
			string f = Path.Combine(dir, "push-timeout.txt");
			File.WriteAllText(f, "500");
			// Values outside 1 to 160 are clamped, so 500 hours gives 160 hours and 0 minutes
			// gives 1 minute; text that is not a number gives the default.
			Assert.Equal(TimeSpan.FromHours(160), Work.GetTimeSpanFromFile(f, TimeSpan.FromHours(24), 1, 160, "hours"));
			File.WriteAllText(f, "0");
			Assert.Equal(TimeSpan.FromMinutes(1), Work.GetTimeSpanFromFile(f, TimeSpan.FromHours(1), 1, 160, "minutes"));
			File.WriteAllText(f, "soon");
			Assert.Equal(TimeSpan.FromHours(24), Work.GetTimeSpanFromFile(f, TimeSpan.FromHours(24), 1, 160, "hours"));
		}

		[Fact]
		public void ThePushBundleIsRebuiltFromTheNdcCollectors()
		{
			Work.cwd = dir;
			Directory.CreateDirectory(Path.Combine(dir, "collectors", "ndc"));
			File.WriteAllText(Path.Combine(dir, "collectors", "ndc", "nacmdline.exe"), "x");
			// Every file of collectors/ndc is packed into the dispatcher's NoRun exe, which is
			// read here as a zip with one entry.
			Work.MakePushBundle(log);
			using (var z = ZipFile.OpenRead(Path.Combine(dir, "collectors", "wmidispatcher", "NetworkDetectiveDataCollectorNoRun.exe")))
				Assert.Equal("nacmdline.exe", z.Entries.Single().FullName);
		}

		[Fact]
		public void TheDomainMergeTakesOnlyThatDomainsComputersWithAllTheirFiles()
		{
			// An ndf holding one database entry, plus a cdf (with computer.xml naming the computer
			// and its domain) and an sdf for each of two computers.
			using (var z = ZipFile.Open(Path.Combine(dir, "scan.ndf"), ZipArchiveMode.Create)) z.CreateEntry("scan.s3db");
			foreach (var pc in new[] { "pc1:CORP", "pc2:OTHER" })
			{
				string name = pc.Split(':')[0];
				using (var z = ZipFile.Open(Path.Combine(dir, name + ".cdf"), ZipArchiveMode.Create))
				using (var w = new StreamWriter(z.CreateEntry("computer.xml").Open()))
					w.Write("<computer name=\"" + name + "\" domain=\"" + pc.Split(':')[1] + "\" />");
				File.WriteAllText(Path.Combine(dir, name + ".sdf"), name);
			}
			// Merging for domain corp matches CORP regardless of case. It adds pc1's cdf and sdf
			// under push/ and logs that pc2 was skipped.
			var merger = new MergeEngine(dir, "domain", "corp");
			merger.MergeNow();
			using (var z = ZipFile.OpenRead(Path.Combine(dir, "scan.ndf")))
				Assert.Equal(new[] { "push/pc1.cdf", "push/pc1.sdf", "scan.s3db" }, z.Entries.Select(e => e.FullName).OrderBy(n => n));
			Assert.Contains(merger._logEntries, e => e.StartsWith("Skipped pc2.cdf"));
		}
	}
}
