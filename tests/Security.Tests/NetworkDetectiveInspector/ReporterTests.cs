/*
 * Runs scheduled reports end to end through the running service. Each test puts data into the
 * shared backend and queues a schedule XML with ReportingRun.Queue, which returns only after the
 * reporter has finished it. The test then inspects the repository folders, the backend's recorded
 * uploads, downloads and mails, and the audit database. The tests cover fetching site scans from
 * the portal, downloading connector files by label, share delivery as a password zip, mail to
 * notification groups with size and failure handling, and an unreadable schedule. Backend state is
 * touched under backend.Lock because the service changes it concurrently. The fixture is shared by
 * the whole Reporting collection, so each test uses its own site name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Backend;
using Xunit;

namespace Security.Tests.NetworkDetectiveInspector
{
	/// <summary>
	/// Binds the Reporting collection to one ReportingRun, so the service and backend start once
	/// for all its tests, and xUnit runs those tests one after another rather than in parallel.
	/// </summary>
	[CollectionDefinition("Reporting")]
	public class ReportingCollection : ICollectionFixture<ReportingRun>
	{
	}

	/// <summary>Report schedules through the running service's ReporterThread (one service for these and the alert tests).</summary>
	[Collection("Reporting")]
	public class ReporterTests
	{
		readonly ReportingRun rr;
		readonly BackendServer backend;

		public ReporterTests(ReportingRun rr)
		{
			this.rr = rr;
			backend = rr.Run.Backend;
		}

		/// <summary>
		/// Builds a complete schedule with the fixture's portal credentials, account acct-7 and two
		/// selected reports; inner is spliced in before the closing tag to add the options each
		/// test needs.
		/// </summary>
		static string Schedule(string site, string inner)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ScheduledReport>\n  <AccountId>acct-7</AccountId>\n  <UserName>" + ReportingRun.User + "</UserName>\n  <Password>"
				+ ReportingRun.Password + "</Password>\n  <SiteName>" + site + "</SiteName>\n  <SelectedReports><string>Network Assessment</string><string>Risk Report</string></SelectedReports>\n"
				+ inner + "\n</ScheduledReport>\n";
		}

		/// <summary>
		/// The output folder for a request, built from today's local date and the request id.
		/// </summary>
		string Reports(string site, int id)
		{
			return Path.Combine(rr.Run.Dir, "repository", site, "reports", "Assessment-" + DateTime.Now.ToString("yyyyMMdd") + "-" + id + "-Reports");
		}

		[Fact]
		public void APortalScheduleFetchesTheSiteScansGeneratesAndDeliversTheReports()
		{
			lock (backend.Lock)
			{
				// Site files are keyed as site/folder/name; both the scans and the forms entries
				// end up in the site's current scans below.
				backend.SiteFiles["Portal Site/scans/net.ndf"] = ReportingRun.CollectionFile("computers", "PC-ONE", "PC-TWO");
				backend.SiteFiles["Portal Site/forms/intake.xlsx"] = Encoding.UTF8.GetBytes("firewall\tyes\n");
				// Two collections of one Exchange 365 tenant: the older is dropped.
				backend.SiteFiles["Portal Site/scans/mail-old.edf"] = Edf("2026-01-02 10:00:00");
				backend.SiteFiles["Portal Site/scans/mail-new.edf"] = Edf("2026-02-02 10:00:00");
			}
			// The values after the site name are name/value pairs, so Queue turns them into
			// sitetype=cm and appliance_type=NDA. The schedule also publishes to the client portal
			// under the report set Quarterly with the en-GB locale.
			int id = rr.Queue("reportschedule.config", Schedule("Portal Site", "  <Guid>g-42</Guid>\n  <PublishToClientPortal>true</PublishToClientPortal>\n  <ReportSetName>Quarterly</ReportSetName>\n"
				+ "  <AppendReportSetName>false</AppendReportSetName>\n  <Customization><Locale>en-GB</Locale></Customization>"), "Portal Site", "sitetype", "cm", "appliance_type", "NDA");

			// Of the two mail collections only mail-new.edf reached current, next to the network
			// scan and the intake form.
			Assert.Equal(new[] { "intake.xlsx", "mail-new.edf", "net.ndf" }, Directory.GetFiles(Path.Combine(rr.Run.Dir, "repository", "Portal Site", "scans", "current")).Select(Path.GetFileName).OrderBy(f => f));
			string outdir = Reports("Portal Site", id);
			// PC-TWO may appear in the log, the copied config or the generated document, so their
			// texts are joined and searched at once.
			Assert.Contains("PC-TWO", File.ReadAllText(Path.Combine(outdir, "log.txt")) + File.ReadAllText(Path.Combine(outdir, id + ".config")) + ReadDocx(Path.Combine(outdir, "Network Assessment.docx")));
			// Portal Data.json goes to the portal and InDoc below but is not left in the output
			// folder.
			Assert.False(File.Exists(Path.Combine(outdir, "Portal Data.json")));
			lock (backend.Lock)
			{
				// The portal gets the reports and the InDoc data, not the generator's log; the client portal the reports only.
				Assert.Equal(new[] { "en-GB/Network Assessment.docx", "en-GB/Portal Data.json", "en-GB/Risk Report.docx" }, backend.PortalReports["Portal Site"].Keys.OrderBy(k => k));
				// The client portal key joins the site and the report set name, and the file names
				// there carry no locale folder.
				Assert.Equal(new[] { "Network Assessment.docx", "Risk Report.docx" }, backend.ClientPortal["Portal Site/Quarterly"].Keys.OrderBy(k => k));
				// InDoc data is keyed by the upper-cased account id, then site and file name, so
				// the schedule's acct-7 becomes ACCT-7.
				Assert.Contains("PC-ONE", Encoding.UTF8.GetString(backend.Indoc["ACCT-7/Portal Site/Portal Data.json"]));
				// Each recorded audit is an array of account, device id, source and notes; with no
				// notification users the mail list reads <nobody>.
				Assert.Contains(backend.Audits, a => a[0] == "ACCT-7" && a[1] == rr.Run.DeviceId && a[2] == "Reporter" && a[3] == "Automated report generation: Network Assessment, Risk Report. Emailed to: <nobody>");
			}
			// The local audit database holds the same note, and the query only finds it once the
			// request has a completion time.
			Assert.Equal("Automated report generation: Network Assessment, Risk Report. Emailed to: <nobody>", rr.AuditValue("select notes from reporter where req_id = @id and utc_completed <> ''", id));
			// The scans the generator used become the report's previous scans.
			Assert.Equal(new[] { "intake.xlsx", "mail-new.edf", "net.ndf" }, Directory.GetFiles(Path.Combine(rr.Run.Dir, "repository", "Portal Site", "scans", "previous-reporting-g-42")).Select(Path.GetFileName).OrderBy(f => f));
		}

		/// <summary>
		/// Builds an Exchange collection as a zip holding edf/edf.dat with version, setting user
		/// and run date; the two files above differ only in run date.
		/// </summary>
		static byte[] Edf(string runDate)
		{
			var ms = new MemoryStream();
			// leaveOpen keeps ms usable after the archive is disposed, and disposing writes the
			// zip's central directory, so ToArray returns a complete file.
			using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
			using (var w = new StreamWriter(zip.CreateEntry("edf/edf.dat").Open()))
				w.Write("<edf><exchangeVersion>365</exchangeVersion><settingUser>admin@tenant.test</settingUser><runDateFormattedUtc>" + runDate + "</runDateFormattedUtc></edf>");
			return ms.ToArray();
		}

		/// <summary>
		/// A docx is a zip whose word/document.xml holds the body text, so a name written into the
		/// document can be found with a plain search.
		/// </summary>
		static string ReadDocx(string file)
		{
			using (var z = System.IO.Compression.ZipFile.OpenRead(file))
			using (var r = new StreamReader(z.GetEntry("word/document.xml").Open()))
				return r.ReadToEnd();
		}

		[Fact]
		public void AConnectorScheduleDownloadsTheWantedFilesOnceIntoTheWorkFolder()
		{
			// Truncated to whole seconds, for example 10:15:30.7 becomes 10:15:30, so the listed
			// times carry no fraction of a second.
			var now = DateTime.UtcNow.AddHours(-1);
			now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			lock (backend.Lock)
			{
				// One unlabeled file, one file each for BranchA and BranchB, and old.cdf thirty
				// days older, which neither run downloads.
				backend.Connectors["c-1"] = new List<ConnectorFileEntry>() {
					new ConnectorFileEntry() { Name = "office.cdf", Utc = now, Data = ReportingRun.CollectionFile("computers", "OFFICE-PC") },
					new ConnectorFileEntry() { Label = "BranchA", Name = "branch-a.sdf", Utc = now, Data = ReportingRun.CollectionFile("security", "A-FIREWALL") },
					new ConnectorFileEntry() { Label = "BranchB", Name = "branch-b.wdf", Utc = now, Data = ReportingRun.CollectionFile("web", "B-SITE") },
					new ConnectorFileEntry() { Name = "old.cdf", Utc = now.AddDays(-30), Data = new byte[] { 1 } } };
			}
			// Both runs share the Guid, the connector and UseLabels, and only the label option
			// differs between them.
			string inner = "  <Guid>g-7</Guid>\n  <ConnectorIds><string>c-1</string></ConnectorIds>\n  <UseLabels>true</UseLabels>\n";
			string work = Path.Combine(rr.Run.Dir, "tmp", "reporter", "work", "current");

			// Chosen labels: only that label's file, and a blank network scan for the generator.
			rr.Queue("reportschedule.config", Schedule("Connected", inner + "  <LabelOption>Labels</LabelOption>\n  <Labels><string>BranchA</string></Labels>"), "Connected", "sitetype", "kvs", "appliance_type", "NDA");
			// Downloads are recorded as connector/label/name, so an unlabeled file has an empty
			// middle part, as in c-1//office.cdf below.
			lock (backend.Lock) Assert.Equal(new[] { "c-1/BranchA/branch-a.sdf" }, backend.ConnectorDownloads);
			Assert.Equal(new[] { "blank-database.ndf", "branch-a.sdf" }, Directory.GetFiles(work).Select(Path.GetFileName).OrderBy(f => f));

			// All labels: the unlabeled file goes into the site's current scans, the other label's into the work folder;
			// the file already downloaded is not fetched again.
			rr.Queue("reportschedule.config", Schedule("Connected", inner + "  <LabelOption>AllLabels</LabelOption>"), "Connected", "sitetype", "kvs", "appliance_type", "NDA");
			// branch-a.sdf appears only once across both runs, which is what not fetching the
			// already downloaded file means here.
			lock (backend.Lock) Assert.Equal(new[] { "c-1//office.cdf", "c-1/BranchA/branch-a.sdf", "c-1/BranchB/branch-b.wdf" }, backend.ConnectorDownloads.OrderBy(d => d));
			Assert.True(File.Exists(Path.Combine(rr.Run.Dir, "repository", "Connected", "scans", "current", "office.cdf")));
			// Besides landing in the site's current scans, the unlabeled file is also in the work
			// folder.
			Assert.Contains("branch-b.wdf", Directory.GetFiles(work).Select(Path.GetFileName));
			Assert.Contains("office.cdf", Directory.GetFiles(work).Select(Path.GetFileName));
		}

		[Fact]
		public void AShareDeliveryGetsTheReportsZippedWithThePassword()
		{
			// No SMB client under Mono: the share is a folder path, which RemoteIO copies to as it does to a UNC path.
			string share = Path.Combine(rr.Run.Dir, "share");
			// The zip password is stored as EncryptionUtil ciphertext, and the share gets a folder
			// named by UncNewFolderName plus the date.
			int id = rr.Queue("reportschedule.config", Schedule("Shared", "  <DeliveryOption>ExternalShare</DeliveryOption>\n  <UncShare>" + share + "</UncShare>\n  <UncNewFolderName>Reports</UncNewFolderName>\n"
				+ "  <ZipPassword>" + global::Utility.EncryptionUtil.Encrypt("zip-pw") + "</ZipPassword>"), "Shared", "sitetype", "kvs", "appliance_type", "NDA");
			string dtf = DateTime.Now.ToString("yyyyMMdd");
			// The zip path is share, then the folder name with the date, then
			// site-Reports-date-id.zip; for example, request 12 on Shared gives
			// Shared-Reports-date-12.zip.
			using (var zip = Ionic.Zip.ZipFile.Read(Path.Combine(share, "Reports-" + dtf, "Shared-Reports-" + dtf + "-" + id + ".zip")))
			{
				Assert.Equal(new[] { "Network Assessment.docx", "Risk Report.docx" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
				// Every entry must be encrypted, and extracting one with the plaintext password
				// must yield bytes.
				Assert.All(zip.Entries, e => Assert.True(e.UsesEncryption));
				var ms = new MemoryStream();
				zip["Risk Report.docx"].ExtractWithPassword(ms, "zip-pw");
				Assert.True(ms.Length > 0);
			}

			// A password that cannot be decrypted: no zip without it, neither on the share nor in a mail.
			int plain = rr.Queue("reportschedule.config", Schedule("Unreadable", "  <DeliveryOption>EmailAttachment ExternalShare</DeliveryOption>\n  <UncShare>" + share + "</UncShare>\n  <UncNewFolderName>Plain</UncNewFolderName>\n"
				+ "  <ZipPassword>not-encrypted</ZipPassword>\n  <NotificationUsers><string>zip@client.test</string></NotificationUsers>"), "Unreadable", Smtp());
			// not-encrypted is not EncryptionUtil output, and Smtp() supplies a mail server, so a
			// mail would have reached the backend had one been sent.
			Assert.False(File.Exists(Path.Combine(share, "Plain-" + dtf, "Unreadable-Reports-" + dtf + "-" + plain + ".zip")));
			lock (backend.Lock) Assert.DoesNotContain(backend.Mails, m => m.To.Contains("zip@client.test"));
		}

		/// <summary>
		/// Site parameters that point a custom SMTP server at the backend's receiver; more adds
		/// further name/value pairs.
		/// </summary>
		string[] Smtp(params string[] more)
		{
			return new[] { "sitetype", "kvs", "appliance_type", "NDA", "UseCustomSmtp", "true", "SmtpAddress", "127.0.0.1", "SmtpPort", rr.SmtpPort.ToString(), "SmtpReportFrom", "reports@msp.test" }.Concat(more).ToArray();
		}

		[Fact]
		public void TheReportsAreMailedToEachGroupUnderItsSubjectWithTheZip()
		{
			// Each NotificationUsers string is one group with its addresses split on semicolons.
			// Subjects pair with groups by position, and a blank subject falls back to the default
			// subject naming the site.
			rr.Queue("reportschedule.config", Schedule("Mailed", "  <NotificationUsers><string>one@client.test;two@client.test</string><string>three@client.test</string></NotificationUsers>\n"
				+ "  <NotificationSubjects><string>Monthly reports</string><string> </string></NotificationSubjects>\n  <DeliveryOption>EmailAttachment</DeliveryOption>"), "Mailed", Smtp());
			lock (backend.Lock)
			{
				var first = backend.Mails.Single(m => m.To.Contains("one@client.test"));
				Assert.Equal(new[] { "one@client.test", "two@client.test" }, first.To);
				Assert.Equal("reports@msp.test", first.From);
				Assert.Equal("Monthly reports", first.Subject);
				// The body names the zip, whose name carries today's date.
				Assert.Contains("Reports-" + DateTime.Now.ToString("yyyyMMdd") + ".zip", first.Body);
				Assert.Equal("Network Detective Appliance Reports Generated - Mailed", backend.Mails.Single(m => m.To.Contains("three@client.test")).Subject);
			}
		}

		[Fact]
		public void ATooLargeMailGoesAgainWithoutTheZipAndAFailingGroupGetsTheNotificationErrorAdminMessage()
		{
			lock (backend.Lock)
			{
				// A limit small enough that the mail with the zip is refused while the same mail
				// without it passes.
				backend.MaxMailBytes = 2500;
				backend.Unreachable.Add("nobody@unreachable.test");
			}
			// The finally restores the unlimited size so that later tests in the collection are
			// not refused.
			try
			{
				// Three groups, each with its own subject. The middle group fails outright, and
				// the admin message settings route that failure to the admin recipient.
				int id = rr.Queue("reportschedule.config", Schedule("Refused", "  <NotificationUsers><string>big@client.test</string><string>nobody@unreachable.test</string><string>after@client.test</string></NotificationUsers>\n"
					+ "  <NotificationSubjects><string>A</string><string>B</string><string>C</string></NotificationSubjects>\n  <DeliveryOption>EmailAttachment</DeliveryOption>"), "Refused",
					Smtp("adminmessagealerts", "4", "adminmessagerecipients", "admin@msp.test"));
				lock (backend.Lock)
				{
					var big = backend.Mails.Single(m => m.To.Contains("big@client.test"));
					Assert.Contains("We were unable to include the reports due to email restrictions on the attachment size.", big.Body);
					Assert.DoesNotContain(".zip", big.Body);
					// The group after the failed one still goes through the site's own server.
					Assert.Equal("smtp", backend.Mails.Single(m => m.To.Contains("after@client.test")).Via);
					Assert.Contains(backend.Mails, m => m.To.Contains("admin@msp.test") && m.Body.Contains("nobody@unreachable.test"));
				}
				// The admin message is also written under the site's admin-msgs folder for the
				// request id.
				Assert.Contains("send a notification email to nobody@unreachable.test. Error Message: ", File.ReadAllText(Path.Combine(rr.Run.Dir, "repository", "Refused", "admin-msgs", id.ToString(), "AdminMessage.txt")));
			}
			finally
			{
				lock (backend.Lock) backend.MaxMailBytes = int.MaxValue;
			}
		}

		[Fact]
		public void AScheduleThatCannotBeReadGoesToTroubleshootAndBecomesAnAuditIssue()
		{
			// The XML is cut off mid-element, so the schedule cannot be parsed.
			int id = rr.Queue("reportschedule.config", "<ScheduledReport><SiteName>Broken</SiteName><SelectedReports>", "Broken");
			// The unreadable config is kept in troubleshoot/reporter under its request id, and the
			// issues table gets a reporter row for it.
			Assert.True(File.Exists(Path.Combine(rr.Run.Dir, "troubleshoot", "reporter", id + ".config")));
			Assert.Equal("reporter", rr.AuditValue("select category from issues where req_id = @id", id));
		}
	}
}
