/*
 * Integration tests that run collections through a started inspector service against the
 * in-process backend. The backend queues commands with flags and site parameters, and the service
 * runs a collector copied from the command-line build. Each test polls the command's status until
 * it is Done, Canceled or Failed, then inspects the uploaded zip, the repository, troubleshoot and
 * tmp folders, portal events and received mail. CollectingService is one class fixture shared by
 * all CollectionTests, so the SMTP receiver, the mail list and the resumed collection persist
 * across tests. CollectorModeTests starts a fresh service per test instead. Backend lists and
 * statuses are read under Backend.Lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Backend;
using Xunit;

namespace Security.Tests.NetworkDetectiveInspector
{
	/// <summary>
	/// The service with 007 installed as collectors\ndc\nddc.exe and nacmdline.exe (as the README says), status every
	/// second, and the stand-in's SMTP receiver as the site's mail server.
	/// </summary>
	public sealed class CollectingService : IDisposable
	{
		/// <summary>
		/// statusUpdateSecs 1 reports status changes quickly, and the eight-second
		/// defaultScanTimeout is what the timeout test relies on.
		/// </summary>
		public readonly InspectorRun Run = new InspectorRun(new Dictionary<string, string>() { { "statusUpdateSecs", "1" }, { "unitrendsScheme", "http" }, { "defaultScanTimeout", "00:00:08" } });
		public readonly int SmtpPort;
		public readonly int ResumedId;

		public CollectingService()
		{
			// The port returned here is the one sites are later given as SmtpPort.
			SmtpPort = Run.Backend.StartSmtp(0);
			InstallNdc(Run.Dir);
			// Five levels above the test binaries is taken as the repository root, and its
			// stubs/Tools/install.sh is run against the service folder.
			string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
			System.Diagnostics.Process.Start("bash", Path.Combine(repo, "stubs", "Tools", "install.sh") + " " + Run.Dir).WaitForExit();
			// A collection that a restart cut short, as its state file left it; the backend already handed it out.
			ResumedId = Run.Backend.AddCommand(Run.DeviceId, "ndcscan", null, "SiteR");
			lock (Run.Backend.Lock) Run.Backend.GetCommand(ResumedId).Status = "Running";
			Directory.CreateDirectory(Path.Combine(Run.Dir, "state"));
			// State lines are key:value pairs, and the flags are joined by pipes as in the Flags
			// parameter.
			File.WriteAllLines(Path.Combine(Run.Dir, "state", "collection.txt"), new[] { "id:" + ResumedId, "collection:ndcscan", "site:SiteR", "Flags:-ipranges|127.0.0.1" });
			Run.Start();
		}

		/// <summary>007's build under both names in ROOT/collectors/ndc, or standing in for kprobe or rftdc as FOLDER.exe.</summary>
		public static void InstallNdc(string root, string folder = "ndc")
		{
			string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
			string bin = Path.Combine(repo, "NetworkDetectiveCmdline", "bin", "Debug", "net48");
			string ndc = Path.Combine(root, "collectors", folder);
			Directory.CreateDirectory(ndc);
			foreach (string f in Directory.GetFiles(bin))
				File.Copy(f, Path.Combine(ndc, Path.GetFileName(f)), true);
			// For the ndc folder the exe is copied as both nddc.exe and nacmdline.exe; for any
			// other folder it is copied as FOLDER.exe, next to the build's other files.
			foreach (string name in folder == "ndc" ? new[] { "nddc", "nacmdline" } : new[] { folder })
				File.Copy(Path.Combine(bin, "NetworkDetectiveCmdline.exe"), Path.Combine(ndc, name + ".exe"), true);
		}

		public void Dispose()
		{
			Run.Backend.StopSmtp();
			Run.Dispose();
		}
	}

	public class CollectionTests : IClassFixture<CollectingService>
	{
		readonly InspectorRun run;
		readonly CollectingService service;

		public CollectionTests(CollectingService service)
		{
			this.service = service;
			run = service.Run;
		}

		/// <summary>
		/// Done, Canceled and any status that starts with Failed all end the wait.
		/// </summary>
		static bool Ended(QueuedCommand c)
		{
			return c.Status == "Done" || c.Status == "Canceled" || c.Status.StartsWith("Failed");
		}

		/// <summary>Site parameters of a site that wants every admin message, mailed through the SMTP receiver.</summary>
		List<KeyValuePair<string, string>> SiteParams(params string[] more)
		{
			var p = new Dictionary<string, string>()
			{
				{ "SITETYPE", "ndpro" }, { "AdminMessageAlerts", "7" }, { "AdminMessageRecipients", "admin@site.example" },
				{ "AdminMessageSubject", "Appliance notice" }, { "UseCustomSmtp", "true" }, { "SmtpAddress", "127.0.0.1" },
				{ "SmtpPort", service.SmtpPort.ToString() }, { "SmtpAdminNoticeFrom", "nda@site.example" },
			};
			// Extra arguments come as name, value pairs that override the defaults; an unpaired
			// last name is ignored.
			for (int i = 0; i + 1 < more.Length; i += 2) p[more[i]] = more[i + 1];
			return p.ToList();
		}

		QueuedCommand Collect(string opcode, string flags, string site, List<KeyValuePair<string, string>> siteParams, int seconds = 120, params string[] parameters)
		{
			// Flags carries pipe-separated collector flags, and further parameters follow as name,
			// value pairs.
			var p = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Flags", flags) };
			for (int i = 0; i + 1 < parameters.Length; i += 2) p.Add(new KeyValuePair<string, string>(parameters[i], parameters[i + 1]));
			int id = run.Backend.AddCommand(run.DeviceId, opcode, p, site, siteParams);
			var c = run.Backend.GetCommand(id);
			// Polls under the backend lock until the command ends and fails after SECONDS, which
			// is 120 by default.
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return Ended(c); }, seconds, opcode + " did not end");
			return c;
		}

		List<string> UploadEntries(int id)
		{
			byte[] zip;
			// Uploads are keyed by the command id as text, and the zip is opened from memory to
			// list its entry names.
			lock (run.Backend.Lock) zip = run.Backend.Uploads[id.ToString()];
			using (var z = new ZipArchive(new MemoryStream(zip)))
				return z.Entries.Select(e => e.FullName).ToList();
		}

		ReceivedMail MailWith(string text)
		{
			ReceivedMail m = null;
			// Mail arrives asynchronously, so this polls for up to 60 seconds for the first body
			// that contains the text.
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return (m = run.Backend.Mails.FirstOrDefault(x => x.Body.Contains(text))) != null; }, 60, "no mail with '" + text + "'");
			return m;
		}

		void AssertEvent(int id, string msg)
		{
			// Element 3 of an admin event is the message and element 4 must hold ref #ID, which
			// ties the event to this command.
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return run.Backend.AdminEvents.Any(e => e[3] == msg && e[4].Contains("ref #" + id)); }, 60, "no portal event " + msg);
		}

		[Fact]
		public void AnNdcScanRunsTheCollectorReportsUploadsSavesForTheSiteAndSendsTheCompletedMessage()
		{
			// SiteParams gives this site its own SMTP server, so the completion mail must arrive
			// via smtp.
			var c = Collect("ndcscan", "-ipranges|127.0.0.1", "SiteA", SiteParams());
			Assert.Equal("Done", c.Status);
			lock (run.Backend.Lock) Assert.Equal("Running", c.StatusHistory.First());
			// The uploaded .ndf is 007's zip of the network collection.
			Assert.Contains("ndscan-" + c.Id + ".s3db", UploadEntries(c.Id));
			Assert.True(File.Exists(Path.Combine(run.Dir, "repository", "SiteA", "scans", "current", "scan.ndf")));
			// run.ndp in tmp/ndc holds one argument per line, so -outbase and ndscan-ID appear on
			// consecutive lines.
			Assert.Contains("-outbase" + Environment.NewLine + "ndscan-" + c.Id, File.ReadAllText(Path.Combine(run.Dir, "tmp", "ndc", "run.ndp")));

			AssertEvent(c.Id, "Scan Started");
			AssertEvent(c.Id, "Scan Completed");
			var mail = MailWith("Scan completed successfully.");
			Assert.Equal("smtp", mail.Via);
			Assert.Equal(new[] { "admin@site.example" }, mail.To);
			Assert.Equal("Appliance notice", mail.Subject);
			Assert.Contains("Scan completed successfully.", File.ReadAllText(Path.Combine(run.Dir, "repository", "SiteA", "admin-msgs", c.Id.ToString(), "AdminMessage.txt")));
		}

		[Theory]
		[InlineData("hdcscan", "", "hdscan-", ".s3db")]
		[InlineData("pciscan", "", "pciscan-", ".s3db")]
		[InlineData("ndcscan", "|-prescan", "prescan-", ".s3db")]
		public void TheOtherNdfScansRunWithTheirOwnOutputs(string opcode, string flag, string outbase, string entry)
		{
			// No site parameters are given. Each opcode names its output with its own prefix plus
			// the command id, for example hdscan-ID.s3db.
			var c = Collect(opcode, "-ipranges|127.0.0.1" + flag, "SiteB", null);
			Assert.Equal("Done", c.Status);
			Assert.Contains(outbase + c.Id + entry, UploadEntries(c.Id));
			// pciscan has its own work folder, tmp/pci, and its settings file gets -pci followed
			// by detailed.
			if (opcode == "pciscan")
				Assert.Contains("-pci" + Environment.NewLine + "detailed", File.ReadAllText(Path.Combine(run.Dir, "tmp", "pci", "run.ndp")));
			if (flag != "")
				Assert.Contains("prescan.txt", UploadEntries(c.Id));
		}

		[Fact]
		public void TheDetectorPathBuildsTheAccessibleIpsPushesAndMergesThePushedFiles()
		{
			// The detector path gets 180 seconds instead of the default 120 because it also pushes
			// to the computers and merges the results.
			var c = Collect("ndcscan", "-detector|-ipranges|127.0.0.1", "SiteG", null, 180);
			Assert.Equal("Done", c.Status);
			// rfshare/accessible-ips.txt lists the addresses found, here the loopback.
			Assert.Contains("127.0.0.1", File.ReadAllText(Path.Combine(run.Dir, "rfshare", "accessible-ips.txt")));
			var entries = UploadEntries(c.Id);
			Assert.Contains("ndscan-" + c.Id + ".ndf", entries);
			Assert.Contains(entries, e => e.EndsWith(".sdf"));
			string current = Path.Combine(run.Dir, "repository", "SiteG", "scans", "current");
			// The pushed computer files are merged into the saved scan.ndf under push/, and the
			// sdf files sit beside it.
			using (var z = ZipFile.OpenRead(Path.Combine(current, "scan.ndf")))
				Assert.Contains(z.Entries, e => e.FullName.StartsWith("push/") && e.FullName.EndsWith(".cdf"));
			Assert.NotEmpty(Directory.GetFiles(current, "*.sdf"));
		}

		[Fact]
		public void ACollectionCutShortByARestartRunsAgainFromItsState()
		{
			// The fixture set this command up before the service started; the test only waits for
			// it to end.
			var c = run.Backend.GetCommand(service.ResumedId);
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return Ended(c); }, 120, "not resumed");
			Assert.Equal("Done", c.Status);
			Assert.Contains("ndscan-" + c.Id + ".s3db", UploadEntries(c.Id));
			Assert.True(File.Exists(Path.Combine(run.Dir, "repository", "SiteR", "scans", "current", "scan.ndf")));
			// The state file must be gone within 30 seconds after the collection ends.
			InspectorRun.Assert(() => !File.Exists(Path.Combine(run.Dir, "state", "collection.txt")), 30, "state kept");
		}

		[Fact]
		public void ADetectorScanPastItsTimeoutIsEndedAsTimedOut()
		{
			var c = Collect("ndcscan", "-detector|-ipranges|127.0.0.0/16", "SiteT", null);
			Assert.Equal("Failed: Scan timed out.", c.Status);
			Assert.Contains("ndscan-" + c.Id + ".ndf", UploadEntries(c.Id));
			Assert.Contains("timeout period", File.ReadAllText(Path.Combine(run.Dir, "troubleshoot", "ndcscan-" + c.Id, "failed-results.txt")));
		}

		[Fact]
		public void AFailingCollectorEndsFailedWithTheFailedScanMessageAndATroubleshootingCopy()
		{
			// A site without its own SMTP server: the message goes through the backend's mail service.
			var c = Collect("ndcscan", "-ipranges|127.0.0.1|-dc|127.0.0.1:1|-credsuser|CORP\\scan|-credspwd|pw", "SiteC", SiteParams("UseCustomSmtp", "false"));
			// -dc points at port 1 on loopback, where the test expects no domain controller, so
			// the collector fails with that message.
			Assert.StartsWith("Failed: ", c.Status);
			Assert.Contains("Unable to access the Domain Controller", c.Status);
			AssertEvent(c.Id, "Scan Failed");
			var mail = MailWith("errors were encountered");
			// With UseCustomSmtp false the mail goes through the backend's mail service, still
			// from the site's SmtpAdminNoticeFrom address.
			Assert.Equal("service", mail.Via);
			Assert.Equal("nda@site.example", mail.From);
			Assert.Contains("Unable to access the Domain Controller", mail.Body);
			Assert.True(File.Exists(Path.Combine(run.Dir, "troubleshoot", "ndcscan-" + c.Id, "failed-results.txt")));
			// With statusUpdateSecs 1 the collector's changed status line is reported at once.
			lock (run.Backend.Lock) Assert.Contains(c.StatusHistory, s => s.StartsWith("Running. Active Directory: Failed") && s.Contains("(Elapsed 00:00:0"));
			// A failed collection is not saved as the site's current scan.
			Assert.False(File.Exists(Path.Combine(run.Dir, "repository", "SiteC", "scans", "current", "scan.ndf")));
		}

		[Fact]
		public void ACollectionThisApplianceHasNoCollectorForEndsFailedWithItsMessage()
		{
			// No collector for openvasscan is installed in this service.
			Assert.Equal("Failed: No collection for openvasscan on this appliance.", Collect("openvasscan", "", "SiteZ", null).Status);
		}

		[Fact]
		public void ACancelScanEndsTheRunningCollectionAsCanceled()
		{
			// The command is added directly rather than through Collect, so the test can cancel it
			// while it runs.
			int id = run.Backend.AddCommand(run.DeviceId, "ndcscan", new[] { new KeyValuePair<string, string>("Flags", "-ipranges|127.0.0.0/16") }, "SiteD", SiteParams());
			var c = run.Backend.GetCommand(id);
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return c.StatusHistory.Contains("Running"); }, 60, "not running");
			// The pause gives the collector time to get going before cancelscan is sent with the
			// command id.
			System.Threading.Thread.Sleep(5000);
			run.Run("cancelscan", "cancelid", id.ToString());
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return Ended(c); }, 60, "not ended");
			Assert.Equal("Canceled", c.Status);
			// The canceled run still uploads a zip that contains collectionWasCanceled.txt, and a
			// copy is kept in troubleshoot.
			Assert.Contains("collectionWasCanceled.txt", UploadEntries(id));
			Assert.True(File.Exists(Path.Combine(run.Dir, "troubleshoot", "ndcscan-" + id, "collectionWasCanceled.txt")));
			Assert.Contains("Scan was canceled.", MailWith("Scan was canceled.").Body);

			// The cancel flag is reset for the next collection.
			Assert.Equal("Done", Collect("ndcscan", "-ipranges|127.0.0.1", "SiteD", null).Status);
		}

		/// <summary>
		/// Base64 of a PlusAlerts document that applies ABDSScan, sent as the site's ALERTCONFIG
		/// parameter.
		/// </summary>
		static readonly string abdsPolicy = Convert.ToBase64String(Encoding.UTF8.GetBytes("<PlusAlerts><AppliedPoliciesEx><string>ABDSScan</string></AppliedPoliciesEx></PlusAlerts>"));

		[Fact]
		public void AbdsRunsOnItsDayAndItsResultsGoIntoTheScan()
		{
			// Registers ABDS site 31 for this device, and the backend serves the results stored
			// for scan id 4711.
			run.Backend.AddAbdsSite(run.DeviceId, 31);
			lock (run.Backend.Lock) run.Backend.AbdsResults["4711"] = "[{\"computer\":\"pc1\",\"finding\":\"none\"}]";
			var site = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("ALERTCONFIG", abdsPolicy) };
			// -abdsday is set to today's weekday name in lower case, so ABDS runs during this
			// collection.
			string day = "|-abdsday|" + DateTime.Now.DayOfWeek.ToString().ToLower();
			var c = Collect("ndcscan", "-ipranges|127.0.0.1" + day, "SiteE", site, 120, "ABDSScanId", "4711");
			Assert.Equal("Done", c.Status);
			string current = Path.Combine(run.Dir, "repository", "SiteE", "scans", "current");
			Assert.Contains("\"finding\":\"none\"", File.ReadAllText(Path.Combine(current, "abds-results.txt")));
			Assert.Contains("\"id\": 31", File.ReadAllText(Path.Combine(current, "abds-get-site.txt")));
			Assert.Contains("abds-results.txt", UploadEntries(c.Id));
			string ndp = File.ReadAllText(Path.Combine(run.Dir, "tmp", "ndc", "run.ndp"));
			// The settings file gains -abdssitekey with the key for site 31 on the following line.
			Assert.Contains("-abdssitekey" + Environment.NewLine + "abds-key-31", ndp);
		}

		[Fact]
		public void UnitrendsBackupsAndRestoresLandInTheWorkFolderAndAbdsWaitsForItsDay()
		{
			run.Backend.AddAbdsSite(run.DeviceId, 31);
			lock (run.Backend.Lock)
			{
				run.Backend.UnitrendsUsers["backupadmin"] = "s3cret";
				run.Backend.UnitrendsBackups.Add("{\"id\":1,\"client_name\":\"pc1\",\"status\":\"successful\"}");
				run.Backend.UnitrendsRestores.Add("{\"id\":9,\"client_name\":\"pc1\",\"status\":\"failed\"}");
			}
			string host = "127.0.0.1:" + run.Backend.Port;
			// The flag has the form user@host=encrypted password and points at the backend's own
			// port.
			string flag = "backupadmin@" + host + "=" + global::Utility.EncryptionUtil.Encrypt("s3cret");
			// Tomorrow's weekday, so ABDS must not run in this collection.
			string otherDay = DateTime.Now.AddDays(1).DayOfWeek.ToString().ToLower();
			var site = new[] { new KeyValuePair<string, string>("ALERTCONFIG", abdsPolicy) }.ToList();
			var c = Collect("ndcscan", "-ipranges|127.0.0.1|-abdsday|" + otherDay + "|-unitrends|" + flag, "SiteF", site);
			Assert.Equal("Done", c.Status);
			string work = Path.Combine(run.Dir, "tmp", "ndc");
			// The backup and restore lists are written into the work folder as HOST-backups and
			// HOST-restores files.
			Assert.Contains("\"client_name\": \"pc1\"", File.ReadAllText(Path.Combine(work, host + "-backups.unitrends")));
			Assert.Contains("\"status\": \"failed\"", File.ReadAllText(Path.Combine(work, host + "-restores.unitrends")));
			// The site has the ABDS policy, is not licensed for it and it is not its day: no ABDS run.
			Assert.False(File.Exists(Path.Combine(work, "abds-get-site.txt")));
			Assert.DoesNotContain("-abdssitekey", File.ReadAllText(Path.Combine(work, "run.ndp")));
		}
	}

	/// <summary>
	/// The Network Glue Collector's and the RFTDC collections: each mode in a service of its own, with 007's build as
	/// its collector (as the README says).
	/// </summary>
	public class CollectorModeTests
	{
		/// <summary>
		/// Installs the build as COLLECTOR.exe, starts the service, queues one ndcscan for SiteK
		/// and waits up to 120 seconds. The collection runner log must then show the collector's
		/// name in upper case followed by finished.
		/// </summary>
		static QueuedCommand NdcScan(InspectorRun run, string collector, string flags)
		{
			CollectingService.InstallNdc(run.Dir, collector);
			run.Start();
			int id = run.Backend.AddCommand(run.DeviceId, "ndcscan", new[] { new KeyValuePair<string, string>("Flags", flags) }, "SiteK");
			var c = run.Backend.GetCommand(id);
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return c.Status == "Done" || c.Status.StartsWith("Failed"); }, 120, "ndcscan did not end");
			Assert.Contains(collector.ToUpper() + " finished.", File.ReadAllText(run.File_("log/collectionrunner.dbg")));
			return c;
		}

		[Fact]
		public void TheNetworkGlueCollectorRunsKprobeAndUploadsItsResult()
		{
			// The forNetworkGlueCollector setting makes the service run ndcscan with the kprobe
			// collector.
			using (var run = new InspectorRun(new Dictionary<string, string>() { { "forNetworkGlueCollector", "true" } }))
			{
				var c = NdcScan(run, "kprobe", "-ipranges|127.0.0.1-127.0.0.2");
				Assert.Equal("Done", c.Status);
				using (var z = new ZipArchive(new MemoryStream(run.Backend.Uploads[c.Id.ToString()])))
					Assert.Contains(z.Entries, e => e.FullName == "ndscan-" + c.Id + ".s3db");
			}
		}

		[Fact]
		public void TheRftdcSwitchRunsRftdcForTheSitesScan()
		{
			using (var run = new InspectorRun())
			{
				// The switch under its literal name (this Mono would take its backslashes for folders).
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("touch", "'" + global::NetworkDetectiveInspector.Version.rftdcFile + "'") { WorkingDirectory = run.Dir, UseShellExecute = false }).WaitForExit();
				// With the switch file present, ndcscan runs the rftdc collector, and the result
				// is saved as the site's current scan.
				var c = NdcScan(run, "rftdc", "-ipranges|127.0.0.1");
				Assert.Equal("Done", c.Status);
				Assert.True(File.Exists(Path.Combine(run.Dir, "repository", "SiteK", "scans", "current", "scan.ndf")));
			}
		}
	}
}
