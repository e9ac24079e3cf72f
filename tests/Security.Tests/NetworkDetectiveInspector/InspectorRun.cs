/*
 * Starts an in-process backend on a free loopback port, copies the service's binaries and
 * libraries into a fresh temporary install folder and rewrites its config so the service talks to
 * that backend as this run's device. Start then launches the service under script so it has a
 * terminal and collects its output, and Stop sends Ctrl-C through that terminal. Run queues a
 * command and polls until it is answered. Dispose stops the service and backend and deletes the
 * temporary folder; Env has to be filled before Start to take effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Backend;

namespace Security.Tests.NetworkDetectiveInspector
{
	/// <summary>
	/// Runs the service the way its README says: the stand-in backend first, then
	/// NetworkDetectiveInspector.exe -console in its own install folder, in a terminal (script), stopped by Ctrl-C.
	/// </summary>
	public sealed class InspectorRun : IDisposable
	{
		public readonly BackendServer Backend;
		public readonly string Dir;
		/// <summary>
		/// Eight hex digits of a new GUID, e.g. dev-1a2b3c4d.
		/// </summary>
		public readonly string DeviceId = "dev-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Process proc;
		/// <summary>
		/// Appended under lock(this) from the output event; Start's poll reads it without the lock.
		/// </summary>
		public string Output = "";
		/// <summary>Extra environment of the service's process.</summary>
		public readonly Dictionary<string, string> Env = new Dictionary<string, string>();

		public InspectorRun(Dictionary<string, string> settings = null, string backendCode = "reg-1")
		{
			// The backend listens on a port the OS reported as free.
			int port = FreePort();
			Backend = new BackendServer(port);
			Backend.Register(DeviceId, backendCode);
			Backend.Start();

			// The install folder sits in a folder of its own: its updater folder is ..\updater.
			Dir = Path.Combine(Path.GetTempPath(), "nda-" + Guid.NewGuid().ToString("N"), "app");
			Directory.CreateDirectory(Dir);
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			// Copies only files whose names start with a listed prefix; the service's .exe.config
			// matches the first, and it is read next.
			foreach (var f in Directory.GetFiles(bin).Where(f => new[] { "NetworkDetective", "Utility.", "System.Data.SQLite", "Newtonsoft.Json", "System.DirectoryServices.AccountManagement", "DotNetZip" }.Any(n => Path.GetFileName(f).StartsWith(n))))
				File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));

			string cfgFile = Path.Combine(Dir, "NetworkDetectiveInspector.exe.config");
			var cfg = XDocument.Parse(File.ReadAllText(cfgFile).Replace("127.0.0.1:8085", "127.0.0.1:" + port));
			// One-second polling keeps tests quick; caller settings override these defaults, and
			// each key must already exist in appSettings, or Single throws.
			var values = new Dictionary<string, string>() { { "deviceId", DeviceId }, { "registrationCode", "reg-1" }, { "usePhpPage", "false" }, { "tasksSecsPhp", "1" }, { "tasksSecsBackend", "1" } };
			foreach (var kv in settings ?? new Dictionary<string, string>()) values[kv.Key] = kv.Value;
			foreach (var kv in values)
				cfg.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == kv.Key).SetAttributeValue("value", kv.Value);
			cfg.Save(cfgFile);
		}

		public void Start()
		{
			// script -q -f -e -c runs the service in a pseudo-terminal, flushing output and
			// returning the child's exit code; the typescript goes to /dev/null.
			var psi = new ProcessStartInfo("script", "-qfec \"exec mono NetworkDetectiveInspector.exe -console\" /dev/null")
			{
				WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
			};
			// MONO_IOMAP=all lets Mono resolve Windows-style paths and differences in case.
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			foreach (var kv in Env) psi.EnvironmentVariables[kv.Key] = kv.Value;
			proc = Process.Start(psi);
			proc.OutputDataReceived += (s, e) => { lock (this) Output += e.Data + "\n"; };
			proc.BeginOutputReadLine();
			Assert(() => Output.Contains("Ctrl-C stops it"), 30, "service did not start");
		}

		/// <summary>Ctrl-C in the service's terminal; returns its exit code.</summary>
		public int Stop()
		{
			// Writes the ETX character, which the terminal turns into an interrupt for the
			// service.
			proc.StandardInput.Write("\x03");
			proc.StandardInput.Flush();
			// After 30 s the process is killed and -1 returned; the second, untimed WaitForExit
			// lets the redirected output finish before ExitCode is read.
			if (!proc.WaitForExit(30000))
			{
				proc.Kill();
				return -1;
			}
			proc.WaitForExit();
			return proc.ExitCode;
		}

		public bool WaitForExit(int ms)
		{
			return proc.WaitForExit(ms);
		}

		public string File_(string name)
		{
			return Path.Combine(Dir, name);
		}

		/// <summary>Queues a command for this device and waits until the service has answered it.</summary>
		public QueuedCommand Run(string opcode, params string[] nameValues)
		{
			var p = new List<KeyValuePair<string, string>>();
			for (int i = 0; i + 1 < nameValues.Length; i += 2) p.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
			// Unlike CommandTests.Command, this adds no SiteName and no file, and takes no lock
			// around AddCommand.
			int id = Backend.AddCommand(DeviceId, opcode, p);
			var c = Backend.GetCommand(id);
			Assert(() => { lock (Backend.Lock) return c.StatusHistory.Count > 0; }, 60, opcode + " was not answered");
			return c;
		}

		public static void Assert(Func<bool> cond, int seconds, string what)
		{
			// Checks before each 200 ms sleep, so a failing wait throws a little after the given
			// seconds.
			var end = DateTime.Now.AddSeconds(seconds);
			while (!cond())
			{
				if (DateTime.Now > end) throw new TimeoutException(what);
				Thread.Sleep(200);
			}
		}

		static int FreePort()
		{
			// Port 0 asks the OS to pick a free port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Dispose()
		{
			// Stops only a started, still-running service; errors are ignored so the backend still
			// stops and the folder is removed.
			try { if (proc != null && !proc.HasExited) Stop(); } catch { }
			Backend.Stop();
			// Deletes the nda-* parent, taking the updater folder with it.
			try { Directory.Delete(Path.GetDirectoryName(Dir), true); } catch { }
		}
	}
}
