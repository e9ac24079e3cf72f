/*
 * Checks two parts of the reporter's input handling. The first is how a parsed LabelSetting
 * decides which connector labels a schedule wants. The second is how the audit database's file
 * cache decides which connector files still need downloading and which cached files get deleted.
 * LabelSetting is fed only an XML fragment wrapped in a ScheduledReport root. The cache tests
 * share the process-wide audit database through the Audit collection, so each instance uses a
 * fresh site key and temporary folder to keep its rows and files apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using global::NetworkDetectiveInspector;
using global::NetworkDetectiveInspector.Threads.Reporter;
using ReportScansResolver.Model;
using Xunit;

namespace Security.Tests.NetworkDetectiveInspector
{
	public class LabelSettingTests
	{
		/// <summary>
		/// Wraps the fragment in a ScheduledReport root so that each test can pass just the option
		/// elements it needs; an empty fragment exercises the defaults.
		/// </summary>
		static global::NetworkDetectiveInspector.LabelSetting Parse(string inner)
		{
			var s = new global::NetworkDetectiveInspector.LabelSetting();
			s.Parse(XElement.Parse("<ScheduledReport>" + inner + "</ScheduledReport>"));
			return s;
		}

		[Fact]
		public void TheLabelSettingSelectsUnlabeledAllOrTheChosenLabels()
		{
			// The first entry is the unlabeled case, and each expected array lines up with these
			// three labels in order.
			string[] labels = { "", "BranchA", "BranchB" };
			Assert.Equal(new[] { true, false, false }, labels.Select(Parse("").IsWanted));
			Assert.Equal(new[] { true, false, false }, labels.Select(Parse("<UseLabels>false</UseLabels><LabelOption>AllLabels</LabelOption>").IsWanted));
			Assert.Equal(new[] { true, true, true }, labels.Select(Parse("<UseLabels>true</UseLabels><LabelOption>AllLabels</LabelOption>").IsWanted));
			// The chosen label is padded with spaces yet still matches BranchB, while the
			// unlabeled file is no longer wanted once specific labels are chosen.
			Assert.Equal(new[] { false, false, true }, labels.Select(Parse("<UseLabels>true</UseLabels><LabelOption>Labels</LabelOption><Labels><string> BranchB </string></Labels>").IsWanted));

			// Choosing Labels with no Labels element counts as an error: parseError gets text and
			// noLabels is set.
			var none = Parse("<UseLabels>true</UseLabels><LabelOption>Labels</LabelOption>");
			Assert.NotEqual("", none.parseError);
			Assert.True(none.noLabels);
		}
	}

	/// <summary>Audit's file cache of connector downloads (the audit database of the test process).</summary>
	[Collection("Audit")]
	public class FileCacheTests
	{
		/// <summary>
		/// A fresh site per instance keeps cache rows written by other tests into the shared audit
		/// database out of this test's queries.
		/// </summary>
		readonly string site = "site-" + Guid.NewGuid().ToString("N");
		readonly string dir = Path.Combine(Path.GetTempPath(), "nda-cache-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// A fixed UTC time, so the cached and listed modification times compare exactly unless a
		/// test shifts one on purpose.
		/// </summary>
		readonly DateTime t = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);

		public FileCacheTests()
		{
			// The audit database must be initialised before any cache call; folder A holds the
			// files that the cache rows for label A point at.
			Audit.Init();
			Directory.CreateDirectory(Path.Combine(dir, "A"));
		}

		ScanFileMetaData Meta(string label, string name, DateTime utc)
		{
			// DownloadName joins label and file name, so an unlabeled file's DownloadName is the
			// bare name; the assertions turn backslashes into slashes before comparing.
			return new ScanFileMetaData() { ConnectorId = "c", FileName = name, Label = label, LastModifiedUtc = utc, DownloadName = Path.Combine(label, name) };
		}

		[Fact]
		public void OnlyFilesNotDownloadedOrChangedSinceAreLeftToDownload()
		{
			// Only kept.cdf and changed.cdf exist on disk, while gone.cdf is cached but has no
			// file behind its row.
			File.WriteAllText(Path.Combine(dir, "A", "kept.cdf"), "x");
			File.WriteAllText(Path.Combine(dir, "A", "changed.cdf"), "x");
			foreach (var m in new[] { Meta("A", "kept.cdf", t), Meta("A", "changed.cdf", t), Meta("A", "gone.cdf", t) })
				Audit.UpsertFileCache(CacheFile.FromScanMeta(m), site, "acct", "c");

			// Only A/kept.cdf is cached, present and unchanged, so it alone is filtered out.
			// A/changed.cdf is listed five minutes later than cached, A/gone.cdf has no file,
			// new.cdf was never cached, and B/kept.cdf shares a name but has another label.
			var files = new Dictionary<string, List<ScanFileMetaData>>() { { "c", new List<ScanFileMetaData>() {
				Meta("A", "kept.cdf", t), Meta("A", "changed.cdf", t.AddMinutes(5)), Meta("A", "gone.cdf", t), Meta("", "new.cdf", t), Meta("B", "kept.cdf", t) } } };
			// The dictionary is passed by ref and comes back holding only what still has to be
			// downloaded.
			Audit.PreFilterOutByCache(ref files, site, "acct", dir, new global::Utility.Log(Path.Combine(dir, "log.txt")));
			Assert.Equal(new[] { "A/changed.cdf", "A/gone.cdf", "new.cdf", "B/kept.cdf" }, files["c"].Select(m => m.DownloadName.Replace('\\', '/')));
		}

		[Fact]
		public void CachedFilesAConnectorNoLongerListsAreRemoved()
		{
			File.WriteAllText(Path.Combine(dir, "A", "old.cdf"), "x");
			File.WriteAllText(Path.Combine(dir, "A", "still.cdf"), "x");
			// A connector id per site keeps this test's rows apart from the rows of connector c
			// written by the other test.
			string connector = "c-" + site;
			Audit.UpsertFileCache(CacheFile.FromScanMeta(Meta("A", "old.cdf", t)), site, "acct", connector);
			Audit.UpsertFileCache(CacheFile.FromScanMeta(Meta("A", "still.cdf", t)), site, "acct", connector);

			// The connector now lists only still.cdf, so old.cdf loses both its file under dir and
			// its cache row, while still.cdf's file stays.
			Audit.CleanLocalCacheForConnectors(new Dictionary<string, List<CacheFile>>() { { connector, new List<CacheFile>() { CacheFile.FromScanMeta(Meta("A", "still.cdf", t)) } } }, dir);
			Assert.False(File.Exists(Path.Combine(dir, "A", "old.cdf")));
			Assert.True(File.Exists(Path.Combine(dir, "A", "still.cdf")));
			Assert.Null(Audit.GetFileCacheDateTime(CacheFile.FromScanMeta(Meta("A", "old.cdf", t)), site, "acct"));
		}
	}
}
