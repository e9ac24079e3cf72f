/*
 * Starts one service set up for reporting and alerting and drives requests into it. The
 * constructor picks a free port and points the service's config at it. It then makes a self-signed
 * certificate and registers it with cert-sync under a private HOME. It starts the backend's TLS
 * and SMTP listeners, runs the tools install script, and only then starts the service. Queue hands
 * a schedule or alert config to the device as a backend command and blocks until the matching
 * thread has finished it, so tests can check results right after it returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Security.Tests.NetworkDetectiveInspector
{
	/// <summary>
	/// The service with what its Reporter and Alerter need, as the README says: the stand-in backend also over TLS
	/// (its certificate trusted by the service's Mono through cert-sync in the service's HOME), the stand-in
	/// ReportGenerator/AlertGenerator installed, and a portal user at the backend.
	/// </summary>
	public sealed class ReportingRun : IDisposable
	{
		public readonly InspectorRun Run;
		public const string User = "reporter@msp.test";
		public const string Password = "pw-1";
		/// <summary>The stand-in's SMTP receiver, a site's own mail server.</summary>
		public readonly int SmtpPort;

		public ReportingRun()
		{
			// Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
			// that the backend can bind that port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int tlsPort = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Run = new InspectorRun(new Dictionary<string, string>() { { "wcfHost", "127.0.0.1:" + tlsPort } });
			string cfg = Run.File_("NetworkDetectiveInspector.exe.config");
			// The shipped config names the default port, which the replacement turns into the
			// chosen one.
			File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("127.0.0.1:8086", "127.0.0.1:" + tlsPort));

			string home = Run.File_("home");
			Directory.CreateDirectory(home);
			// A key and certificate for the loopback IP, valid for two days. The IP subjectAltName
			// lets the TLS name check pass for an IP. The pair is packed into a pfx with an empty
			// password using SHA1 and 3DES, then synced into the user store under this HOME.
			Sh(home, "openssl req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1"
				+ " && openssl pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1"
				+ " && HOME=" + home + " cert-sync --user cert.pem");
			// The service gets the same HOME so that its Mono finds the certificate synced above.
			Run.Env["HOME"] = home;
			Run.Backend.StartTls(tlsPort, new X509Certificate2(Path.Combine(home, "cert.pfx"), ""));
			Run.Backend.ReportUsers[User] = Password;
			SmtpPort = Run.Backend.StartSmtp(0);

			string root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test binaries until a folder holding stubs/Tools/install.sh is
			// found; TrimEnd drops a trailing slash so that GetDirectoryName really moves one
			// level up.
			while (!File.Exists(Path.Combine(root, "stubs", "Tools", "install.sh")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			Sh(root, "stubs/Tools/install.sh " + Run.Dir);
			Run.Start();
		}

		static void Sh(string dir, string cmd)
		{
			// Runs cmd through bash -c in dir, escaping its double quotes; a non-zero exit throws
			// with the command and its output.
			var psi = new ProcessStartInfo("bash", "-c \"" + cmd.Replace("\"", "\\\"") + "\"") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (var p = Process.Start(psi))
			{
				string err = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0) throw new Exception(cmd + ": " + err);
			}
		}

		/// <summary>
		/// The backend hands the file to the device with a filetoinspector command (as the portal does); waits until the
		/// service answered it, then until the thread that takes it from its queue has finished it.
		/// </summary>
		public int Queue(string filename, string xml, string siteName, params string[] siteParams)
		{
			var sp = new List<KeyValuePair<string, string>>();
			// Pairs siteParams as name then value, and an odd last element is ignored; for
			// example, a, b, c adds only a=b.
			for (int i = 0; i + 1 < siteParams.Length; i += 2) sp.Add(new KeyValuePair<string, string>(siteParams[i], siteParams[i + 1]));
			int id;
			lock (Run.Backend.Lock)
			{
				// The command and its file are added under one lock, so the service cannot fetch
				// the command before the file is there.
				id = Run.Backend.AddCommand(Run.DeviceId, "filetoinspector", new[] { new KeyValuePair<string, string>("filename", filename) }, siteName, sp);
				Run.Backend.ScanFiles[id.ToString()] = Encoding.UTF8.GetBytes(xml);
			}
			var c = Run.Backend.GetCommand(id);
			// First wait: the device has answered the command at all.
			InspectorRun.Assert(() => { lock (Run.Backend.Lock) return c.StatusHistory.Count > 0; }, 60, "filetoinspector was not answered");
			// alert.config goes to the alerter thread and every other file name to the reporter.
			string thread = filename == "alert.config" ? "alerter" : "reporter";
			string queued = Path.Combine(Run.Dir, "tmp", thread, "queue", id + ".config");
			// Taken means the queued copy is gone and the thread's debug log shows it read a
			// config.
			InspectorRun.Assert(() => !File.Exists(queued) && File.ReadAllText(Run.File_("log/" + thread + ".dbg")).Contains(thread == "alerter" ? "Alert Config: " : "Report Config: "), 30, "not taken from the queue");
			string end = thread == "alerter" ? "Alert Config: " : "## END OF REPORTING";
			// Finished means the log has at least as many end markers as start markers; for the
			// alerter both markers are the same line, so this holds once the config is taken.
			InspectorRun.Assert(() => Count(File.ReadAllText(Run.File_("log/" + thread + ".dbg")), end) >= Count(File.ReadAllText(Run.File_("log/" + thread + ".dbg")), thread == "alerter" ? "Alert Config: " : "## START OF REPORTING"), 120, "not finished");
			return id;
		}

		static int Count(string text, string what)
		{
			int n = 0;
			// Counts overlapping matches too, since each search resumes one character after the
			// last match.
			for (int i = text.IndexOf(what); i >= 0; i = text.IndexOf(what, i + 1)) n++;
			return n;
		}

		/// <summary>A collection file as the collectors write it: a zip holding the collection's database.</summary>
		public static byte[] CollectionFile(string table, params string[] rows)
		{
			// The database is built in a temp file and then zipped, and the finally deletes the
			// file even when a step throws.
			string db = Path.GetTempFileName();
			try
			{
				using (var c = new SQLiteConnection("Data Source=" + db))
				{
					c.Open();
					// The table name goes into the SQL text as given, while row values are bound
					// as parameters.
					new SQLiteCommand("create table " + table + " (name text)", c).ExecuteNonQuery();
					foreach (string r in rows)
					{
						var cmd = new SQLiteCommand("insert into " + table + " values (@v)", c);
						cmd.Parameters.AddWithValue("@v", r);
						cmd.ExecuteNonQuery();
					}
				}
				// Clearing the pools closes pooled connections, so the database file is released
				// before it is read back.
				SQLiteConnection.ClearAllPools();
				var ms = new MemoryStream();
				using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
				{
					var e = zip.CreateEntry("collection.s3db");
					using (var s = e.Open())
					{
						byte[] b = File.ReadAllBytes(db);
						s.Write(b, 0, b.Length);
					}
				}
				return ms.ToArray();
			}
			finally { File.Delete(db); }
		}

		public object AuditValue(string sql, object id)
		{
			using (var c = new SQLiteConnection("Data Source=" + Run.File_("audit.s3db")))
			{
				c.Open();
				var cmd = new SQLiteCommand(sql, c);
				cmd.Parameters.AddWithValue("@id", id);
				return cmd.ExecuteScalar();
			}
		}

		public void Dispose()
		{
			Run.Dispose();
		}
	}
}
