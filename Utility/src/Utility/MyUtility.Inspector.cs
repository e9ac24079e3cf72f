using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Utility
{
	// Members that the inspector service (009) calls.
	public static partial class MyUtility
	{
		public static void AddToUniqueList(List<string> list, string item)
		{
			if (!list.Contains(item)) list.Add(item);
		}

		public static bool ArgGetBool(IList<string> args, string flag, bool def)
		{
			return ArgHave(args, flag) ? true : def;
		}

		/// <summary>The value after every occurrence of the flag.</summary>
		public static List<string> ArgGetList(IList<string> args, string flag)
		{
			var list = new List<string>();
			for (int i = 0; args != null && i + 1 < args.Count; i++)
				if (string.Equals(args[i], flag, StringComparison.OrdinalIgnoreCase))
					list.Add(args[i + 1]);
			return list;
		}

		/// <summary>Hex HMAC-SHA512 of a file's bytes, keyed with the UTF-8 bytes of key.</summary>
		public static string CalculateHMACSHA512FromFile(string file, string key)
		{
			using (var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(key)))
			using (var fs = File.OpenRead(Log.LocalPath(file)))
			{
				return BitConverter.ToString(hmac.ComputeHash(fs)).Replace("-", "").ToLower();
			}
		}

		/// <summary>Splits a recipient string on ; , and spaces, trims, drops empties and repeats.</summary>
		public static List<string> CleanupEmailToList(string recipients)
		{
			return EmailAddresses(recipients, ';');
		}

		/// <summary>
		/// In place: each entry (a group of recipients that share one message) cleaned to its addresses split on
		/// sep (and , or spaces), trimmed, repeats dropped, joined by sep; entries left empty are dropped.
		/// </summary>
		public static void CleanupEmailToList(List<string> list, char sep)
		{
			var clean = list.Select(s => string.Join(sep.ToString(), EmailAddresses(s, sep))).Where(s => s != "").ToList();
			list.Clear();
			list.AddRange(clean);
		}

		private static List<string> EmailAddresses(string recipients, char sep)
		{
			return (recipients ?? "").Split(new[] { sep, ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => s.Trim()).Where(s => s != "").Distinct(StringComparer.OrdinalIgnoreCase).ToList();
		}

		public static DateTime ConvertFromUnixTimestamp(string ts)
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(double.Parse(ts, CultureInfo.InvariantCulture)).ToLocalTime();
		}

		public static void CopyDirectory(string src, string dst)
		{
			src = Log.LocalPath(src);
			dst = Log.LocalPath(dst);
			Directory.CreateDirectory(dst);
			foreach (var f in Directory.GetFiles(src))
				File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), true);
			foreach (var d in Directory.GetDirectories(src))
				CopyDirectory(d, Path.Combine(dst, Path.GetFileName(d)));
		}

		/// <summary>Copies with overwrite, creating the target folder; a missing source is skipped.</summary>
		public static void CopyFile(string src, string dst)
		{
			src = Log.LocalPath(src);
			dst = Log.LocalPath(dst);
			if (!File.Exists(src)) return;
			string dir = Path.GetDirectoryName(Path.GetFullPath(dst));
			Directory.CreateDirectory(dir);
			File.Copy(src, dst, true);
		}

		public static void CopyFileWithOverwrite(string src, string dst)
		{
			File.Copy(Log.LocalPath(src), Log.LocalPath(dst), true);
		}

		/// <summary>Recursive delete that waits until the folder is gone; never throws.</summary>
		public static void DeleteDir(string dir, int waitMs = 5000)
		{
			dir = Log.LocalPath(dir);
			try
			{
				if (Directory.Exists(dir)) Directory.Delete(dir, true);
				for (int i = 0; i < waitMs / 100 && Directory.Exists(dir); i++) Thread.Sleep(100);
			}
			catch { }
		}

		public static void FileCopyFromFolder(string src, string dst, List<string> patterns)
		{
			src = Log.LocalPath(src);
			dst = Log.LocalPath(dst);
			Directory.CreateDirectory(dst);
			foreach (var p in patterns)
				foreach (var f in Directory.GetFiles(src, p))
					File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), true);
		}

		/// <summary>Deletes the file if present; never throws.</summary>
		public static void FileDelete(string file)
		{
			try
			{
				file = Log.LocalPath(file);
				if (File.Exists(file)) File.Delete(file);
			}
			catch { }
		}

		public static void FileDeleteFromFolder(string folder, List<string> patterns)
		{
			folder = Log.LocalPath(folder);
			if (!Directory.Exists(folder)) return;
			foreach (var p in patterns)
				foreach (var f in Directory.GetFiles(folder, p))
					FileDelete(f);
		}

		/// <summary>The file's non-empty lines, trimmed; empty when the file is missing.</summary>
		public static List<string> FileToList(string file)
		{
			file = Log.LocalPath(file);
			if (!File.Exists(file)) return new List<string>();
			return File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l != "").ToList();
		}

		/// <summary>The value under key, compared case-insensitively; "" when missing.</summary>
		public static string GetKeyNoncase(this Dictionary<string, string> dict, string key)
		{
			if (dict == null) return "";
			foreach (var kv in dict)
				if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase))
					return kv.Value ?? "";
			return "";
		}

		/// <summary>The text after the first marker; "" when the marker is absent.</summary>
		public static string GetStringAfter(string s, string marker)
		{
			int i = s == null ? -1 : s.IndexOf(marker, StringComparison.Ordinal);
			return i < 0 ? "" : s.Substring(i + marker.Length);
		}

		/// <summary>The text before the first marker; the whole string when the marker is absent.</summary>
		public static string GetStringBefore(string s, string marker)
		{
			if (s == null) return "";
			int i = s.IndexOf(marker, StringComparison.Ordinal);
			return i < 0 ? s : s.Substring(0, i);
		}

		/// <summary>The text between the first start and the next end after it; "" when not found.</summary>
		public static string GetStringBetween(string s, string start, string end)
		{
			if (s == null) return "";
			int i = s.IndexOf(start, StringComparison.Ordinal);
			if (i < 0) return "";
			i += start.Length;
			int j = s.IndexOf(end, i, StringComparison.Ordinal);
			return j < 0 ? "" : s.Substring(i, j - i);
		}

		/// <summary>HTTP GET. On success body holds the answer; on failure false, with the error in body.</summary>
		public static bool GetUrl(string url, int timeoutMs, ref string body)
		{
			try
			{
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Timeout = timeoutMs;
				req.ReadWriteTimeout = timeoutMs;
				using (var resp = (HttpWebResponse)req.GetResponse())
				using (var sr = new StreamReader(resp.GetResponseStream()))
				{
					body = sr.ReadToEnd();
				}
				return true;
			}
			catch (Exception e)
			{
				body = e.Message;
				return false;
			}
		}

		public static string GetValueFromDictionary(this Dictionary<string, string> dict, string key, string def)
		{
			string v;
			if (dict != null && dict.TryGetValue(key, out v) && v != null) return v;
			return def ?? "";
		}

		public static string GetXnodeValue(this XElement e)
		{
			return e == null ? "" : e.Value;
		}

		public static bool XnodeExists(this XElement e)
		{
			return e != null;
		}

		public static void RecreateDirClean(string dir, int waitMs)
		{
			DeleteDir(dir, waitMs);
			Directory.CreateDirectory(Log.LocalPath(dir));
		}

		public static void RemoveFilesWithExtension(string folder, List<string> exts)
		{
			folder = Log.LocalPath(folder);
			if (!Directory.Exists(folder)) return;
			foreach (var f in Directory.GetFiles(folder))
				if (exts.Any(e => f.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
					FileDelete(f);
		}

		/// <summary>Runs a program and waits; stdout gets its output. Returns "" or the error text.</summary>
		public static string RunCommand(string exe, string args, ref string stdout)
		{
			try
			{
				var psi = new ProcessStartInfo(Log.LocalPath(exe), args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true };
				using (var p = Process.Start(psi))
				{
					var err = p.StandardError.ReadToEndAsync();
					stdout = p.StandardOutput.ReadToEnd();
					p.WaitForExit();
					return p.ExitCode == 0 ? "" : "Exit code " + p.ExitCode + ". " + err.Result;
				}
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

		/// <summary>Splits a list of hosts/IPs on commas, semicolons, spaces and line breaks; lowerCase lowers them.</summary>
		public static List<string> StringToList(string s, bool lowerCase)
		{
			return (s ?? "").Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => lowerCase ? x.Trim().ToLower() : x.Trim()).Where(x => x != "").ToList();
		}
	}
}
