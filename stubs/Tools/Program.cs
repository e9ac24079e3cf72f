// Stand-in for the outside Windows programs that the inspector service (009) starts. One program that
// acts by the name it is started under; install.sh copies it under each name:
//   ssdc.exe                 the SQL server data collector (here: PostgreSQL through Npgsql)   SqlCollector.cs
//   WmiDispatcherCmdLine.exe the push dispatcher that runs a collector on remote computers     WmiDispatcher.cs
//   ReportGenerator.exe      the report renderer                                               Generators.cs
//   AlertGenerator.exe       the alert generator and its e-mails                               Generators.cs
//   eddc.exe                 the Exchange collector's connection test (-test)                  below
//   smclient.exe             the SmClient agent's version query (--version)                    below
//   huntressscan.exe         the ABDS agent                                                     below
//   sddc.exe, hipaadc.exe, pcidc.exe  the collectors the push dispatcher runs remotely           RemoteCollectors.cs
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Tools
{
	static class Program
	{
		static int Main(string[] args)
		{
			// Started as Work.cwd + "\\collectors\\..." the runtime sees backslashes in its own path and does not find
			// the assemblies beside it; they are looked up in the exe's folder here.
			string exe = RealPath(P(Assembly.GetEntryAssembly().Location));
			string dir = Path.GetDirectoryName(exe);
			AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
			{
				string f = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(f) ? Assembly.LoadFrom(f) : null;
			};
			string name = Path.GetFileNameWithoutExtension(exe).ToLowerInvariant();
			var a = new Args(args);
			try
			{
				switch (name)
				{
					case "ssdc": return SqlCollector.Run(a);
					case "wmidispatchercmdline": return WmiDispatcher.Run(a, dir);
					case "reportgenerator": return Generators.Report(a);
					case "alertgenerator": return Generators.Alert(a);
					case "eddc": return Eddc(a);
					case "smclient": return SmClient(a, dir);
					case "huntressscan": return HuntressScan(a);
					case "sddc": return RemoteCollectors.Sddc(a);
					case "hipaadc": return RemoteCollectors.Hipaadc(a);
					case "pcidc": return RemoteCollectors.Pcidc(a);
				}
				Console.Error.WriteLine("Started as '" + name + "': copy this program as ssdc, WmiDispatcherCmdLine, ReportGenerator, AlertGenerator, eddc, smclient, huntressscan, sddc, hipaadc or pcidc (stubs/Tools/install.sh).");
				return 2;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.ToString());
				return 1;
			}
		}

		/// <summary>A path as the service passes it (backslashes), made usable on this system.</summary>
		public static string P(string path)
		{
			return Path.DirectorySeparatorChar == '/' && path != null ? path.Replace('\\', '/') : path;
		}

		[DllImport("libc")] static extern IntPtr realpath(string path, IntPtr resolved);
		[DllImport("libc")] static extern void free(IntPtr p);

		/// <summary>The file a (linked) path stands for: install.sh links names under the paths that Mono looks up.</summary>
		static string RealPath(string path)
		{
			if (Path.DirectorySeparatorChar != '/') return path;
			IntPtr r = realpath(path, IntPtr.Zero);
			if (r == IntPtr.Zero) return path;
			string real = Marshal.PtrToStringAnsi(r);
			free(r);
			return real;
		}

		/// <summary>eddc -test flags...: tries the Exchange Web Services of -server with -user/-pwd; the first word says SUCCESS or FAILED.</summary>
		static int Eddc(Args a)
		{
			if (!a.Has("-test"))
			{
				Console.Error.WriteLine("eddc: only the connection test (-test) is stood in.");
				return 2;
			}
			string server = a.Get("-server", "");
			string url = server.Contains("://") ? server : "https://" + server + "/EWS/Exchange.asmx";
			try
			{
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Timeout = 15000;
				string user = a.Get("-user", "");
				if (user != "")
					req.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + a.Get("-pwd", a.Get("-password", ""))));
				using (var resp = (HttpWebResponse)req.GetResponse())
					Console.WriteLine("SUCCESS: connected to " + url + " as " + user + " (HTTP " + (int)resp.StatusCode + ")");
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("FAILED: " + url + ": " + e.Message);
				return 1;
			}
		}

		/// <summary>smclient --version: "smclient &lt;version&gt;", the version from the version.txt its package put beside it.</summary>
		static int SmClient(Args a, string dir)
		{
			if (!a.Has("--version"))
			{
				Console.Error.WriteLine("smclient: only --version is stood in.");
				return 2;
			}
			string vf = Path.Combine(dir, "version.txt");
			Console.WriteLine(("smclient " + (File.Exists(vf) ? File.ReadAllText(vf).Trim() : "")).Trim());
			return 0;
		}

		/// <summary>huntressscan -abdssitekey K -abdsscanid S: records this computer for the ABDS scan into abds-scan-S.json (in -outdir or the current folder).</summary>
		static int HuntressScan(Args a)
		{
			string scanId = a.Get("-abdsscanid", "");
			if (scanId == "" || a.Get("-abdssitekey", "") == "")
			{
				Console.Error.WriteLine("huntressscan: -abdssitekey and -abdsscanid are required.");
				return 2;
			}
			string file = Path.Combine(P(a.Get("-outdir", Environment.CurrentDirectory)), "abds-scan-" + scanId + ".json");
			File.WriteAllText(file, "{" + Json.Pair("scanId", scanId) + "," + Json.Pair("computer", Environment.MachineName) + "," + Json.Pair("os", Environment.OSVersion.ToString())
				+ "," + Json.Pair("user", Environment.UserName) + "," + Json.Pair("processes", System.Diagnostics.Process.GetProcesses().Length.ToString()) + "," + Json.Pair("scannedUtc", DateTime.UtcNow.ToString("o")) + "}");
			Console.WriteLine("ABDS scan " + scanId + " of " + Environment.MachineName + " written to " + file);
			return 0;
		}
	}

	/// <summary>Command-line flags as the service passes them: "-flag value", case aside.</summary>
	class Args
	{
		public readonly List<string> List;
		public Args(IEnumerable<string> args) { List = args.ToList(); }
		public bool Has(string flag) { return List.Any(x => string.Equals(x, flag, StringComparison.OrdinalIgnoreCase)); }
		public string Get(string flag, string def)
		{
			int i = List.FindIndex(x => string.Equals(x, flag, StringComparison.OrdinalIgnoreCase));
			return i >= 0 && i + 1 < List.Count ? List[i + 1] : def;
		}
	}

	/// <summary>A log file with time-stamped lines, also shown on stdout; no file, no log.</summary>
	class Log
	{
		readonly string file;
		public Log(string file)
		{
			this.file = file;
			if (file != null) Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
		}
		public void Write(string msg)
		{
			if (file == null) return;
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + msg;
			Console.WriteLine(line);
			lock (this) File.AppendAllText(file, line + Environment.NewLine);
		}
	}

	static class Json
	{
		public static string Str(string s)
		{
			var sb = new StringBuilder("\"");
			foreach (char c in s ?? "")
			{
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
				else sb.Append(c);
			}
			return sb.Append('"').ToString();
		}
		public static string Pair(string k, string v) { return Str(k) + ":" + Str(v); }
	}

	/// <summary>
	/// Reads a scan folder into records, by what each file holds: a zip container (.ndf, .cdf, ...) by its entries,
	/// an SQLite database by its tables' rows, XML by its leaf elements, text by its lines. A record's source is
	/// the file (with entry and table) it came from.
	/// </summary>
	static class ScanReader
	{
		public static SortedDictionary<string, List<string>> ReadFolder(string folder)
		{
			var result = new SortedDictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
			if (Directory.Exists(folder))
				foreach (string f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(x => x))
					ReadFile(f, f.Substring(folder.Length).TrimStart('/', '\\'), result);
			return result;
		}

		public static void ReadFile(string file, string source, SortedDictionary<string, List<string>> result)
		{
			byte[] head = new byte[16];
			int n;
			using (var fs = File.OpenRead(file)) n = fs.Read(head, 0, head.Length);
			string magic = Encoding.ASCII.GetString(head, 0, n);
			if (magic.StartsWith("PK\u0003\u0004"))
			{
				using (var zip = ZipFile.OpenRead(file))
					foreach (var entry in zip.Entries.Where(e => e.Name != ""))
					{
						string tmp = Path.GetTempFileName();
						try
						{
							entry.ExtractToFile(tmp, true);
							ReadFile(tmp, source + "/" + entry.FullName, result);
						}
						finally { File.Delete(tmp); }
					}
			}
			else if (magic.StartsWith("SQLite format 3"))
			{
				using (var db = new SQLiteConnection("Data Source=" + file))
				{
					db.Open();
					var tables = new List<string>();
					using (var cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY name", db))
					using (var r = cmd.ExecuteReader())
						while (r.Read()) tables.Add(r.GetString(0));
					foreach (string t in tables)
					{
						var rows = Add(result, source + "/" + t);
						using (var cmd = new SQLiteCommand("SELECT * FROM \"" + t.Replace("\"", "\"\"") + "\"", db))
						using (var r = cmd.ExecuteReader())
							while (r.Read())
								rows.Add(string.Join("; ", Enumerable.Range(0, r.FieldCount).Select(i => r.GetName(i) + "=" + Convert.ToString(r.GetValue(i)))));
					}
				}
			}
			else
			{
				byte[] data = File.ReadAllBytes(file);
				var rows = Add(result, source);
				if (data.Take(8000).Contains((byte)0))
				{
					using (var sha = SHA1.Create())
						rows.Add("binary, " + data.Length + " bytes, sha1 " + BitConverter.ToString(sha.ComputeHash(data)).Replace("-", ""));
					return;
				}
				string text = Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
				XElement xml = null;
				if (text.TrimStart().StartsWith("<"))
					try { xml = XElement.Parse(text); } catch { }
				if (xml != null)
				{
					foreach (var e in xml.DescendantsAndSelf().Where(e => !e.HasElements && e.Value.Trim() != ""))
						rows.Add(string.Join("/", e.AncestorsAndSelf().Reverse().Select(x => x.Name.LocalName)) + "=" + e.Value.Trim());
				}
				else
				{
					rows.AddRange(text.Split('\n').Select(l => l.Trim()).Where(l => l != ""));
				}
			}
		}

		static List<string> Add(SortedDictionary<string, List<string>> result, string source)
		{
			if (!result.ContainsKey(source)) result[source] = new List<string>();
			return result[source];
		}

		/// <summary>Records of cur that prev lacks, per source ("Added"), and of prev that cur lacks ("Removed").</summary>
		public static List<string[]> Compare(SortedDictionary<string, List<string>> cur, SortedDictionary<string, List<string>> prev)
		{
			var changes = new List<string[]>();
			foreach (string src in cur.Keys.Union(prev.Keys, StringComparer.OrdinalIgnoreCase).OrderBy(x => x))
			{
				var c = cur.ContainsKey(src) ? cur[src] : new List<string>();
				var p = prev.ContainsKey(src) ? prev[src] : new List<string>();
				foreach (string r in c.Except(p)) changes.Add(new[] { "Added", src, r });
				foreach (string r in p.Except(c)) changes.Add(new[] { "Removed", src, r });
			}
			return changes;
		}
	}
}
