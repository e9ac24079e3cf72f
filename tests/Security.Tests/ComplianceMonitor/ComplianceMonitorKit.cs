/*
 * Gives each test its own ComplianceMonitor setup. The constructor creates a fresh temp folder,
 * writes benchmarks.json with one benchmark holding the given rules and one with none, and starts
 * ComplianceBackend.Backend on a loopback port; the backend serves that file and records posted
 * results in results.jsonl. Tests then seed registry values and policy files under Dir, launch the
 * program as a separate process through Run or Scan, and read what the backend received through
 * Sent. The process environment points every external source into Dir. Dispose stops the backend
 * and deletes Dir, so it must come after the last Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using ComplianceMonitor;

namespace Security.Tests.ComplianceMonitor
{
	/// <summary>
	/// A run of ComplianceMonitor.exe against the stand-in backend on a free loopback port, with its own
	/// folder for the database, the stand-in's files, the policy tools' data and the Mono registry.
	/// </summary>
	public sealed class ComplianceMonitorKit : IDisposable
	{
		public const string BenchmarkId = "0b8a2f0e-4a55-4e43-9b1e-5f3c2e7d0001";
		/// <summary>
		/// A new GUID per kit keeps parallel kits apart; the last segment of this path is what
		/// CM_TEST_DIR passes to the child process.
		/// </summary>
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "cm-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The same encrypted key goes to the backend and, as COMPLIANCEMONITOR_SHAREDKEY, to the
		/// child process, so both agree unless a test builds its own communicator with another key.
		/// </summary>
		public readonly string Key = global::Utility.EncryptionUtil.Encrypt("test-secret");
		public readonly string BaseUrl;
		private readonly ComplianceBackend.Backend backend;

		public ComplianceMonitorKit(params object[] rules)
		{
			Directory.CreateDirectory(Dir);
			// Called with no rules, params gives an empty array, so "CIS Test Bench" is empty too;
			// "Empty Bench" gets a new random id in each kit.
			WriteBenchmarks(new { id = BenchmarkId, type = "CIS Test Bench", cisBenchmarkRules = rules }, new { id = Guid.NewGuid().ToString(), type = "Empty Bench", cisBenchmarkRules = new object[0] });
			int port = FreePort();
			BaseUrl = $"http://127.0.0.1:{port}/";
			// The backend is given "app-1", the same appliance id that Scan passes, and
			// results.jsonl, the file that Sent reads.
			backend = new ComplianceBackend.Backend(port, Path.Combine(Dir, "benchmarks.json"), Key, "app-1", Path.Combine(Dir, "results.jsonl"));
			backend.Start();
		}

		public static object Rule(int n, string checkType, string checkPattern)
		{
			// System.Text.Json writes the anonymous type's property names as the JSON keys, so
			// these names are the field names the backend serves for a rule.
			return new { id = RuleId(n).ToString(), ruleName = "rule " + n, checkType, checkPattern };
		}

		public static Guid RuleId(int n)
		{
			// "D12" pads n to the twelve digits of the last GUID group, so RuleId(3) ends in
			// 000000000003; a negative n gives a leading minus sign, and the Guid constructor then
			// throws FormatException.
			return new Guid("11111111-0000-0000-0000-" + n.ToString("D12"));
		}

		public void WriteBenchmarks(params object[] benchmarks)
		{
			// This replaces the whole file, so a call must list every benchmark still wanted.
			File.WriteAllText(Path.Combine(Dir, "benchmarks.json"), JsonSerializer.Serialize(benchmarks));
		}

		/// <summary>Sets a value in the Mono registry that the program reads (MONO_REGISTRY_PATH).</summary>
		public void SetRegistryValue(string keyPath, string name, int value)
		{
			// Each backslash-separated part of the key path becomes a lowercased folder, so
			// SOFTWARE\CMTest maps to registry/LocalMachine/software/cmtest/values.xml.
			string dir = Path.Combine(new[] { Dir, "registry", "LocalMachine" }.Concat(keyPath.ToLowerInvariant().Split('\\')).ToArray());
			Directory.CreateDirectory(dir);
			// The file is overwritten, so only the last value set for a key survives; the name
			// goes in without escaping.
			File.WriteAllText(Path.Combine(dir, "values.xml"), $"<values><value name=\"{name}\" type=\"int\">{value}</value></values>");
		}

		public void SetRegistryList(string keyPath, params string[] entries)
		{
			string dir = Path.Combine(new[] { Dir, "registry", "LocalMachine" }.Concat(keyPath.ToLowerInvariant().Split('\\')).ToArray());
			Directory.CreateDirectory(dir);
			// Entries are named "1", "2" and so on in the order given, and HtmlEncode escapes
			// characters that would break the XML; as with SetRegistryValue, the key's previous
			// values are replaced.
			File.WriteAllText(Path.Combine(dir, "values.xml"), "<values>" + string.Concat(entries.Select((e, i) => $"<value name=\"{i + 1}\" type=\"string\">{WebUtility.HtmlEncode(e)}</value>")) + "</values>");
		}

		/// <summary>Each ScanResult the stand-in received: rule id to value.</summary>
		public List<Dictionary<Guid, string>> Sent()
		{
			string results = Path.Combine(Dir, "results.jsonl");
			// Each line is one post, and its Rules array becomes a dictionary. With no file the
			// list is empty, so Sent()[0] throws if nothing was posted; a rule id repeated within
			// one post makes ToDictionary throw.
			return !File.Exists(results) ? new List<Dictionary<Guid, string>>() : File.ReadAllLines(results)
				.Select(l => JsonDocument.Parse(l).RootElement.GetProperty("Rules").EnumerateArray()
					.ToDictionary(r => r.GetProperty("RuleId").GetGuid(), r => r.GetProperty("Value").GetString()))
				.ToList();
		}

		/// <summary>Runs ComplianceMonitor.exe as its user does, from the folder holding monitors/.</summary>
		public int Run(string workingDir, out string output, params string[] args)
		{
			// The exe is the assembly that defines Monitor, taken from where the test run loaded
			// it.
			string exe = typeof(Monitor).Assembly.Location;
			bool mono = Type.GetType("Mono.Runtime") != null;
			// Each argument is wrapped in quotes so paths with spaces stay one argument; under
			// Mono the exe path itself becomes the first argument of the mono launcher.
			var startInfo = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args.Select(a => "\"" + a + "\"")))
			{
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = workingDir
			};
			// MONO_IOMAP=all makes Mono match file paths without regard to case and accept
			// backslashes, as the Windows-style paths in rules need.
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			// Rule patterns such as the temp path combined with %CM_TEST_DIR% resolve to this
			// kit's folder once the program expands the variable.
			startInfo.EnvironmentVariables["CM_TEST_DIR"] = Path.GetFileName(Dir);
			startInfo.EnvironmentVariables["COMPLIANCEMONITOR_SHAREDKEY"] = Key;
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
			startInfo.EnvironmentVariables["SECEDIT_POLICY"] = Path.Combine(Dir, "policy.inf");
			startInfo.EnvironmentVariables["AUDITPOL_POLICY"] = Path.Combine(Dir, "audit.txt");
			// The PolicyTools folder goes first on PATH so its programs are found before any
			// others of the same name; they are given policy.inf and audit.txt in Dir, which the
			// tests write.
			startInfo.EnvironmentVariables["PATH"] = PolicyTools() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
			using (Process process = Process.Start(startInfo))
			{
				// Stderr is read in the background while stdout is read to the end, so neither
				// pipe can fill and block the child; the output is stdout followed by stderr.
				var error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				output += error.Result;
				return process.ExitCode;
			}
		}

		/// <summary>The scan of the "CIS Test Bench" benchmark for app-1, with its database in Dir.</summary>
		public int Scan(string benchmarkType = "CIS Test Bench")
		{
			// Running from the exe's folder lets the program find monitors/ there, while -workdir
			// puts the database in Dir.
			return Run(Path.GetDirectoryName(typeof(Monitor).Assembly.Location), out _, "-workdir", Dir, "-benchmarkType", benchmarkType, "-baseUrl", BaseUrl, "-applianceId", "app-1");
		}

		public static int FreePort()
		{
			// Port 0 makes the OS pick a free port, and the listener is stopped at once so the
			// caller can bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static string PolicyTools()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			// This walks up from the test binaries until a stubs/PolicyTools folder appears; past
			// the root GetDirectoryName yields null or throws, so a missing folder ends in an
			// exception, not an endless loop.
			while (!Directory.Exists(Path.Combine(dir, "stubs", "PolicyTools")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			return Path.Combine(dir, "stubs", "PolicyTools");
		}

		public void Dispose()
		{
			// The backend is stopped first because it uses benchmarks.json and results.jsonl
			// inside Dir.
			backend.Stop();
			Directory.Delete(Dir, true);
		}
	}

	/// <summary>Records the waits Monitor asks for instead of waiting.</summary>
	public class RecordingDelayer : IDelayer
	{
		/// <summary>
		/// There is one entry per Delay call, in call order, so Count is the number of waits and
		/// the sequence shows the backoff.
		/// </summary>
		public readonly List<int> Delays = new List<int>();

		public void Delay(int millisecondsDelay)
		{
			Delays.Add(millisecondsDelay);
		}
	}
}
