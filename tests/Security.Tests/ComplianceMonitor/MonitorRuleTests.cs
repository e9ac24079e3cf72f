/*
 * Checks Monitor, the collector and SQLiteLocalStorage in-process, without launching the exe.
 * Storage tests build a database in a temp folder from the template shipped beside the exe, run
 * SelfCheck, and delete the folder in finally. Retry tests pass a RecordingDelayer, so the
 * MaximumRetries waits are counted, not slept. The migration test writes scripts into the
 * SQLiteMigrations folder beside the exe, so any storage built from it while that test runs sees
 * them too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ComplianceMonitor;
using ComplianceMonitorCommon;
using ComplianceMonitorCommunicator;
using ComplianceMonitorDetective;
using ComplianceMonitorDetective.DataMiners;
using Xunit;

namespace Security.Tests.ComplianceMonitor
{
	/// <summary>
	/// The rules the scan rests on: the change list, the insert/update split, migrations and the retries.
	/// </summary>
	public class MonitorRuleTests
	{
		/// <summary>
		/// The ids are random per run but static, so all tests in this class share them.
		/// </summary>
		private static readonly Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();

		[Fact]
		public void GetChangesListsNewAndDifferentValuesOnly()
		{
			// An empty rule list is enough because GetChanges only compares the two dictionaries
			// it is given.
			IComplianceMonitorCollector collector = new ComplianceMonitorCollectorFactory(new DataMinerFactory()).CreateCollector(new List<Rule>());
			var current = new Dictionary<Guid, string> { { a, "1" }, { b, "2" }, { c, "3" } };
			DateTime now = DateTime.UtcNow;

			// For previous {a:1, b:old} and current {a:1, b:2, c:3}: a is equal and is skipped, b
			// differs and gives "2", and c is new and gives "3". The changes come in the order of
			// current.
			List<TheChange> changes = collector.GetChanges(new Dictionary<Guid, string> { { a, "1" }, { b, "old" } }, current, now);
			Assert.Equal(new[] { b, c }, changes.Select(x => x.RuleId));
			Assert.Equal(new[] { "2", "3" }, changes.Select(x => x.Value));
			Assert.All(changes, x => Assert.Equal(now, x.Timestamp));
			// With no previous values, every current value counts as a change, which gives 3.
			Assert.Equal(3, collector.GetChanges(null, current, now).Count);
		}

		[Fact]
		public void StoreTheDifferenceInsertsNewValuesAndUpdatesChangedOnes()
		{
			string dir = TempDir();
			try
			{
				SQLiteLocalStorage storage = NewStorage(dir);
				storage.SaveNewBenchmark(ComplianceMonitorKit.BenchmarkId, "Bench");
				storage.SaveRules(new[] { a, b, c }.Select(id => new RuleModel { RuleId = id.ToString(), BenchmarkId = ComplianceMonitorKit.BenchmarkId, CheckType = "FileExistance" }).ToList());
				// a=1 and b=2 are stored first. The changes then carry a=1 (equal), b=20 and c=30,
				// so b must be updated in place and c inserted, and GetPrevious shows all three.
				storage.AddNewValues(new Dictionary<Guid, string> { { a, "1" }, { b, "2" } }, DateTime.UtcNow);
				var monitor = new Monitor(storage, null, null, new RecordingDelayer());

				monitor.StoreTheDifferenceToResult(ComplianceMonitorKit.BenchmarkId, new List<TheChange>
				{
					new TheChange { RuleId = a, Value = "1" }, new TheChange { RuleId = b, Value = "20" }, new TheChange { RuleId = c, Value = "30" }
				});

				Assert.Equal(new Dictionary<Guid, string> { { a, "1" }, { b, "20" }, { c, "30" } }, storage.GetPrevious(ComplianceMonitorKit.BenchmarkId));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void SelfCheckAppliesEachMigrationOnce()
		{
			string dir = TempDir();
			try
			{
				SQLiteLocalStorage storage = NewStorage(dir);
				// The template with the shipped migrations stays at version 1, and a second
				// SelfCheck leaves it there, so nothing already applied runs again.
				Assert.Equal(1, storage.GetVersion());
				storage.SelfCheck();
				Assert.Equal(1, storage.GetVersion());
				Assert.True(storage.SaveNewBenchmark(ComplianceMonitorKit.BenchmarkId, "CIS Test Bench"));
				Assert.Equal(ComplianceMonitorKit.BenchmarkId, storage.GetBenchmarkId("CIS Test Bench"));

				// Scripts 2 to 12 run in numeric order: each raises the version only from the one before.
				for (int n = 2; n <= 12; n++)
					File.WriteAllText(Path.Combine(Migrations, n + ".sql"), "UPDATE Meta SET Version = " + n + " WHERE Version = " + (n - 1) + ";");
				// Each script matches only the version just before its own. If the scripts ran in
				// string order (10, 11, 12, then 2 to 9), 10 to 12 would match nothing while the
				// version is still 1, and the run would stop at 9; reaching 12 shows numeric
				// order.
				storage.SelfCheck();
				Assert.Equal(12, storage.GetVersion());
			}
			finally
			{
				// The scripts are removed in finally so storages built later do not climb to
				// version 12.
				for (int n = 2; n <= 12; n++)
					File.Delete(Path.Combine(Migrations, n + ".sql"));
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void UnreachableServerIsTriedFiveTimesForTheBenchmark()
		{
			string dir = TempDir();
			try
			{
				var delayer = new RecordingDelayer();
				// FreePort releases its port, so nothing listens there and every request fails to
				// connect.
				var communicator = new RestComplianceMonitorCommunicator($"http://127.0.0.1:{ComplianceMonitorKit.FreePort()}/", global::Utility.EncryptionUtil.Encrypt("k"), new RestSharpFactoryForIRestClient());
				var monitor = new Monitor(NewStorage(dir), communicator, null, delayer);

				Assert.ThrowsAny<Exception>(() => monitor.GetBenchmarkFromExternal("CIS Test Bench"));
				Assert.Equal(Monitor.MaximumRetries, delayer.Delays.Count);
				// Zip pairs each delay with the next one, so with five delays the four pairs must
				// all grow strictly.
				Assert.True(delayer.Delays.Zip(delayer.Delays.Skip(1), (x, y) => x < y).All(x => x));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void RefusedScanResultIsTriedFiveTimesThenGivenUp()
		{
			using (var kit = new ComplianceMonitorKit())
			{
				var delayer = new RecordingDelayer();
				// Not authorized, so the stand-in refuses the post.
				var communicator = new RestComplianceMonitorCommunicator(kit.BaseUrl, kit.Key, new RestSharpFactoryForIRestClient());
				var monitor = new Monitor(null, communicator, null, delayer);

				// Running on a Task lets a hung send fail the 30-second wait instead of blocking
				// the test run.
				Task<bool> send = Task.Run(() => monitor.SendTheChanges("app-1", ComplianceMonitorKit.BenchmarkId, new List<TheChange> { new TheChange { RuleId = a, Value = "1" } }, DateTime.UtcNow));
				Assert.True(send.Wait(TimeSpan.FromSeconds(30)));
				// After the refused posts, SendTheChanges gives false rather than throwing, while
				// the benchmark fetch above throws.
				Assert.False(send.Result);
				Assert.Equal(Monitor.MaximumRetries, delayer.Delays.Count);
				Assert.Empty(kit.Sent());
			}
		}

		private static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "cm-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// SelfCheck applies the scripts found in this folder beside the exe, as
		/// SelfCheckAppliesEachMigrationOnce shows.
		/// </summary>
		private static readonly string Migrations = Path.Combine(Path.GetDirectoryName(typeof(Monitor).Assembly.Location), "SQLiteMigrations");

		/// <summary>A database made from the shipped template and migrations.</summary>
		private static SQLiteLocalStorage NewStorage(string dir)
		{
			string path = Path.Combine(dir, "ComplianceMonitor.s3db");
			// File.Copy without overwrite throws if the file exists, so each call needs a new
			// folder, as TempDir gives.
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Monitor).Assembly.Location), "monitors", "ComplainceMonitorTemplate.s3db"), path);
			var storage = new SQLiteLocalStorage(path);
			storage.SelfCheck();
			return storage;
		}
	}
}
