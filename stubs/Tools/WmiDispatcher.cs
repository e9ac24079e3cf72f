// WmiDispatcherCmdLine.exe: stand-in for the push dispatcher, which copies a collector bundle to remote Windows
// computers over WMI, runs it there and brings their files back.
//   WmiDispatcherCmdLine -settings W\settings.txt -targets W\targets.txt -workdir W -excludes W\excludes.txt
// settings.txt (key=value): selfExtractingExe, exeToRun, exeArgs, remoteExtToCollect (*.a,*.b), remoteDataFolder,
// workerThreads, ignoreSelf, remotefoldername, computertimeoutmins, wmiCred=user=pwd (repeated).
// Here only loopback addresses (127.x.x.x, ::1, localhost) answer; every other target is counted as failed without
// any traffic. A remote computer's folder is remote\<target>\<remotefoldername> beside this program: the bundle
// (a zip) is unpacked there, or, without a bundle, the collectors\ndc folder that it is built from is copied there.
// Files by the remote extensions that the run wrote or changed come back into W. W\statusSummary.txt (Computers, Success,
// Failed, Remaining) is written at the start, whenever W\dumpstatus.txt appears (which is then removed), and at the
// end; the log goes to W\logs\mainLog.txt.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Tools
{
	static class WmiDispatcher
	{
		static int total, success, failed;
		static readonly List<string> done = new List<string>();

		public static int Run(Args a, string dir)
		{
			string workdir = Program.P(a.Get("-workdir", ""));
			var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var creds = new List<string>();
			foreach (string line in File.ReadAllLines(Program.P(a.Get("-settings", ""))))
			{
				int eq = line.IndexOf('=');
				if (eq < 0) continue;
				string key = line.Substring(0, eq).Trim(), val = line.Substring(eq + 1).Trim();
				if (key.ToLower() == "wmicred") creds.Add(val);
				else settings[key] = val;
			}
			Func<string, string, string> S = (k, d) => settings.ContainsKey(k) ? settings[k] : d;
			var log = new Log(Path.Combine(workdir, "logs", "mainLog.txt"));

			var excludes = new HashSet<string>(Lines(a.Get("-excludes", "")).SelectMany(Expand), StringComparer.OrdinalIgnoreCase);
			var self = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Dns.GetHostName(), Environment.MachineName };
			foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
				foreach (var ua in nic.GetIPProperties().UnicastAddresses)
					if (!IPAddress.IsLoopback(ua.Address)) self.Add(ua.Address.ToString());
			bool ignoreSelf = S("ignoreSelf", "true").ToLower() == "true";
			var targets = Lines(a.Get("-targets", "")).SelectMany(Expand).Distinct(StringComparer.OrdinalIgnoreCase)
				.Where(t => !excludes.Contains(t) && !(ignoreSelf && self.Contains(t))).ToList();
			total = targets.Count;
			log.Write("Targets: " + total + " (" + string.Join(", ", targets) + "); collector " + S("exeToRun", "") + " " + S("exeArgs", "") + "; collecting " + S("remoteExtToCollect", ""));
			WriteStatus(workdir);

			bool running = true;
			var watcher = new Thread(() =>
			{
				string dump = Path.Combine(workdir, "dumpstatus.txt");
				while (running)
				{
					if (File.Exists(dump))
					{
						WriteStatus(workdir);
						try { File.Delete(dump); } catch { }
					}
					Thread.Sleep(500);
				}
			}) { IsBackground = true };
			watcher.Start();

			int threads = int.TryParse(S("workerThreads", ""), out int wt) && wt > 0 ? wt : 1;
			Parallel.ForEach(targets, new ParallelOptions { MaxDegreeOfParallelism = threads }, target =>
			{
				string outcome;
				bool ok = false;
				try
				{
					ok = RunOnTarget(target, dir, workdir, S, creds, log, out outcome);
				}
				catch (Exception e) { outcome = e.Message; }
				lock (done)
				{
					if (ok) success++; else failed++;
					done.Add(target + ": " + (ok ? "Success" : "Failed") + " (" + outcome + ")");
				}
				log.Write(target + ": " + (ok ? "Success" : "Failed") + " - " + outcome);
			});
			running = false;
			watcher.Join();
			WriteStatus(workdir);
			log.Write("Done. Success: " + success + ", Failed: " + failed);
			return 0;
		}

		static bool RunOnTarget(string target, string dir, string workdir, Func<string, string, string> S, List<string> creds, Log log, out string outcome)
		{
			if (!(target.ToLower() == "localhost" || (IPAddress.TryParse(target, out IPAddress ip) && IPAddress.IsLoopback(ip))))
			{
				outcome = "did not answer (only loopback addresses answer here)";
				return false;
			}
			string remote = Path.Combine(dir, "remote", target.Replace(':', '_'), S("remotefoldername", "NetworkDetective"));
			if (Directory.Exists(remote)) Directory.Delete(remote, true);
			Directory.CreateDirectory(remote);
			try
			{
				log.Write(target + ": deploying to " + remote + (creds.Count > 0 ? " as " + creds[0].Split('=')[0] : ""));
				string bundle = Path.Combine(dir, S("selfExtractingExe", ""));
				if (File.Exists(bundle) && IsZip(bundle))
					ZipFile.ExtractToDirectory(bundle, remote);
				else
					CopyTree(Path.Combine(dir, "..", "ndc"), remote);
				string exe = Path.Combine(remote, S("exeToRun", ""));
				if (!File.Exists(exe))
				{
					outcome = "the collector " + S("exeToRun", "") + " is not in the bundle";
					return false;
				}

				var before = Directory.GetFiles(remote, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.GetLastWriteTimeUtc);
				var p = new Process();
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.FileName = exe;
				p.StartInfo.Arguments = S("exeArgs", "");
				p.StartInfo.WorkingDirectory = remote;
				p.Start();
				int mins = int.TryParse(S("computertimeoutmins", ""), out int m) && m > 0 ? m : 60;
				if (!p.WaitForExit(mins * 60000))
				{
					try { p.Kill(); } catch { }
					outcome = "timed out after " + mins + " minutes";
					return false;
				}

				string dataDir = Path.Combine(remote, Program.P(S("remoteDataFolder", "")));
				var files = new List<string>();
				if (Directory.Exists(dataDir))
					foreach (string pattern in S("remoteExtToCollect", "*").Split(',').Select(x => x.Trim()).Where(x => x != ""))
						files.AddRange(Directory.GetFiles(dataDir, pattern, SearchOption.AllDirectories).Where(f => !before.ContainsKey(f) || before[f] != File.GetLastWriteTimeUtc(f)));
				foreach (string f in files.Distinct())
				{
					string dest = Path.Combine(workdir, Path.GetFileName(f));
					lock (done)
					{
						if (File.Exists(dest)) dest = Path.Combine(workdir, target.Replace(':', '_') + "-" + Path.GetFileName(f));
						File.Copy(f, dest, true);
					}
					log.Write(target + ": collected " + Path.GetFileName(dest));
				}
				outcome = "exit code " + p.ExitCode + ", " + files.Count + " file(s) collected";
				return files.Count > 0;
			}
			finally
			{
				try { Directory.Delete(Path.GetDirectoryName(remote), true); } catch { }
			}
		}

		static void WriteStatus(string workdir)
		{
			string text;
			lock (done)
			{
				text = "Computers: " + total + "\nSuccess: " + success + "\nFailed: " + failed + "\nRemaining: " + (total - success - failed) + "\n";
				foreach (string d in done) text += d + "\n";
			}
			string tmp = Path.Combine(workdir, "statusSummary.tmp");
			File.WriteAllText(tmp, text);
			File.Copy(tmp, Path.Combine(workdir, "statusSummary.txt"), true);
			File.Delete(tmp);
		}

		static IEnumerable<string> Lines(string file)
		{
			file = Program.P(file);
			return file != "" && File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l != "") : new string[0];
		}

		/// <summary>One target line as addresses: a name or address, a range "a.b.c.d-e" or "a.b.c.d-a.b.c.e", or "a.b.c.d/n".</summary>
		static IEnumerable<string> Expand(string t)
		{
			string[] r = t.Split('-');
			uint from, to;
			if (r.Length == 2 && IPv4(r[0].Trim(), out from))
			{
				string end = r[1].Trim();
				if (!IPv4(end, out to) && !(byte.TryParse(end, out byte last) && (to = (from & 0xFFFFFF00) | last) >= from)) return new[] { t };
			}
			else if (t.Contains('/') && IPv4(t.Split('/')[0], out from) && int.TryParse(t.Split('/')[1], out int bits) && bits >= 16 && bits <= 32)
			{
				uint mask = bits == 32 ? uint.MaxValue : ~(uint.MaxValue >> bits);
				from &= mask;
				to = from | ~mask;
			}
			else return new[] { t };
			var list = new List<string>();
			for (ulong i = from; i <= to && list.Count < 65536; i++)
				list.Add(new IPAddress(Enumerable.Reverse(BitConverter.GetBytes((uint)i)).ToArray()).ToString());
			return list;
		}

		static bool IPv4(string s, out uint value)
		{
			value = 0;
			if (!IPAddress.TryParse(s, out IPAddress ip) || ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork || s.Count(c => c == '.') != 3) return false;
			value = BitConverter.ToUInt32(Enumerable.Reverse(ip.GetAddressBytes()).ToArray(), 0);
			return true;
		}

		static bool IsZip(string file)
		{
			using (var fs = File.OpenRead(file)) return fs.ReadByte() == 'P' && fs.ReadByte() == 'K';
		}

		static void CopyTree(string src, string dst)
		{
			if (!Directory.Exists(src)) return;
			foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
			{
				string d = Path.Combine(dst, f.Substring(src.Length).TrimStart('/', '\\'));
				Directory.CreateDirectory(Path.GetDirectoryName(d));
				File.Copy(f, d, true);
			}
		}
	}
}
