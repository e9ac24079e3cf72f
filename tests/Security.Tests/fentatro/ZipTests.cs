/*
 * Checks that Zip.Compress writes only the listed files that exist, each under its bare file name,
 * into the zip path it is given, creating the out folder. Its staging folder must be removed
 * afterwards, even one that already held a stale file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Utility;
using Xunit;

namespace Security.Tests.fentatro
{
	public class ZipTests
	{
		[Fact]
		public void CompressSkipsMissingFilesAndLeavesNoStaging()
		{
			string dir = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N"));
			string staging = Path.Combine(dir, "ziptmp");
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			Directory.CreateDirectory(staging);
			File.WriteAllText(Path.Combine(staging, "stale.txt"), "left over");
			File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
			File.WriteAllText(Path.Combine(dir, "sub", "b.txt"), "b");
			try
			{
				// Paths are passed with backslashes and the out folder is not created first;
				// sub\b.txt is expected to land as plain b.txt.
				Zip.Compress(dir + "\\out\\x.zip", new List<string> { dir + "\\a.txt", dir + "\\missing.txt", dir + "\\sub\\b.txt" }, staging);

				using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(dir, "out", "x.zip")))
					Assert.Equal(new[] { "a.txt", "b.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
				Assert.False(Directory.Exists(staging));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
