using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Utility
{
	// Members that the inspector service (009) calls.
	public static partial class Zip
	{
		/// <summary>
		/// Zips the folder's tree into zipPath (replaced if present), entry names relative to the folder. The zip is
		/// made outside the folder first, so a zipPath inside it (as the push collections give) is not zipped into itself.
		/// </summary>
		public static void CompressFolderWithRemovedStartingPath(string zipPath, string folder)
		{
			zipPath = Local(zipPath);
			if (File.Exists(zipPath))
				File.Delete(zipPath);
			string tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
			ZipFile.CreateFromDirectory(Local(folder), tmp);
			File.Move(tmp, zipPath);
		}

		public static void Extract(string zipPath, string dir)
		{
			using (ZipArchive zip = ZipFile.OpenRead(Local(zipPath)))
				Extract(zip, dir);
		}

		public static void Extract(byte[] data, string dir)
		{
			using (ZipArchive zip = new ZipArchive(new MemoryStream(data)))
				Extract(zip, dir);
		}

		/// <summary>Every entry into dir, overwriting files already there.</summary>
		private static void Extract(ZipArchive zip, string dir)
		{
			dir = Path.GetFullPath(Local(dir));
			foreach (ZipArchiveEntry entry in zip.Entries)
			{
				string target = Path.GetFullPath(Path.Combine(dir, Local(entry.FullName)));
				if (!target.StartsWith(dir, StringComparison.Ordinal))
					continue;
				if (entry.Name == "")
				{
					Directory.CreateDirectory(target);
					continue;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				entry.ExtractToFile(target, true);
			}
		}

		/// <summary>The bytes of one entry (name compared without case, either separator); null when absent.</summary>
		public static byte[] Read(string zipPath, string entryName)
		{
			using (ZipArchive zip = ZipFile.OpenRead(Local(zipPath)))
			{
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					if (string.Equals(Local(entry.FullName), Local(entryName), StringComparison.OrdinalIgnoreCase))
					{
						using (Stream s = entry.Open())
						using (MemoryStream ms = new MemoryStream())
						{
							s.CopyTo(ms);
							return ms.ToArray();
						}
					}
				}
			}
			return null;
		}

		public static void GetFileContentsFromZip(string zipPath, string entryName, ref string text)
		{
			byte[] data = Read(zipPath, entryName);
			text = data == null ? "" : System.Text.Encoding.UTF8.GetString(data);
		}

		/// <summary>Adds (or replaces) the file in the zip, under pathInZip.</summary>
		public static void AddFileToZip(string zipPath, string file, string pathInZip)
		{
			using (ZipArchive zip = ZipFile.Open(Local(zipPath), ZipArchiveMode.Update))
			{
				string name = Path.Combine(pathInZip ?? "", Path.GetFileName(Local(file))).Replace('\\', '/');
				zip.GetEntry(name)?.Delete();
				zip.CreateEntryFromFile(Local(file), name);
			}
		}

		/// <summary>
		/// Zips the folder's files whose extension is in exts (the subfolders' too when recursive) into zipPath,
		/// under their path relative to the folder when keepFolders, else flat; encrypted with the password unless it is "".
		/// </summary>
		public static void CompressFolderWithExtensions(string zipPath, string folder, bool recursive, bool keepFolders, List<string> exts, string password)
		{
			folder = Path.GetFullPath(Local(folder));
			using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
			{
				if (!string.IsNullOrEmpty(password))
					zip.Password = password;
				foreach (string f in Directory.GetFiles(folder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
				{
					if (!exts.Contains(Path.GetExtension(f)))
						continue;
					string dirInZip = keepFolders ? Path.GetDirectoryName(f).Substring(folder.Length).Trim(Path.DirectorySeparatorChar) : "";
					zip.AddFile(f, dirInZip);
				}
				zip.Save(Local(zipPath));
			}
		}
	}
}
