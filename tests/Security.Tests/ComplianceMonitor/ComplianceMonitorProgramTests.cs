/*
 * Runs ComplianceMonitor.exe end to end through ComplianceMonitorKit. The tests check its exit
 * codes, what the backend received and what the SQLite database holds afterwards. The last test
 * instead builds Monitor in-process with a wrong key and a RecordingDelayer to count retries. Each
 * test owns its kit, so backend port, folder and database are fresh each time. Stored reads the
 * CollectedValues table directly and needs a scan to have created ComplianceMonitor.s3db in
 * kit.Dir.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ComplianceMonitor;
using ComplianceMonitorCommunicator;
using Xunit;

namespace Security.Tests.ComplianceMonitor
{
	/// <summary>
	/// The jobs of ComplianceMonitor.exe, run as its user runs them, against the stand-in backend.
	/// </summary>
	public class ComplianceMonitorProgramTests
	{
		/// <summary>
		/// The key is used both for the DenyDeviceIDs flag and, with \DenyDeviceIDs appended, for
		/// the list, which is why rule 6 expects "1,PCI\CC_0C0A": the flag, then the list entries.
		/// </summary>
		private const string restrictions = @"SOFTWARE\Policies\Microsoft\Windows\DeviceInstall\Restrictions";

		[Fact]
		public void VersionFlagPrintsTheVersion()
		{
			using (var kit = new ComplianceMonitorKit())
			{
				Assert.Equal(0, kit.Run(kit.Dir, out string output, "-v"));
				Assert.Equal("2024.11.05.01", output.Trim());
			}
		}

		[Fact]
		public void FirstRunSendsAndStoresEveryValueThenOnlyTheChangedOne()
		{
			// This listener stays open through the first scan so openPort is found open;
			// closedPort is released at once, so rule 3 first reports only openPort.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int openPort = ((IPEndPoint)listener.LocalEndpoint).Port, closedPort = ComplianceMonitorKit.FreePort();
			using (var kit = new ComplianceMonitorKit(
				ComplianceMonitorKit.Rule(1, "RegistryValue", @"HKEY_LOCAL_MACHINE\SOFTWARE\CMTest:Level"),
				ComplianceMonitorKit.Rule(2, "FileExistance", Path.Combine(Path.GetTempPath(), "%CM_TEST_DIR%", "present.txt")),
				ComplianceMonitorKit.Rule(3, "OpenPorts", $"{closedPort},{openPort}"),
				ComplianceMonitorKit.Rule(4, "Policy", @"System Access\MinimumPasswordLength"),
				ComplianceMonitorKit.Rule(5, "Auditpol", "Credential Validation"),
				ComplianceMonitorKit.Rule(6, "DeviceInstallation", "DenyDeviceIDs")))
			{
				kit.SetRegistryValue(@"SOFTWARE\CMTest", "Level", 1);
				kit.SetRegistryValue(restrictions, "DenyDeviceIDs", 1);
				kit.SetRegistryList(restrictions + @"\DenyDeviceIDs", @"PCI\CC_0C0A");
				// Only MinimumPasswordLength is asked for, so the extra MinimumPasswordAge line
				// checks that the right key is picked from the section.
				File.WriteAllText(Path.Combine(kit.Dir, "policy.inf"), "[Unicode]\r\nUnicode=yes\r\n[System Access]\r\nMinimumPasswordAge = 1\r\nMinimumPasswordLength = 14\r\n");
				// Rule 5 must pick the Credential Validation line out of several name=setting
				// lines.
				File.WriteAllText(Path.Combine(kit.Dir, "audit.txt"), "Logon=Success\nCredential Validation=Success and Failure\n");
				File.WriteAllText(Path.Combine(kit.Dir, "present.txt"), "");
				Assert.Equal(0, kit.Scan());
				var expected = new Dictionary<Guid, string>
				{
					{ ComplianceMonitorKit.RuleId(1), "1" }, { ComplianceMonitorKit.RuleId(2), "True" }, { ComplianceMonitorKit.RuleId(3), openPort.ToString() },
					{ ComplianceMonitorKit.RuleId(4), "14" }, { ComplianceMonitorKit.RuleId(5), "Success and Failure" }, { ComplianceMonitorKit.RuleId(6), @"1,PCI\CC_0C0A" }
				};
				// After the first scan there is nothing stored yet, so the first post and the
				// database both hold all six values.
				Assert.Equal(expected, kit.Sent()[0]);
				Assert.Equal(expected, Stored(kit));

				// Three changes follow: Level goes from 1 to 2, present.txt disappears, and
				// stopping the listener leaves no port open, so rule 3 becomes "". Rules 4 to 6
				// stay the same and must not be resent.
				kit.SetRegistryValue(@"SOFTWARE\CMTest", "Level", 2);
				File.Delete(Path.Combine(kit.Dir, "present.txt"));
				listener.Stop();
				Assert.Equal(0, kit.Scan());

				// The stored benchmark was current (304), so the stored values stayed and only the changes went.
				Assert.Equal(new Dictionary<Guid, string> { { ComplianceMonitorKit.RuleId(1), "2" }, { ComplianceMonitorKit.RuleId(2), "False" }, { ComplianceMonitorKit.RuleId(3), "" } }, kit.Sent()[1]);
				expected[ComplianceMonitorKit.RuleId(1)] = "2";
				expected[ComplianceMonitorKit.RuleId(2)] = "False";
				expected[ComplianceMonitorKit.RuleId(3)] = "";
				// The database holds the new values for the three changed rules and the first
				// scan's values for the rest.
				Assert.Equal(expected, Stored(kit));
			}
		}

		[Fact]
		public void BenchmarkTypeTheServerDoesNotKnowEndsAtOnce()
		{
			using (var kit = new ComplianceMonitorKit(ComplianceMonitorKit.Rule(1, "FileExistance", "/")))
			{
				var watch = Stopwatch.StartNew();
				// Exit codes on Unix are one byte, so a -1 from the program arrives as 255; the
				// sbyte cast turns 255 back into -1 and leaves -1 unchanged.
				Assert.Equal(-1, unchecked((sbyte)kit.Scan("No Such Bench")));
				// Ten seconds is far shorter than a run through the retry waits would take.
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
				Assert.Empty(kit.Sent());
			}
		}

		[Fact]
		public void BenchmarkWithoutRulesEndsWithOneAlsoWithoutWorkdir()
		{
			using (var kit = new ComplianceMonitorKit())
			{
				string run = Path.Combine(kit.Dir, "run");
				Directory.CreateDirectory(Path.Combine(run, "monitors"));
				string template = Path.Combine(Path.GetDirectoryName(typeof(Monitor).Assembly.Location), "monitors", "ComplainceMonitorTemplate.s3db");
				File.Copy(template, Path.Combine(run, "monitors", "ComplainceMonitorTemplate.s3db"));

				// Exit code 1 is asserted for a benchmark the server knows but that has no rules.
				Assert.Equal(1, kit.Run(run, out _, "-benchmarkType", "Empty Bench", "-baseUrl", kit.BaseUrl, "-applianceId", "app-1"));
				Assert.True(File.Exists(Path.Combine(run, "ComplianceMonitor.s3db")));
			}
		}

		[Fact]
		public void WrongSharedKeyIsNotAuthorizedAfterFiveTries()
		{
			using (var kit = new ComplianceMonitorKit(ComplianceMonitorKit.Rule(1, "FileExistance", "/")))
			{
				var delayer = new RecordingDelayer();
				// The key differs from kit.Key, so the backend refuses this client; every retry
				// wait is only recorded, so the test does not sleep.
				var communicator = new RestComplianceMonitorCommunicator(kit.BaseUrl, global::Utility.EncryptionUtil.Encrypt("wrong-secret"), new RestSharpFactoryForIRestClient());
				var monitor = new Monitor(null, communicator, null, delayer);

				Assert.ThrowsAny<Exception>(() => monitor.MonitorAppliance("app-1", "CIS Test Bench"));
				Assert.Equal(Monitor.MaximumRetries, delayer.Delays.Count);
				Assert.Empty(kit.Sent());
			}
		}

		private static Dictionary<Guid, string> Stored(ComplianceMonitorKit kit)
		{
			// Add throws on a second row for one RuleId, so duplicate rows in CollectedValues also
			// fail the test.
			var values = new Dictionary<Guid, string>();
			using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(kit.Dir, "ComplianceMonitor.s3db")))
			{
				connection.Open();
				using (var reader = new SQLiteCommand("select RuleId, Value from CollectedValues", connection).ExecuteReader())
					while (reader.Read())
						values.Add(Guid.Parse(reader.GetString(0)), reader.GetString(1));
			}
			return values;
		}
	}
}
