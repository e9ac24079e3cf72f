using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Utility
{
	public static partial class Zip
	{
		/// <summary>
		/// Copies the files that exist into a clean stagingDir and zips them there, flat, into zipPath
		/// (replaced if present). Missing files are skipped; stagingDir is removed afterwards.
		/// </summary>
		public static void Compress(string zipPath, List<string> files, string stagingDir)
		{
			zipPath = Local(zipPath);
			stagingDir = Local(stagingDir);
			if (Directory.Exists(stagingDir))
				Directory.Delete(stagingDir, true);
			Directory.CreateDirectory(stagingDir);
			try
			{
				foreach (string file in files)
				{
					string local = Local(file);
					if (File.Exists(local))
						File.Copy(local, Path.Combine(stagingDir, Path.GetFileName(local)), true);
				}
				string dir = Path.GetDirectoryName(Path.GetFullPath(zipPath));
				Directory.CreateDirectory(dir);
				if (File.Exists(zipPath))
					File.Delete(zipPath);
				ZipFile.CreateFromDirectory(stagingDir, zipPath);
			}
			finally
			{
				Directory.Delete(stagingDir, true);
			}
		}

		/// <summary>The callers build paths with '\'; this system's separator takes its place.</summary>
		private static string Local(string path)
		{
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}
	}
}
