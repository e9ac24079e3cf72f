/*
 * Runs each command of the command runner against a live service and checks its answers and side
 * effects. CommandService installs tool scripts, creates a PostgreSQL login role and starts one
 * service that xUnit shares across the CommandTests class. Each test queues commands at the
 * in-process backend and polls until every command has a status entry. Because the service is
 * shared, tests that write repository files first switch the site field so their files land in a
 * folder of their own. DiscoveryAgentCommandTests starts a separate service configured as a
 * discovery agent, and FlagParserTests calls the JSON flag parser directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Backend;
using global::NetworkDetectiveHelper.Util.Appliance;
using global::NetworkDetectiveInspector.Threads.CommandRunner.Commands.Flags;
using Newtonsoft.Json.Linq;
using Security.Tests.DataCollectorGuiV2;
using Xunit;

namespace Security.Tests.NetworkDetectiveInspector
{
	/// <summary>
	/// One service for the command tests: the stand-ins of stubs/Tools installed in its folder, its
	/// updater folder beside it, and a PostgreSQL login for the SQL collector's test.
	/// </summary>
	public sealed class CommandService : IDisposable
	{
		/// <summary>
		/// Created before the constructor body runs, so Run.Dir already exists when the updater
		/// path is derived from it.
		/// </summary>
		public readonly InspectorRun Run = new InspectorRun();
		public readonly string Updater;

		public CommandService()
		{
			// The install folder ends in app, so for temp/nda-x/app the updater folder is
			// temp/nda-x/updater; InspectorRun.Dispose deletes that parent folder, which removes
			// both.
			Updater = Path.Combine(Path.GetDirectoryName(Run.Dir), "updater");
			Directory.CreateDirectory(Updater);
			// Runs install.sh from the folder found by Root(), passing the install folder as its
			// argument.
			Sh(Path.Combine(Root(), "stubs", "Tools", "install.sh") + " '" + Run.Dir + "'");
			string sql = Path.Combine(Path.GetDirectoryName(Run.Dir), "role.sql");
			// The DO block swallows duplicate_object, so creating the fixture again against a
			// database that already has the role does not fail; keeping the SQL in a file also
			// keeps its $$ quoting away from the shell.
			File.WriteAllText(sql, "DO $$BEGIN CREATE ROLE nda_wizard LOGIN PASSWORD 'Wizard-1'; EXCEPTION WHEN duplicate_object THEN NULL; END$$;");
			// Runs the script through psql as the postgres system user.
			Sh("su postgres -c \"psql -q -f '" + sql + "'\"");
			CollectingService.InstallNdc(Run.Dir);
			// Started last, after the tools, role and collector files are in place; Start blocks
			// until the console banner appears.
			Run.Start();
		}

		public static string Root()
		{
			// Walks up from the test binaries' folder to the first ancestor holding stubs/Tools;
			// if no ancestor has it, GetDirectoryName eventually yields null and Path.Combine
			// throws.
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "stubs", "Tools"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}

		public static int Sh(string command)
		{
			// The whole command is wrapped in double quotes as the single -c argument; embedded
			// double quotes are escaped so they do not end it, and each $ gets a backslash so sh
			// does not expand it. Output is not redirected.
			var p = Process.Start(new ProcessStartInfo("sh", "-c \"" + command.Replace("\"", "\\\"").Replace("$", "\\$") + "\"") { UseShellExecute = false });
			// Waits with no timeout; callers compare the exit code with 0.
			p.WaitForExit();
			return p.ExitCode;
		}

		public void Dispose()
		{
			Run.Dispose();
		}
	}

	/// <summary>Each command of the command runner, queued at the stand-in backend and answered by the running service.</summary>
	public class CommandTests : IClassFixture<CommandService>, IClassFixture<Slapd>
	{
		readonly InspectorRun run;
		readonly CommandService service;
		readonly Slapd slapd;

		/// <summary>
		/// xUnit passes the shared fixtures in; the service's InspectorRun is kept for the helpers.
		/// </summary>
		public CommandTests(CommandService service, Slapd slapd)
		{
			this.service = service;
			this.slapd = slapd;
			run = service.Run;
		}

		/// <summary>The site of the test's commands.</summary>
		string site = "SiteA";

		/// <summary>Queues the command for the test's site, with the file the backend hands out for it, and waits for its answer.</summary>
		QueuedCommand Command(string opcode, byte[] file, params string[] nameValues)
		{
			var p = new List<KeyValuePair<string, string>>();
			// Pairs the flat name/value list; an odd trailing name is dropped. SiteName defaults
			// to the current site unless the caller passes one, as the setsiteconfig test does
			// with "..".
			for (int i = 0; i + 1 < nameValues.Length; i += 2) p.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
			if (!p.Any(kv => kv.Key == "SiteName")) p.Add(new KeyValuePair<string, string>("SiteName", site));
			int id;
			// The command and its file are added together under the backend's lock, so code that
			// also takes the lock sees both or neither.
			lock (run.Backend.Lock)
			{
				id = run.Backend.AddCommand(run.DeviceId, opcode, p);
				// The file is keyed by the command id as text, e.g. id 5 becomes "5".
				if (file != null) run.Backend.ScanFiles[id.ToString()] = file;
			}
			var c = run.Backend.GetCommand(id);
			// Polls every 200 ms for up to 60 s and throws TimeoutException naming the opcode; the
			// poll reads c itself, so c has to be the object the backend updates.
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return c.StatusHistory.Count > 0; }, 60, opcode + " was not answered");
			return c;
		}

		string Site(params string[] parts)
		{
			// Builds Dir/repository/<site>/<parts> and creates its parent folders; with site
			// Scans, Site("scans", "current", "net.ndf") gives
			// Dir/repository/Scans/scans/current/net.ndf.
			string path = Path.Combine(new[] { run.Dir, "repository", site }.Concat(parts).ToArray());
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}

		static byte[] ZipOf(params string[] nameTexts)
		{
			var ms = new MemoryStream();
			// leaveOpen is true so the MemoryStream stays readable after the archive is disposed,
			// which is when the zip's central directory is written.
			using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true))
				for (int i = 0; i + 1 < nameTexts.Length; i += 2)
					using (var w = new StreamWriter(z.CreateEntry(nameTexts[i]).Open())) w.Write(nameTexts[i + 1]);
			return ms.ToArray();
		}

		static List<string> Entries(byte[] zip)
		{
			// Names are sorted so tests can compare against a fixed array.
			using (var z = new ZipArchive(new MemoryStream(zip))) return z.Entries.Select(e => e.FullName).OrderBy(n => n).ToList();
		}

		byte[] Uploaded(int id)
		{
			// Throws KeyNotFoundException if nothing was uploaded for the id.
			lock (run.Backend.Lock) return run.Backend.Uploads[id.ToString()];
		}

		[Fact]
		public void SqlWizardSettingsAnswerWithTheCollectorsConnectionTest()
		{
			// Flags are pipe-separated name|value pairs; the first uses the role CommandService
			// created, the second a wrong password, whose failure message must name the user.
			var ok = Command("sqlwizardsettings", null, "Flags", "-server|127.0.0.1|-port|5432|-user|nda_wizard|-pwd|Wizard-1");
			Assert.StartsWith("SUCCESS", ok.Result);
			var bad = Command("sqlwizardsettings", null, "Flags", "-server|127.0.0.1|-port|5432|-user|nda_wizard|-pwd|wrong");
			Assert.StartsWith("FAILED", bad.Result);
			Assert.Contains("nda_wizard", bad.Result);
		}

		[Fact]
		public void NdcWizardSettingsAnswerWithTheCollectorsCredentialTest()
		{
			// Mono parses a started program's argument string like a shell, so the user's backslash is doubled here.
			var ok = Command("ndcwizardsettings", null, "Flags", "-dc|" + slapd.dc + "|-credsuser|example.test\\\\Administrator|-credspwd|Passw0rd!");
			Assert.True(ok.Result.StartsWith("SUCCESS: example.test"), ok.Result);
			var bad = Command("ndcwizardsettings", null, "Flags", "-dc|" + slapd.dc + "|-credsuser|example.test\\\\Administrator|-credspwd|wrong");
			Assert.StartsWith("FAILED", bad.Result);
		}

		[Fact]
		public void UpdateAndAutoUpdateRequestsReachTheUpdater()
		{
			// Each request leaves a file in the updater folder; an Enabled value other than true
			// or false gets an error result instead.
			Assert.Equal("Update requested.", Command("updateappliance", null).Result);
			Assert.Equal("NetworkDetectiveInspector", File.ReadAllText(Path.Combine(service.Updater, "updatenda.txt")));
			Assert.Equal("Automatic updates disabled.", Command("setautoupdate", null, "Enabled", "False").Result);
			Assert.Equal("false", File.ReadAllText(Path.Combine(service.Updater, "autoupdate.txt")));
			Assert.Equal("Error: Parameter enabled must be true or false.", Command("setautoupdate", null, "Enabled", "later").Result);
		}

		[Fact]
		public void MaintenanceRestartAsksTheUpdaterAndRebootIsTried()
		{
			// The unknown action is checked before any restart is asked for, so a restart file
			// here could only come from the refused action.
			Assert.Equal("Error: Unknown maintenance action: halt", Command("maintenance", null, "Action", "halt").Result);
			Assert.False(File.Exists(Path.Combine(service.Updater, "restartnda.txt")));
			Assert.Equal("Service restart requested.", Command("maintenance", null, "Action", "restart").Result);
			// The answer can come before the request file is written, so the file is polled for up
			// to 10 s.
			InspectorRun.Assert(() => File.Exists(Path.Combine(service.Updater, "restartnda.txt")), 10, "no restart request");
			var c = Command("maintenance", null, "Action", "reboot");
			Assert.Equal("Reboot requested.", c.Result);
			// Windows' ShutDown is not on this machine: the worker's try to start it ends in its log.
			InspectorRun.Assert(() => Directory.GetFiles(run.File_("log"), "commandrunnerworker-*.dbg").Any(f => File.ReadAllText(f).Contains("Asked to be reboot...")), 10, "reboot not tried");
		}

		[Fact]
		public void SetSiteConfigWritesTheSitesConfigWhereTheReporterReadsIt()
		{
			// The XML travels as the command's file and is saved verbatim as site.cfg in the site
			// folder.
			var c = Command("setsiteconfig", Encoding.UTF8.GetBytes("<SiteConfig><Name>SiteA</Name></SiteConfig>"));
			Assert.Equal("Site configuration saved.", c.Result);
			Assert.Equal("<SiteConfig><Name>SiteA</Name></SiteConfig>", File.ReadAllText(Site("site.cfg")));
			// A site name of .. would resolve to the repository folder's parent; the service
			// answers with an error instead.
			Assert.Equal("Error: Invalid site name: ..", Command("setsiteconfig", new byte[] { 1 }, "SiteName", "..").Result);
		}

		[Fact]
		public void FinishedScansAreListedAndOneIsUploaded()
		{
			// A site of its own keeps this test's scans apart from those of other tests sharing
			// the service.
			site = "Scans";
			File.WriteAllText(Site("scans", "current", "net.ndf"), "ndf data");
			File.WriteAllText(Site("scans", "current", "pc.cdf"), "cdf");
			File.WriteAllText(Site("scans", "current", "notes.txt"), "not a scan");
			var list = Command("listfinishedscans", null);
			// Each line holds the name, a tab and the size, possibly followed by more fields; only
			// the first two are compared. net.ndf is 8 bytes ("ndf data") and pc.cdf 3, and
			// notes.txt is not listed.
			Assert.Equal(new[] { "net.ndf\t8", "pc.cdf\t3" }, list.Result.Split('\n').Select(l => string.Join("\t", l.Split('\t').Take(2))).ToArray());
			var get = Command("getfinishedscan", null, "FileName", "net.ndf");
			Assert.Equal("Uploaded net.ndf (8 bytes).", get.Result);
			// The upload is keyed by the command id, like the command's file in Command.
			Assert.Equal("ndf data", Encoding.UTF8.GetString(Uploaded(get.Id)));
			Assert.Equal("Error: No such finished scan: gone.ndf", Command("getfinishedscan", null, "FileName", "gone.ndf").Result);
		}

		[Fact]
		public void ReportSetsAreListedAndOneIsUploadedWithItsReportFilesOnly()
		{
			site = "Reports";
			File.WriteAllText(Site("reports", "Assessment-20260101-7-Reports", "Risk Report.docx"), "docx");
			File.WriteAllText(Site("reports", "Assessment-20260101-7-Reports", "log.txt"), "log");
			File.WriteAllText(Site("reports", "Assessment-20260102-8-Reports", "Data.xlsx"), "xlsx");
			var list = Command("listreports", null);
			// Each report folder is followed by its report files indented two spaces with their
			// sizes; log.txt is left out, and carriage returns are stripped so either line ending
			// passes.
			Assert.Equal("Assessment-20260101-7-Reports\n  Risk Report.docx\t4\nAssessment-20260102-8-Reports\n  Data.xlsx\t4", list.Result.Replace("\r", ""));
			var get = Command("getreports", null, "ReportFolder", "Assessment-20260101-7-Reports");
			Assert.Equal(new[] { "Risk Report.docx" }, Entries(Uploaded(get.Id)));
		}

		[Fact]
		public void AllScansAndFormsAreUploadedInOneZip()
		{
			site = "All";
			File.WriteAllText(Site("scans", "current", "all.sdf"), "sdf");
			File.WriteAllText(Site("forms", "survey.xml"), "<form/>");
			var c = Command("getallscansandforms", null);
			Assert.StartsWith("Uploaded", c.Result);
			// Entry paths are relative to the site folder but drop current: scans/current/all.sdf
			// appears as scans/all.sdf.
			var entries = Entries(Uploaded(c.Id));
			Assert.Contains("scans/all.sdf", entries);
			Assert.Contains("forms/survey.xml", entries);
		}

		[Fact]
		public void ExternalScansAreFetchedFromTheZoneAndAwsServicesIntoTheSite()
		{
			site = "External";
			// The backend serves the zone scan as a zip and the aws scan as two files, each keyed
			// by external id.
			lock (run.Backend.Lock)
			{
				run.Backend.ZoneScanFiles["z-1"] = ZipOf("zone.ndf", "zone scan");
				run.Backend.AwsScanFiles["g-1"] = new[] { Encoding.UTF8.GetBytes("aws one"), Encoding.UTF8.GetBytes("aws two") };
			}
			var zone = Command("retrieveexternalscan", null, "ExternalScanId", "z-1", "Source", "zone");
			// A fetched scan leaves the command at Requested, and zone.ndf is unpacked from the
			// zip into scans/current.
			Assert.Equal("Requested", zone.Status);
			Assert.Equal("zone scan", File.ReadAllText(Site("scans", "current", "zone.ndf")));
			var aws = Command("retrieveexternalscan", null, "ExternalScanId", "g-1", "Source", "aws");
			Assert.Equal("Requested", aws.Status);
			// Fetched files are named <id>-<n>.aws counting from 1, so the second file becomes
			// g-1-2.aws.
			Assert.Equal("aws two", File.ReadAllText(Site("scans", "current", "g-1-2.aws")));
			var missing = Command("retrieveexternalscan", null, "ExternalScanId", "z-404", "Source", "zone");
			// An unknown id ends the command as Done, with the id named in its result.
			Assert.Equal("Done", missing.Status);
			Assert.Contains("z-404", missing.Result);
		}

		[Fact]
		public void GetNotificationsReturnsTheSitesStoredAdminMessages()
		{
			var info = new AdminMessageMetaInfo() { MessageAlert = AdminMessageAlerts.ScanFailed, Recipients = "admin@example.test", Subject = "Scan failed", TimeSent = DateTime.UtcNow, SentError = "" };
			// The meta file is written with AdminMessageMetaInfo's own serializer; the folder name
			// 42 becomes the notification id.
			File.WriteAllBytes(Site("admin-msgs", "42", "AdminMessage.meta"), AdminMessageMetaInfo.MetaInfoToBytes(info));
			File.WriteAllText(Site("admin-msgs", "42", "AdminMessage.txt"), "Site: SiteA");
			var c = Command("getnotifications", null);
			// Single requires exactly one message for the default site.
			var n = (JObject)JArray.Parse(c.Result).Single();
			Assert.Equal("42", (string)n["id"]);
			// The alert is returned as display text: ScanFailed becomes "Scan Failed".
			Assert.Equal("Scan Failed", (string)n["alert"]);
			Assert.Equal("Scan failed", (string)n["subject"]);
			Assert.Equal("Site: SiteA", (string)n["message"]);
		}

		[Fact]
		public void FileToInspectorRoutesEachFileByItsName()
		{
			site = "Files";
			// reportschedule.config is queued for the reporter as tmp/reporter/queue/<id>.config,
			// with task parameters written ahead of the received XML, which ends the file.
			var report = Command("filetoinspector", Encoding.UTF8.GetBytes("<ScheduledReport><SiteName>SiteA</SiteName></ScheduledReport>"), "FileName", "reportschedule.config");
			Assert.Equal("Requested", report.Result);
			string queued = File.ReadAllText(run.File_("tmp/reporter/queue/" + report.Id + ".config"));
			Assert.Contains("<TaskCmdParams>", queued);
			Assert.Contains("<filename>reportschedule.config</filename>", queued);
			Assert.EndsWith("</ScheduledReport>", queued);

			// alert.config goes to the alerter's queue with site parameters added.
			var alert = Command("filetoinspector", Encoding.UTF8.GetBytes("<PlusAlerts></PlusAlerts>"), "FileName", "alert.config");
			Assert.Equal("Requested", alert.Result);
			Assert.Contains("<TaskSiteParams>", File.ReadAllText(run.File_("tmp/alerter/queue/" + alert.Id + ".config")));

			// assessmentfiles.zip is unpacked into scans/current and the command gets no result.
			var assessment = Command("filetoinspector", ZipOf("a.ndf", "assessment"), "FileName", "assessmentfiles.zip");
			Assert.Null(assessment.Result);
			Assert.Equal("assessment", File.ReadAllText(Site("scans", "current", "a.ndf")));

			Assert.Equal("Not sure what the file is related to.", Command("filetoinspector", new byte[] { 1 }, "FileName", "other.bin").Result);
		}

		string Flags(string plain)
		{
			// usertask takes its Flags encrypted; this helper encrypts the plain text with
			// EncryptionUtil.
			return global::Utility.EncryptionUtil.Encrypt(plain);
		}

		bool Binds(string user, string pwd)
		{
			// Checks a password with a simple bind as cn=<user> under cn=Users; exit code 0 means
			// the bind succeeded, and output is discarded.
			return CommandService.Sh("ldapwhoami -x -H ldap://" + slapd.dc + " -D cn=" + user + ",cn=Users,dc=example,dc=test -w '" + pwd + "' >/dev/null 2>&1") == 0;
		}

		[Fact]
		public void UserTaskChecksSetsAndChangesPasswordsAtTheDomainControllerAndCallsBack()
		{
			// slapd.dc is host:port; only the port is kept and the add goes to 127.0.0.1.
			string port = slapd.dc.Split(':')[1];
			// Adds user carol with a starting password through the directory's manager account;
			// printf turns each \n into an LDIF line break.
			Assert.Equal(0, CommandService.Sh("printf 'dn: cn=carol,cn=Users,dc=example,dc=test\\nobjectClass: inetOrgPerson\\ncn: carol\\nsn: carol\\nuserPassword: Old-pass1\\n' | ldapadd -x -H ldap://127.0.0.1:" + port + " -D cn=Manager,dc=example,dc=test -w seed-only"));

			// Legacy format: entries separated by '|'.
			var info = Command("usertask", null, "Flags", Flags("-task getinfo -user example.test\\carol -userpwd Old-pass1 -uid 1 -dc " + slapd.dc + "|-task getinfo -user example.test\\carol -userpwd bad -uid 2 -dc " + slapd.dc));
			Assert.Contains("\"data\"", info.Result);
			// The result is the JSON document followed by callback text, so it is cut after the
			// last closing brace before parsing.
			var data = (JArray)JObject.Parse(info.Result.Substring(0, info.Result.LastIndexOf('}') + 1))["data"];
			Assert.True((string)data[0]["attributes"]["ad_response_status"] == "Successful", info.Result);
			Assert.Equal("Failed", (string)data[1]["attributes"]["ad_response_status"]);
			Assert.Equal("Invalid credentials.", (string)data[1]["attributes"]["error_message"]);
			Assert.EndsWith("Callback successful", info.Result);

			// JSON format: the administrator sets the password, then the user changes it.
			var set = Command("usertask", null, "Flags", Flags("-json [{\"task\":\"setpwd\",\"user\":\"example.test\\\\carol\",\"adminuser\":\"example.test\\\\Administrator\",\"adminpwd\":\"Passw0rd!\",\"uid\":\"3\",\"dc\":\"" + slapd.dc + "\",\"newpwd\":\"Set-pass2\"}]"));
			Assert.True(set.Result.Contains("\"Successful\""), set.Result);
			Assert.True(Binds("carol", "Set-pass2"));
			// A single object is accepted as well as an array; without adminuser the user's own
			// current password is used, and afterwards the previous password no longer binds.
			var change = Command("usertask", null, "Flags", Flags("-json {\"task\":\"setpwd\",\"user\":\"example.test\\\\carol\",\"userpwd\":\"Set-pass2\",\"uid\":\"4\",\"dc\":\"" + slapd.dc + "\",\"newpwd\":\"Chg-pass3\"}"));
			Assert.True(change.Result.Contains("\"Successful\""), change.Result);
			Assert.True(Binds("carol", "Chg-pass3"));
			Assert.False(Binds("carol", "Set-pass2"));

			lock (run.Backend.Lock)
			{
				// Callbacks carry job_id equal to the command id; Single requires exactly one for
				// the change command.
				var posted = run.Backend.UserTaskCallbacks.Select(JObject.Parse).Single(j => (int)j["job_id"] == change.Id);
				Assert.Equal(run.DeviceId, (string)posted["agent_id"]);
				Assert.Contains("Successful", (string)posted["result"]);
			}
		}
	}

	/// <summary>A device type that does not take a command says so; deprovision ends the service.</summary>
	public class DiscoveryAgentCommandTests
	{
		[Fact]
		public void ADiscoveryAgentRefusesRepositoryCommandsAndDeprovisionEndsTheService()
		{
			// A service of its own rather than the shared fixture, because deprovision ends it;
			// forDiscoveryAgent overrides the config value.
			using (var run = new InspectorRun(new Dictionary<string, string>() { { "forDiscoveryAgent", "true" } }))
			{
				run.Start();
				Assert.Equal("This device type does not support file to inspector.", run.Run("filetoinspector", "FileName", "alert.config").Result);
				Assert.Equal("This device type does not support retrieve external scan.", run.Run("retrieveexternalscan", "ExternalScanId", "x").Result);
				Assert.Equal("This device type does not support get notifications.", run.Run("getnotifications").Result);
				Assert.Equal("Deprovision requested.", run.Run("maintenance", "Action", "deprovision").Result);
				// The service has to exit by itself within 20 s, and its output must not contain
				// the stopped line.
				Assert.True(run.WaitForExit(20000));
				Assert.DoesNotContain("NetworkDetectiveInspector stopped.", run.Output);
			}
		}
	}

	public class FlagParserTests
	{
		[Fact]
		public void JsonFlagsBecomeTheLegacyEntries()
		{
			var parser = new JsonParser();
			// Each JSON object becomes one legacy entry of -key value pairs in property order; the
			// doubled backslash becomes one, and a null value leaves an empty value after its
			// flag.
			var requests = parser.ParseFlags("-json [{\"task\":\"getinfo\",\"user\":\"dom\\\\u\",\"uid\":7},{\"task\":\"setpwd\",\"newpwd\":null}]");
			Assert.Equal(new[] { "-task getinfo -user dom\\u -uid 7", "-task setpwd -newpwd " }, parser.DictsToString(requests).ToArray());
			// Leading space before -json is allowed, and a key already starting with - gets no
			// second one.
			Assert.Equal("-task getinfo", parser.DictsToString(parser.ParseFlags(" -json {\"-task\":\"getinfo\"}")).Single());
		}
	}
}
