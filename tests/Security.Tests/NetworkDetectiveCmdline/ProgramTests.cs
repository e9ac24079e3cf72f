/*
 * Drives the command-line collector end to end, one mode per test. Each test calls its non-public
 * static Main through reflection in its own empty temporary work folder, scanning loopback only.
 * Several tests first build a settings file the way the wizard does: they reset WizardData's
 * statics, set them, save them, and then let Main read the file with -file. The assertions inspect
 * the SQLite databases, zip entries, status and checkpoint files the run leaves. WizardData's
 * statics are shared process state, so the class joins the DataCollectorGuiV2 collection, whose
 * Slapd fixture also supplies the domain controller for the directory test.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DataCollectorGuiV2.Wizard;
using Xunit;

namespace Security.Tests.NetworkDetectiveCmdline
{
	/// <summary>
	/// Each mode through Program.Main in a fresh work folder, scanning loopback only. The runs set the wizard's
	/// settings (WizardData statics), so the tests share the wizard's collection and its domain controller.
	/// </summary>
	[Collection("DataCollectorGuiV2")]
	public class ProgramTests : IDisposable
	{
		/// <summary>
		/// A new GUID per instance, and xUnit builds one instance per test, so every test starts in
		/// an empty folder that Dispose removes recursively.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "nacmdline-" + Guid.NewGuid().ToString("N"));
		private readonly Security.Tests.DataCollectorGuiV2.Slapd slapd;

		public ProgramTests(Security.Tests.DataCollectorGuiV2.Slapd slapd)
		{
			this.slapd = slapd;
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Unwraps TargetInvocationException so a test sees the collector's own exception type;
		/// MissingSettingsFileStopsTheRun depends on this to catch FileNotFoundException instead of
		/// the reflection wrapper.
		/// </summary>
		private static void Main(params string[] args)
		{
			try
			{
				Assembly.Load("NetworkDetectiveCmdline").GetType("NetworkDetectiveCmdline.Program")
					.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		/// <summary>
		/// Joins the parts under the work folder: P("out", "CS.zip") gives DIR/out/CS.zip.
		/// </summary>
		private string P(params string[] parts)
		{
			return Path.Combine(new string[] { dir }.Concat(parts).ToArray());
		}

		/// <summary>The settings file the wizard's Verify and Run step writes, from fresh settings.</summary>
		private string GuiRunFile(bool computer, bool security, string outbase)
		{
			// Running the type initializer again puts WizardData's statics back to the values it
			// assigns, so settings made by an earlier test in the collection do not leak into this
			// file.
			typeof(WizardData).TypeInitializer.Invoke(null, null);
			WizardData.ndfChecked = true;
			WizardData.cdfChecked = computer;
			WizardData.sdfChecked = security;
			WizardData.outdir = P("out");
			WizardData.outbase = outbase;
			// The same path is returned so a caller can set more statics and save over it again,
			// as the directory test does.
			Assert.True(WizardData.SaveRuntimeSettingToFile(P("run.ndp")));
			return P("run.ndp");
		}

		private static List<string> Entries(string zip)
		{
			using (ZipArchive archive = ZipFile.OpenRead(zip))
				return archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToList();
		}

		private static List<string> Column(string s3db, string sql)
		{
			List<string> values = new List<string>();
			// FailIfMissing makes an absent database throw instead of creating an empty one, so a
			// missing collection fails the test rather than reading zero rows.
			using (SQLiteConnection db = new SQLiteConnection("Data Source=" + s3db + ";FailIfMissing=True"))
			{
				db.Open();
				using (SQLiteCommand cmd = new SQLiteCommand(sql, db))
				using (SQLiteDataReader reader = cmd.ExecuteReader())
					while (reader.Read())
						values.Add(Convert.ToString(reader.GetValue(0)));
			}
			// Clearing the pools keeps pooled connections from holding the database file open when
			// Dispose deletes the folder.
			SQLiteConnection.ClearAllPools();
			return values;
		}

		[Fact]
		public void GuiSettingsFileRunsTheNetworkCollectionIntoTheWorkFolder()
		{
			string file = GuiRunFile(true, true, "ND1");

			// Two loopback addresses are scanned, and both are expected to answer, which gives the
			// "2 of 2 addresses answered" status line.
			Main("-file", file, "-workdir", dir, "-ipranges", "127.0.0.1-127.0.0.2", "-silent");

			Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, Column(P("ND1.s3db"), "SELECT ip FROM scanRecords ORDER BY ip"));
			Assert.Contains("Network: Completed (2 of 2 addresses answered)", File.ReadAllLines(P("status-ndc.txt")));
			Assert.Equal("Main 7", File.ReadAllText(P("checkpoint.txt")));
			Assert.False(File.Exists(P("collection-issues.txt")));
			Assert.Contains("ND1.s3db", Entries(P("ND1.ndf")));
			// The settings file asked for computer and security data as well, so the out folder
			// holds the .cdf, .sdf and .wdf next to the .ndf, all under the ND1 base name.
			Assert.Equal(new[] { "ND1.cdf", "ND1.ndf", "ND1.sdf", "ND1.wdf" }, Directory.GetFiles(P("out")).Select(Path.GetFileName).OrderBy(n => n));
		}

		[Fact]
		public void DomainOfTheSettingsFileGivesItsUsers()
		{
			string file = GuiRunFile(false, false, "AD");
			// Settings changed after GuiRunFile only reach Main because they are saved again over
			// the same file.
			WizardData.isActiveDirectory = true;
			WizardData.adDomain = slapd.dc;
			WizardData.adUser = "example.test\\Administrator";
			WizardData.adPwd = "Passw0rd!";
			Assert.True(WizardData.SaveRuntimeSettingToFile(file));

			// With -skipnetwork only the directory part runs, so the status reports zero computers
			// and the single user the fixture's directory holds.
			Main("-file", file, "-workdir", dir, "-skipnetwork", "-silent");

			Assert.Contains("Active Directory: Completed (0 computers, 1 users)", File.ReadAllLines(P("status-ndc.txt")));
			Assert.Equal(new[] { "Administrator" }, Column(P("AD.s3db"), "SELECT name FROM users"));
		}

		[Fact]
		public void PrescanFillsThePushTableAndMakesNoNdf()
		{
			// There is no settings file here, so flags alone configure the run.
			Main("-workdir", dir, "-outbase", "PS", "-ipranges", "127.0.0.1", "-prescan", "-silent");

			Assert.Equal(new[] { "127.0.0.1" }, Column(P("PS.s3db"), "SELECT target FROM push"));
			Assert.True(File.Exists(P("prescan.txt")));
			Assert.False(File.Exists(P("PS.ndf")));
		}

		[Fact]
		public void BuildIpsFileListsTheAddressesThatAnswered()
		{
			Main("-workdir", dir, "-outbase", "ND3", "-ipranges", "127.0.0.1", "-silent");

			// A second invocation reads the first run's database through -src and writes the
			// answering addresses one per line.
			Main("-buildipsfile", P("ips.txt"), "-src", P("ND3.s3db"));

			Assert.Equal(new[] { "127.0.0.1" }, File.ReadAllLines(P("ips.txt")));
		}

		[Fact]
		public void LocalCollectsOnlyThisComputerIntoCdf()
		{
			// -nondf skips the network database, so no .s3db appears, and the computer data is
			// written into a cdf subfolder.
			Main("-local", "-silent", "-nondf", "-workdir", dir, "-outbase", "PC");

			Assert.True(File.Exists(P("cdf", "PC.cdf")));
			Assert.False(File.Exists(P("PC.s3db")));
		}

		[Fact]
		public void DetectorLeavesComputerAndSecurityDataUnzipped()
		{
			// -nozip leaves the files loose in the work folder next to scan-date.txt; an ordinal
			// sort keeps the expected order fixed.
			Main("-outbase", "ndscan-1", "-computer", "-security", "-detector", "-nozip", "-workdir", dir);

			Assert.Equal(new[] { "ndscan-1.cdf", "ndscan-1.sdf", "ndscan-1.wdf", "scan-date.txt" },
				Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
		}

		[Fact]
		public void PushToolZipsThisComputersData()
		{
			Main("-pushtool", "-workdir", dir, "-outbase", "PT", "-silent");

			Assert.Equal(new[] { "PT.cdf", "PT.wdf" }, Entries(P("PT.zip")));
			Assert.False(File.Exists(P("PT.s3db")));
		}

		[Fact]
		public void RdcReadsTheRunFileInTheWorkFolderAndZipsUnderTheComputersName()
		{
			File.WriteAllLines(P("run.ndp"), new[] { "-ipranges", "127.0.0.1", "-computer", "-security" });
			// The base name is read before the run so that the expected zip and entry names follow
			// this computer's name.
			string outbase = NetworkDetective.DataCollection.GetLocalRunOutbase();

			// -file is given as a bare name and is found in the -workdir folder.
			Main("-rdc", "-file", "run.ndp", "-workdir", dir);

			Assert.Equal(new[] { outbase + ".cdf", outbase + ".ndf", outbase + ".sdf", outbase + ".wdf" }, Entries(P(outbase + ".zip")));
			Assert.Equal(new[] { "127.0.0.1" }, Column(P(outbase + ".s3db"), "SELECT ip FROM scanRecords"));
		}

		[Fact]
		public void ComputerScannerZipsIntoOutdir()
		{
			Main("-computerscanner", "-security", "-workdir", dir, "-outdir", P("out"), "-outbase", "CS");

			Assert.Equal(new[] { "CS.cdf", "CS.sdf", "CS.wdf" }, Entries(P("out", "CS.zip")));
		}

		[Fact]
		public void ScriptedRunZipsTheSettingsFilesCollectionsIntoOutdir()
		{
			string file = GuiRunFile(false, true, "SC");

			// -s selects the scripted mode, which zips into outdir. The settings file left
			// computer data off, so only the .ndf and .sdf are in the zip.
			Main("-s", "-file", file, "-workdir", dir, "-ipranges", "127.0.0.1");

			Assert.Equal(new[] { "SC.ndf", "SC.sdf" }, Entries(P("out", "SC.zip")));
		}

		[Fact]
		public void SilentIsNotTakenForScripted()
		{
			string file = GuiRunFile(false, false, "SI");

			// -silent alone leaves the .ndf loose in outdir, and no zip is made.
			Main("-silent", "-file", file, "-workdir", dir, "-ipranges", "127.0.0.1");

			Assert.True(File.Exists(P("out", "SI.ndf")));
			Assert.False(File.Exists(P("out", "SI.zip")));
		}

		[Fact]
		public void GetUpdatesWinsOverDetectorAndListsInstalledUpdates()
		{
			Main("-getupdates", "-detector", "-computer", "-workdir", dir, "-outbase", "WU");

			XElement updates = XElement.Load(P("WU-updates.xml"));
			Assert.Contains(updates.Elements("update"), u => (string)u.Attribute("id") == "mono-complete");
			// -getupdates takes over the detector and computer flags, so only the updates XML is
			// written and no .cdf.
			Assert.False(File.Exists(P("WU.cdf")));
		}

		[Fact]
		public void CommandLineWinsOverTheSettingsFile()
		{
			string file = GuiRunFile(false, false, "FROMFILE");
			// The flags appended to the file are read as well, but -outbase and -outdir on the
			// command line replace the file's FROMFILE base and out folder.
			File.AppendAllLines(file, new[] { "-nondf", "-computer" });

			Main("-file", file, "-workdir", dir, "-outbase", "CL", "-outdir", dir, "-silent");

			Assert.True(File.Exists(P("CL.cdf")));
			Assert.False(File.Exists(P("CL.s3db")));
			Assert.False(Directory.Exists(P("out")));
		}

		[Fact]
		public void MissingSettingsFileStopsTheRun()
		{
			Assert.Throws<FileNotFoundException>(() => Main("-file", "missing.ndp", "-workdir", dir));
			// The run stops before it writes anything into the work folder.
			Assert.Empty(Directory.GetFiles(dir));
		}
	}
}
