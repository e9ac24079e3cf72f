/*
 * Runs the collection runner end to end. A class fixture starts one service with collectors, a
 * database login and a published SmClient package. Each test queues a collection command at the
 * backend, waits for its final status, and reads the uploaded zip and the audit issues. The tests
 * cover the SQL scan with good and bad passwords and its cancellation, push and remote-collector
 * scans against one answering and one silent computer, the SmClient update guarded by an HMAC, and
 * how the push scan reads its dispatcher's status, the last without the service.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Backend;
using Xunit;

namespace Security.Tests.NetworkDetectiveInspector
{
	/// <summary>
	/// One service with its collectors installed as the README says (stubs/Tools, 007 as collectors/ndc/nddc.exe and
	/// nacmdline.exe), a discovery agent (for SmClient), a PostgreSQL login for the SQL scan and SmClient 2.0 published.
	/// </summary>
	public sealed class ScanCollectingService : IDisposable
	{
		public readonly InspectorRun Run = new InspectorRun(new Dictionary<string, string>() { { "statusUpdateSecs", "1" }, { "forDiscoveryAgent", "true" } });

		public ScanCollectingService()
		{
			// Five levels up from the test binaries is taken as the folder that holds stubs.
			string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
			Sh("bash", "\"" + Path.Combine(root, "stubs/Tools/install.sh") + "\" \"" + Run.Dir + "\"");
			CollectingService.InstallNdc(Run.Dir);
			// CREATE fails when the role already exists and ALTER resets its password, and Sh
			// ignores exit codes, so together they leave the login with the expected password
			// either way.
			Sh("su", "postgres -c \"psql -qc \\\"CREATE ROLE nda_scan LOGIN PASSWORD 'Scan-1'\\\"\"");
			Sh("su", "postgres -c \"psql -qc \\\"ALTER ROLE nda_scan LOGIN PASSWORD 'Scan-1'\\\"\"");
			Run.Backend.PublishSmClient("2.0");
			// The feed is a key, a base URL and a feed id; the rdc test expects them as ApiKey and
			// a Url with the feed id appended.
			Run.Backend.SmClientFeeds["production"] = new[] { "key-1", "http://127.0.0.1:9/feeds", "feed-7" };
			Run.Start();
		}

		static void Sh(string exe, string args)
		{
			// Standard output is read to the end before waiting, and the exit code is not checked.
			var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
			p.StandardOutput.ReadToEnd();
			p.WaitForExit();
		}

		public void Dispose()
		{
			Run.Dispose();
		}
	}

	/// <summary>The SQL, push, dispatcher and remote-collector collections, run by the collection runner.</summary>
	public class ScanCollectionTests : IClassFixture<ScanCollectingService>
	{
		readonly InspectorRun run;

		public ScanCollectionTests(ScanCollectingService service)
		{
			run = service.Run;
		}

		/// <summary>Queues a collection and waits for its final status.</summary>
		QueuedCommand Collect(string opcode, params string[] nameValues)
		{
			var p = new List<KeyValuePair<string, string>>();
			// Pairs the arguments as name then value, and an odd last one is ignored.
			for (int i = 0; i + 1 < nameValues.Length; i += 2) p.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
			var c = run.Backend.GetCommand(run.Backend.AddCommand(run.DeviceId, opcode, p, "site1"));
			// Done, any status starting with Failed, and Canceled all count as final.
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return c.Status == "Done" || c.Status.StartsWith("Failed") || c.Status == "Canceled"; }, 180, opcode + " did not end");
			return c;
		}

		Dictionary<string, string> Upload(int id)
		{
			byte[] zip;
			lock (run.Backend.Lock) zip = run.Backend.Uploads[id.ToString()];
			// Entries with an empty Name are folder entries and are skipped; backslashes become
			// slashes so that keys read the same whatever separator the zip used.
			using (var z = new ZipArchive(new MemoryStream(zip)))
				return z.Entries.Where(e => e.Name != "").ToDictionary(e => e.FullName.Replace('\\', '/'), e => new StreamReader(e.Open()).ReadToEnd());
		}

		string Issues(int id)
		{
			using (var c = new SQLiteConnection("Data Source=" + run.File_("audit.s3db")))
			{
				c.Open();
				// Joins every issue for the request as category: notes, one per line. group_concat
				// gives NULL when there is none, which arrives as DBNull, and the as-cast turns
				// that into an empty string.
				var cmd = new SQLiteCommand("select group_concat(category || ': ' || notes, '\n') from issues where req_id = @id", c);
				cmd.Parameters.AddWithValue("@id", id.ToString());
				return cmd.ExecuteScalar() as string ?? "";
			}
		}

		[Fact]
		public void SqlScanCollectsTheDatabaseServerIntoTheUploadedResult()
		{
			// Flags are the collector's arguments separated by pipes.
			var c = Collect("sqlscan", "Flags", "-server|127.0.0.1|-port|5432|-user|nda_scan|-pwd|Scan-1");
			Assert.Equal("Done", c.Status);
			var files = Upload(c.Id);
			Assert.StartsWith("SUCCESS", files["connectionresult.txt"]);
			Assert.Contains("sqlscan-" + c.Id + ".ddf", files.Keys);
			// The settings passed to the collector contain -auth although the flags do not.
			Assert.Contains("-auth", files["run.settings"]);
			Assert.Equal("", Issues(c.Id));
		}

		[Fact]
		public void SqlScanWithAWrongPasswordEndsAsAnAuditIssue()
		{
			var c = Collect("sqlscan", "Flags", "-server|127.0.0.1|-port|5432|-user|nda_scan|-pwd|wrong");
			Assert.StartsWith("FAILED", Upload(c.Id)["connectionresult.txt"]);
			Assert.Contains("sqlscan: 127.0.0.1:5432 as nda_scan", Issues(c.Id));
			Assert.Contains("password", Issues(c.Id));
		}

		[Fact]
		public void CancelScanEndsTheRunningSqlCollector()
		{
			// A server that accepts and never answers keeps ssdc connecting until it is ended.
			var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			silent.Start();
			int port = ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
			try
			{
				var c = run.Backend.GetCommand(run.Backend.AddCommand(run.DeviceId, "sqlscan", new[] { new KeyValuePair<string, string>("Flags", "-server|127.0.0.1|-port|" + port + "|-user|nda_scan|-pwd|x") }, "site1"));
				// Cancel is sent only once the collector is seen running, from a status line
				// starting with running (Elapsed.
				InspectorRun.Assert(() => { lock (run.Backend.Lock) return c.StatusHistory.Any(s => s.StartsWith("running (Elapsed")); }, 60, "not running");
				var watch = Stopwatch.StartNew();
				run.Run("cancelscan", "cancelid", c.Id.ToString());
				InspectorRun.Assert(() => { lock (run.Backend.Lock) return c.Status == "Canceled"; }, 30, "not canceled");
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "ssdc was not ended");
			}
			finally
			{
				silent.Stop();
			}
		}

		[Fact]
		public void PushScanCollectsTheAnsweringComputerAndCountsTheOther()
		{
			// The file is deleted right after the run so that later tests do not see it.
			File.WriteAllText(run.File_("push-timeout.txt"), "500");
			var c = Collect("pushscan", "Flags", "-computers|127.0.0.1,192.0.2.1|-credsuser|scan|-credsepwd|c2VjcmV0|-security|-gdprquick");
			File.Delete(run.File_("push-timeout.txt"));
			Assert.Equal("Done", c.Status);
			var files = Upload(c.Id);
			// One of the two computers answers, so the summary counts one success and one failure.
			Assert.Contains("Success: 1\nFailed: 1", files["statusSummary.txt"]);
			// Exactly one zip of collected data comes back.
			Assert.Single(files.Keys, f => f.EndsWith(".zip"));
			// The remote collector gets the translated flags, and each computer the clamped timeout (at most 160 minutes).
			Assert.Contains("exeArgs=-security -pii -pushtool", files["settings.txt"]);
			Assert.Contains("computertimeoutmins=160", files["settings.txt"]);
		}

		[Fact]
		public void PushScanOfComputersThatDoNotAnswerFails()
		{
			var c = Collect("pushscan", "Flags", "-computers|192.0.2.1,192.0.2.2");
			Assert.Equal("Failed: Unable to scan any remote computers", c.Status);
			Assert.Contains("Success: 0", Upload(c.Id)["statusSummary.txt"]);
		}

		[Theory]
		[InlineData("pushcdf", ".cdf")]
		[InlineData("pushsdf", ".ldf")]
		[InlineData("pushldf", ".ldf")]
		[InlineData("pushhdf", ".hdf")]
		[InlineData("pushhdfdeep", ".hdf")]
		[InlineData("pushpciquick", ".pci")]
		[InlineData("pushpcideep", ".pcd")]
		public void NdPushBringsBackTheCollectorsFilesOfTheAnsweringComputer(string type, string ext)
		{
			// Each push type brings back its own extension: pushsdf yields .ldf like pushldf, and
			// both hdf variants yield .hdf.
			var c = Collect("ndpush", "type", type, "Flags", "-computers|127.0.0.1,192.0.2.1|-logins");
			Assert.Equal("Done", c.Status);
			var files = Upload(c.Id);
			Assert.Contains("Success: 1\nFailed: 1", files["statusSummary.txt"]);
			Assert.Contains(files.Keys, f => f.EndsWith(ext));
			// id.txt carries the command id.
			Assert.Equal(c.Id.ToString(), files["id.txt"]);
		}

		[Fact]
		public void RdcScanRunsTheCollectorAndUpdatesSmClientOnlyWithAMatchingHmac()
		{
			// With 0 in this file, the log shows a one-hour timeout for the run.
			File.WriteAllText(run.File_("rdc-local-timeout.txt"), "0");
			var c = Collect("rdcscan", "Flags", "-nondf|-smclient");
			Assert.Equal("Done", c.Status);
			Assert.Contains(Upload(c.Id).Keys, f => f.EndsWith(".cdf"));
			string version = Path.Combine(run.Dir, "collectors", "smclient", "version.txt");
			Assert.Equal("2.0", File.ReadAllText(version));
			// The feed from the backend goes to the collector encrypted.
			var ndp = File.ReadAllLines(Path.Combine(run.Dir, "tmp", "rdc", "run.ndp")).ToList();
			// The value follows the -smclientfeed line in run.ndp and is decrypted with
			// EncryptionUtil to check its JSON.
			string feed = ndp[ndp.IndexOf("-smclientfeed") + 1];
			Assert.Contains("\"ApiKey\": \"key-1\", \"Url\": \"http://127.0.0.1:9/feeds/feed-7\"", global::Utility.EncryptionUtil.Decrypt(feed));
			string log = File.ReadAllText(run.File_("log/collectionrunner.dbg"));
			Assert.Contains("Timeout Value: 01:00:00", log);

			// A package that is not the one published (its HMAC differs) is not unpacked.
			run.Backend.PublishSmClient("3.0");
			// Version 3.0 is published, but both architectures' packages are then replaced with
			// other bytes, so the HMAC check fails and version.txt stays at 2.0.
			lock (run.Backend.Lock) run.Backend.SmClientPackages["x64"] = run.Backend.SmClientPackages["x86"] = Zipped("smclient/version.txt", "3.0-altered");
			c = Collect("rdcscan", "Flags", "-nondf|-smclient");
			Assert.Equal("Done", c.Status);
			Assert.Equal("2.0", File.ReadAllText(version));
			Assert.Contains("HMACSHA512 does NOT match", File.ReadAllText(run.File_("log/collectionrunner.dbg")));
		}

		static byte[] Zipped(string name, string text)
		{
			// leaveOpen keeps ms readable after the archive is disposed, and disposing writes the
			// zip's directory.
			var ms = new MemoryStream();
			using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
			using (var w = new StreamWriter(zip.CreateEntry(name).Open()))
				w.Write(text);
			return ms.ToArray();
		}
	}

	public class PushStatusTests
	{
		[Fact]
		public void TheDispatchersStatusIsAskedForAndReadFromAFreshStatusSummary()
		{
			// A fresh folder per run, holding an older summary for nine computers before the
			// status is asked for.
			string workdir = Path.Combine(Path.GetTempPath(), "push-status-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(workdir);
			File.WriteAllText(Path.Combine(workdir, "statusSummary.txt"), "Computers: 9\nSuccess: 9\nFailed: 0\nRemaining: 0\n");
			// The dispatcher answers dumpstatus.txt with a new summary.
			var dispatcher = new System.Threading.Thread(() =>
			{
				InspectorRun.Assert(() => File.Exists(Path.Combine(workdir, "dumpstatus.txt")), 10, "not asked");
				File.WriteAllText(Path.Combine(workdir, "statusSummary.txt"), "Computers: 5\nSuccess: 2\nFailed: 1\nRemaining: 2\n10.0.0.1: Failed\n");
			});
			// The thread acts as the dispatcher: it waits for dumpstatus.txt and then writes the
			// new summary.
			dispatcher.Start();
			// The method is private and static, so it is looked up by reflection in the service's
			// assembly.
			var type = typeof(global::NetworkDetectiveInspector.Work).Assembly.GetType("NetworkDetectiveInspector.Threads.CollectionRunner.Collections.PushScan.PushScanCollection");
			var status = type.GetMethod("GetWmiDispatcherStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			// From Computers 5, Success 2, Failed 1 and Remaining 2 it builds the one-line form,
			// with null as the second argument.
			Assert.Equal("Total: 5, Success: 2, Failed : 1, Remaining: 2", status.Invoke(null, new object[] { workdir, null }));
			// The earlier summary is kept as statusSummary-prev.txt.
			Assert.Contains("Computers: 9", File.ReadAllText(Path.Combine(workdir, "statusSummary-prev.txt")));
			Directory.Delete(workdir, true);
		}
	}
}
