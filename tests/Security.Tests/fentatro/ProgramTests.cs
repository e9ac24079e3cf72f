/*
 * Runs fentatro's non-public static Main by reflection inside a fresh temp folder, since fentatro
 * reads and writes the current directory. The constructor creates and enters that folder, and
 * Dispose returns to the old directory and deletes it. The "CurrentDirectory" collection keeps
 * these tests from running in parallel with others that change the process-wide current directory.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace Security.Tests.fentatro
{
	/// <summary>fentatro works in the current directory: each test runs it in a fresh temp folder.</summary>
	[Collection("CurrentDirectory")]
	public class ProgramTests : IDisposable
	{
		private readonly string oldDir = Directory.GetCurrentDirectory();
		private readonly string dir = Path.Combine(Path.GetTempPath(), "fentatro-" + Guid.NewGuid().ToString("N"));

		public ProgramTests()
		{
			Directory.CreateDirectory(dir);
			Directory.SetCurrentDirectory(dir);
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(oldDir);
			Directory.Delete(dir, true);
		}

		private static void Main(params string[] args)
		{
			// The string array is wrapped in an object array, so Invoke passes it as Main's single
			// argument instead of spreading it over parameters.
			Assembly.Load("fentatro").GetType("fentatro.Program")
				.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
		}

		[Fact]
		public void RunPackagesBothCollectionsIntoOutput()
		{
			Main("-outbase", "T1", "-comment", "hello");

			using (ZipArchive zip = ZipFile.OpenRead(Path.Combine("output", "T1.zip")))
			{
				// Ordinal order puts uppercase before lowercase: 'T' (0x54) sorts before 's'
				// (0x73), so the three T1 files come before scan-date.txt.
				Assert.Equal(new[] { "T1.cdf", "T1.sdf", "T1.wdf", "scan-date.txt" },
					zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
				// The .cdf entry is itself a zip that contains computer.xml.
				using (ZipArchive cdf = new ZipArchive(zip.GetEntry("T1.cdf").Open()))
				{
					XElement computer = XElement.Load(cdf.GetEntry("computer.xml").Open());
					Assert.Equal(Environment.MachineName, (string)computer.Attribute("name"));
					Assert.Equal("hello", (string)computer.Attribute("comment"));
				}
			}
			// The ziptmp staging folder must be gone after packaging.
			Assert.False(Directory.Exists("ziptmp"));
		}

		[Fact]
		public void OutdirTakesThePackageInsteadOfOutput()
		{
			Main("-outdir", "D", "-outbase", "T2");

			Assert.True(File.Exists(Path.Combine("D", "T2.zip")));
			Assert.False(Directory.Exists("output"));
		}
	}
}
