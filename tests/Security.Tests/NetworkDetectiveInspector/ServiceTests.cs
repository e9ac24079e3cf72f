/*
 * Tests drive one inspector service through commands queued at its backend and check their
 * results, the audit database, uploaded log zips and the answer files it writes. ServiceTests
 * share a single RunningService through IClassFixture, so the service starts once for the whole
 * class and is disposed after its last test. Those tests therefore see files and rows left by one
 * another. ServiceLifeTests instead start their own InspectorRun inside a using block, each with
 * different settings, and check start-up, shutdown and how the service polls the backend.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

namespace Security.Tests.NetworkDetectiveInspector
{
	/// <summary>
	/// Holds the shared service for ServiceTests: it is started when xUnit builds the fixture and
	/// disposed when the class is done.
	/// </summary>
	public sealed class RunningService : IDisposable
	{
		public readonly InspectorRun Run = new InspectorRun();

		public RunningService()
		{
			Run.Start();
		}

		public void Dispose()
		{
			Run.Dispose();
		}
	}

	/// <summary>The jobs of one running service, fed by the stand-in backend.</summary>
	public class ServiceTests : IClassFixture<RunningService>
	{
		readonly InspectorRun run;

		public ServiceTests(RunningService service)
		{
			run = service.Run;
		}

		/// <summary>
		/// Reads utc_completed for the task with this req_id from audit.s3db in the run's folder. A
		/// missing row, a NULL column or a non-string value all come back as "", so callers treat
		/// any non-empty value as finished.
		/// </summary>
		string AuditCompleted(int id)
		{
			using (var c = new SQLiteConnection("Data Source=" + run.File_("audit.s3db")))
			{
				c.Open();
				using (var cmd = new SQLiteCommand("select utc_completed from tasks where req_id = @id", c))
				{
					cmd.Parameters.AddWithValue("@id", id);
					return cmd.ExecuteScalar() as string ?? "";
				}
			}
		}

		[Fact]
		public void InfoIsFetchedRunAndReportedAndItsAuditRowFinished()
		{
			var c = run.Run("info");
			Assert.Equal("Done", c.Status);
			Assert.Contains("Version: 2024.11.13.01", c.Result);
			Assert.Contains("Device ID: " + run.DeviceId, c.Result);
			// The audit row can be completed after the command already reports Done, so this waits
			// for it rather than checking once.
			InspectorRun.Assert(() => AuditCompleted(c.Id) != "", 10, "audit row not finished");
		}

		[Fact]
		public void HealthCheckReportsTheBackendAndTheDisks()
		{
			var c = run.Run("healthcheck");
			Assert.Contains("ws=Success.", c.Result);
			Assert.Contains("disk=", c.Result);
		}

		[Fact]
		public void GetLogsUploadsAZipOfTheLogsThroughLogTransfer()
		{
			var c = run.Run("getlogs");
			Assert.StartsWith("Logs uploaded", c.Result);
			byte[] zip;
			// The backend's maps are filled while the service runs, so every read takes
			// Backend.Lock; the uploaded zip is stored under the device id.
			lock (run.Backend.Lock) zip = run.Backend.Logs[run.DeviceId];
			using (var z = new ZipArchive(new MemoryStream(zip)))
			{
				// Entry names may be stored with backslash separators, so they are normalised
				// before comparing.
				Assert.Contains(z.Entries, e => e.FullName.Replace('\\', '/') == "log/tasks.dbg");
				Assert.Contains(z.Entries, e => e.FullName == "audit.s3db");
			}
		}

		[Fact]
		public void CancelScanEndsTheRunningCollector()
		{
			// A copy of sleep named nddc under collectors/ndc gives the service a running
			// collector process to find.
			string ndc = Path.Combine(run.Dir, "collectors", "ndc");
			Directory.CreateDirectory(ndc);
			File.Copy("/bin/sleep", Path.Combine(ndc, "nddc"));
			Process.Start("chmod", "+x " + Path.Combine(ndc, "nddc")).WaitForExit();
			// Sleeping 300 seconds outlasts the 10-second wait below, so an exit within it can
			// only come from the cancel.
			var collector = Process.Start(Path.Combine(ndc, "nddc"), "300");
			try
			{
				var c = run.Run("cancelscan", "cancelid", "77");
				Assert.Equal("Cancel scan received.", c.Result);
				Assert.True(collector.WaitForExit(10000));
			}
			finally
			{
				// Kills the collector if the cancel did not end it, so it does not outlive the
				// test.
				if (!collector.HasExited) collector.Kill();
			}
		}

		[Fact]
		public void AnUnknownOpcodeIsAnsweredAsUnknown()
		{
			var c = run.Run("bogus");
			Assert.Equal("Error: Unknown opcode: bogus", c.Result);
		}

		[Fact]
		public void IisConnectorAnswersTheRequestFiles()
		{
			// Empty request files are enough; the service answers each one with its own result
			// file or, for getlogs, a zip under tmp.
			File.WriteAllText(run.File_("getdiag.txt"), "");
			File.WriteAllText(run.File_("getversion.txt"), "");
			File.WriteAllText(run.File_("getlogs.txt"), "");
			InspectorRun.Assert(() => File.Exists(run.File_("diagresults.txt")) && File.Exists(run.File_("versionresults.txt")), 30, "no answers");
			string diag = File.ReadAllText(run.File_("diagresults.txt"));
			Assert.Contains("php=Success.", diag);
			Assert.Contains("ws=Success.", diag);
			Assert.Contains("type=Inspector", diag);
			Assert.Contains("externalip=127.0.0.1", diag);
			Assert.Contains("Version: 2024.11.13.01", File.ReadAllText(run.File_("versionresults.txt")));
			InspectorRun.Assert(() => File.Exists(Path.Combine(run.Dir, "tmp", run.DeviceId + "-logs.zip")), 30, "no logs zip");
			// The work folder tmp\getlogs-iis is made and removed as a folder inside tmp, not as one named with a backslash.
			Assert.DoesNotContain(Directory.GetDirectories(run.Dir), d => d.Contains("\\"));
		}

		[Fact]
		public void WindowsActivationReportsToTheBackend()
		{
			// No WMI here and no install-date.txt: the thread reports "not activated" and ends.
			InspectorRun.Assert(() => { lock (run.Backend.Lock) return run.Backend.LicenseSuccess.ContainsKey(run.DeviceId); }, 30, "no report");
			lock (run.Backend.Lock) Assert.False(run.Backend.LicenseSuccess[run.DeviceId]);
		}
	}

	public class ServiceLifeTests
	{
		[Fact]
		public void TheServiceStartsWritesLogsAndAuditAndStopsOnCtrlC()
		{
			using (var run = new InspectorRun())
			{
				run.Start();
				// Ctrl-C once the command runner has made its workers: Mono turns an abort inside its first
				// reading of the web-service configuration into an unhandled configuration error.
				InspectorRun.Assert(() => File.Exists(run.File_("log/tasks.dbg")) && File.Exists(run.File_("audit.s3db"))
					&& File.Exists(run.File_("log/commandrunner.dbg")) && File.ReadAllText(run.File_("log/commandrunner.dbg")).Contains("Entering main loop..."), 20, "no logs");
				// Stop returns the process exit code, and Output holds what the service printed,
				// shown if the code is not 0.
				int code = run.Stop();
				Assert.True(code == 0, "exit " + code + ":\n" + run.Output);
				Assert.Contains("NetworkDetectiveInspector stopped.", run.Output);
				Assert.Contains("Device ID: " + run.DeviceId, File.ReadAllText(run.File_("log/tasks.dbg")));
				using (var c = new SQLiteConnection("Data Source=" + run.File_("audit.s3db")))
				{
					c.Open();
					// Exactly one 'Service started' row shows the start is recorded once per run.
					Assert.Equal(1L, new SQLiteCommand("select count(*) from tasks where name = 'Service started'", c).ExecuteScalar());
				}
			}
		}

		[Fact]
		public void ADeviceWithAWrongRegistrationCodeGetsNothing()
		{
			// The backend expects a different registration code than the service sends.
			using (var run = new InspectorRun(backendCode: "other-code"))
			{
				run.Start();
				int id = run.Backend.AddCommand(run.DeviceId, "info", new[] { new KeyValuePair<string, string>("x", "1") });
				// After at least three requests from the service, a command still Queued shows
				// that none of them was given it.
				InspectorRun.Assert(() => { lock (run.Backend.Lock) return run.Backend.CommandCalls.ContainsKey(run.DeviceId) && run.Backend.CommandCalls[run.DeviceId] >= 3; }, 30, "service never asked");
				Assert.Equal("Queued", run.Backend.GetCommand(id).Status);
			}
		}

		[Fact]
		public void WithThePhpPageTheBackendIsCalledOnlyWhenTheTimestampChanges()
		{
			using (var run = new InspectorRun(new Dictionary<string, string>() { { "usePhpPage", "true" } }))
			{
				run.Start();
				// The first minute after start always polls the backend; after it, only a new timestamp does.
				Thread.Sleep(65000);
				int before;
				// The call count is read after the first minute; an unchanged count five seconds
				// later shows no polling without a new timestamp.
				lock (run.Backend.Lock) before = run.Backend.CommandCalls[run.DeviceId];
				Thread.Sleep(5000);
				lock (run.Backend.Lock) Assert.Equal(before, run.Backend.CommandCalls[run.DeviceId]);

				// Queuing and running a command changes the timestamp, so the count must rise past
				// the earlier value.
				var c = run.Run("info");
				Assert.Equal("Done", c.Status);
				lock (run.Backend.Lock) Assert.True(run.Backend.CommandCalls[run.DeviceId] > before);
			}
		}
	}
}
