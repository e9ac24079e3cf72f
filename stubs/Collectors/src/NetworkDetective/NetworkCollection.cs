// Stand-in for the network collection engine (the Windows collector that queries Active Directory and sweeps the
// network). It pings and TCP-probes the addresses the run settings name, reads the domain's computers and users over
// LDAP when the settings give a domain controller, and writes what answered into <outbase>.s3db, reporting its
// progress the way the inspector service (009) reads it: status-ndc.txt, checkpoint.txt, collection-issues.txt.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Utility;

namespace NetworkDetective
{
	public static partial class DataCollection
	{
		/// <summary>Ports probed on each address; an address that answers on one of the first five is a computer.</summary>
		static readonly int[] probePorts = { 22, 135, 139, 445, 3389, 80, 443 };

		static readonly string[] tables = {
			"scanRecords (ip TEXT, hostname TEXT, pingable TEXT, openPorts TEXT, scanned TEXT)",
			"computers (name TEXT, ip TEXT, source TEXT)",
			"users (name TEXT, displayName TEXT, source TEXT)",
			"ad_computers (name TEXT, dn TEXT, os TEXT)",
			"ad_users (name TEXT, dn TEXT, displayName TEXT)",
			"push (target TEXT, source TEXT)",
			"domains (name TEXT, addresses TEXT)" };

		/// <summary>
		/// The network collection of the run flags (as in run.ndp): the targets of -ipranges (else the domain controller
		/// of -dc, else this computer unless -skipscanhost) less -excludeips, -skipnetwork, -netthreads; -dc with -credsuser
		/// (FQDN\user) and -credspwd, unless -skipad; each -externaldomain resolved, unless -skipwhois; -prescan.
		/// Writes workdir\outbase.s3db, status-ndc.txt, checkpoint.txt ("Main 7" when done), collection-issues.txt when a
		/// part failed, and outbase.ndf (a zip of them), or prescan.txt for a prescan. Returns the lines of status-ndc.txt.
		/// </summary>
		public static List<string> RunNetwork(string workdir, string outbase, IList<string> flags)
		{
			// The service passes Windows paths; SQLite opens them as they are.
			workdir = workdir.Replace('\\', Path.DirectorySeparatorChar);
			Directory.CreateDirectory(workdir);
			string s3db = Path.Combine(workdir, outbase + ".s3db");
			string statusFile = Path.Combine(workdir, "status-ndc.txt");
			string issuesFile = Path.Combine(workdir, "collection-issues.txt");
			bool prescan = MyUtility.ArgHave(flags, "-prescan");
			List<string> status = new List<string>();
			List<string> issues = new List<string>();
			Action<string> report = line =>
			{
				status.Add(line);
				File.WriteAllLines(statusFile, status);
				if (line.Contains("Failed"))
					issues.Add(line);
			};
			Action<int> checkpoint = step => File.WriteAllText(Path.Combine(workdir, "checkpoint.txt"), "Main " + step);

			File.Delete(s3db);
			File.Delete(issuesFile);
			checkpoint(1);
			int computers = 0, users = 0;
			using (SQLiteConnection db = new SQLiteConnection("Data Source=" + s3db))
			{
				db.Open();
				foreach (string table in tables)
					using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE " + table, db))
						cmd.ExecuteNonQuery();

				string dc = MyUtility.ArgGetString(flags, "-dc", "");
				if (dc == "" || MyUtility.ArgHave(flags, "-skipad"))
					report("Active Directory: Not applicable");
				else
				{
					try
					{
						ReadDirectory(db, dc, MyUtility.ArgGetString(flags, "-credsuser", ""), MyUtility.ArgGetString(flags, "-credspwd", ""), prescan, ref computers, ref users);
						report("Active Directory: Completed (" + computers + " computers, " + users + " users)");
					}
					catch (Exception e)
					{
						report("Active Directory: Failed with domain controller " + dc + ": " + e.Message);
					}
				}
				checkpoint(2);

				if (MyUtility.ArgHave(flags, "-skipnetwork"))
					report("Network: Not applicable");
				else
				{
					try
					{
						string ranges = MyUtility.ArgGetString(flags, "-ipranges", "");
						if (ranges == "")
							ranges = dc != "" ? dc.Split(':')[0] : MyUtility.ArgHave(flags, "-skipscanhost") ? "" : Environment.MachineName;
						List<string> ips = ExpandIpRanges(ranges);
						HashSet<string> excluded = new HashSet<string>(ExpandIpRanges(MyUtility.ArgGetString(flags, "-excludeips", "")));
						if (MyUtility.ArgHave(flags, "-skipscanhost"))
							excluded.UnionWith(NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()));
						ips = ips.Where(ip => !excluded.Contains(ip)).Distinct().ToList();
						int threads;
						if (!int.TryParse(MyUtility.ArgGetString(flags, "-netthreads", ""), out threads) || threads < 1)
							threads = 100;
						int workers, ports;
						ThreadPool.GetMinThreads(out workers, out ports);
						ThreadPool.SetMinThreads(Math.Max(workers, threads), ports);
						List<string[]> answered = new List<string[]>();
						Parallel.ForEach(ips, new ParallelOptions { MaxDegreeOfParallelism = threads }, ip =>
						{
							string[] record = Probe(ip, 1000);
							if (record != null)
								lock (answered)
									answered.Add(record);
						});
						foreach (string[] r in answered.OrderBy(r => r[0]))
						{
							Insert(db, "scanRecords", r[0], r[1], r[2], r[3], DateTime.Now.ToString("s"));
							if (r[3].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Any(p => Array.IndexOf(probePorts, int.Parse(p)) < 5))
							{
								Insert(db, "computers", r[1], r[0], "network");
								computers++;
							}
							if (prescan)
								Insert(db, "push", r[0], "network");
						}
						report("Network: Completed (" + answered.Count + " of " + ips.Count + " addresses answered)");
					}
					catch (FormatException e)
					{
						report("Network: Failed - " + e.Message);
					}
				}
				checkpoint(3);

				List<string> domains = new List<string>();
				for (int i = 0; !MyUtility.ArgHave(flags, "-skipwhois") && i + 1 < flags.Count; i++)
					if (flags[i] == "-externaldomain")
						domains.Add(flags[i + 1]);
				int resolved = 0;
				foreach (string domain in domains)
				{
					string addresses = "";
					try
					{
						addresses = string.Join(" ", Dns.GetHostAddresses(domain).Select(a => a.ToString()));
						resolved++;
					}
					catch (SocketException) { }
					Insert(db, "domains", domain, addresses);
				}
				report(domains.Count > 0 ? "External Domains: Completed (" + resolved + " of " + domains.Count + " resolved)" : "External Domains: Not applicable");
				checkpoint(4);
			}
			SQLiteConnection.ClearAllPools();

			if (issues.Count > 0)
				File.WriteAllLines(issuesFile, issues);
			List<string> files = new List<string> { s3db, statusFile, issuesFile, Path.Combine(workdir, "run.ndp") };
			if (prescan)
			{
				File.WriteAllLines(Path.Combine(workdir, "prescan.txt"), status);
				File.WriteAllText(Path.Combine(workdir, "prescan.log"), string.Join(Environment.NewLine, status) + Environment.NewLine);
			}
			else
				Zip.Compress(Path.Combine(workdir, outbase + ".ndf"), files, Path.Combine(workdir, "ndfziptmp"));
			checkpoint(7);
			return status;
		}

		/// <summary>Writes the addresses that answered in the scan database src, one a line, into ipsFile.</summary>
		public static void BuildIpsFile(string ipsFile, string src)
		{
			List<string> ips = new List<string>();
			using (SQLiteConnection db = new SQLiteConnection("Data Source=" + src.Replace('\\', Path.DirectorySeparatorChar) + ";FailIfMissing=True"))
			{
				db.Open();
				using (SQLiteCommand cmd = new SQLiteCommand("SELECT ip FROM scanRecords", db))
				using (SQLiteDataReader reader = cmd.ExecuteReader())
					while (reader.Read())
						ips.Add(reader.GetString(0));
			}
			SQLiteConnection.ClearAllPools();
			File.WriteAllLines(ipsFile, ips);
		}

		/// <summary>
		/// The addresses of a list of ranges ("a.b.c.d-e.f.g.h", "a.b.c.d-h" on the last part, "a.b.c.d/nn", single
		/// addresses and host names), separated by commas, semicolons or white space. Throws FormatException for a range
		/// that cannot be read or that holds more than 65536 addresses.
		/// </summary>
		static List<string> ExpandIpRanges(string ranges)
		{
			List<string> ips = new List<string>();
			foreach (string item in ranges.Split(new char[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] dash = item.Split('-');
				int slash = item.IndexOf('/');
				uint first, last;
				if (slash > 0)
				{
					int bits;
					if (!int.TryParse(item.Substring(slash + 1), out bits) || bits < 16 || bits > 32)
						throw new FormatException("invalid IP range " + item);
					uint mask = uint.MaxValue << (32 - bits);
					first = ToUInt(item.Substring(0, slash), item) & mask;
					last = first | ~mask;
					if (bits < 31)
					{
						first++;
						last--;
					}
				}
				else if (dash.Length == 2 && dash[0].Count(c => c == '.') == 3)
				{
					first = ToUInt(dash[0], item);
					last = dash[1].Contains(".") ? ToUInt(dash[1], item) : ToUInt(string.Join(".", dash[0].Split('.').Take(3)) + "." + dash[1], item);
				}
				else if (item.Count(c => c == '.') == 3 && item.All(c => c == '.' || char.IsDigit(c)))
					first = last = ToUInt(item, item);
				else
				{
					ips.Add(item);
					continue;
				}
				if (last < first || last - first >= 65536)
					throw new FormatException("invalid IP range " + item);
				for (uint a = first; ; a++)
				{
					ips.Add(new IPAddress(BitConverter.GetBytes(a).Reverse().ToArray()).ToString());
					if (a == last)
						break;
				}
			}
			return ips;
		}

		static uint ToUInt(string ip, string range)
		{
			IPAddress address;
			if (ip.Count(c => c == '.') != 3 || !IPAddress.TryParse(ip, out address) || address.AddressFamily != AddressFamily.InterNetwork)
				throw new FormatException("invalid IP range " + range);
			return BitConverter.ToUInt32(address.GetAddressBytes().Reverse().ToArray(), 0);
		}

		/// <summary>{ip, host name, pingable, open ports} of an address that answers a ping or a probed port, else null.</summary>
		static string[] Probe(string ip, int timeoutMs)
		{
			bool pingable = false;
			try
			{
				using (Ping ping = new Ping())
					pingable = ping.Send(ip, timeoutMs).Status == IPStatus.Success;
			}
			catch { }
			TcpClient[] clients = probePorts.Select(p => new TcpClient()).ToArray();
			Task[] connects = probePorts.Select((port, i) => clients[i].ConnectAsync(ip, port)).ToArray();
			try
			{
				Task.WaitAll(connects, timeoutMs);
			}
			catch (AggregateException) { }
			List<int> open = probePorts.Where((port, i) => connects[i].Status == TaskStatus.RanToCompletion).ToList();
			foreach (TcpClient client in clients)
				client.Close();
			if (!pingable && open.Count == 0)
				return null;
			string name = ip;
			try
			{
				name = Dns.GetHostEntry(ip).HostName;
			}
			catch { }
			return new string[] { ip, name, pingable.ToString(), string.Join(" ", open.OrderBy(p => p)) };
		}

		/// <summary>
		/// The computers and users under the domain of user (FQDN\user) on the domain controller dc (host or host:port):
		/// into ad_computers and ad_users, and into computers and users unless it is a prescan, where computers go to push.
		/// </summary>
		static void ReadDirectory(SQLiteConnection db, string dc, string user, string pwd, bool prescan, ref int computers, ref int users)
		{
			string[] parts = user.Split(new char[] { '\\' }, 2);
			if (parts.Length < 2)
				throw new FormatException("the user must be given as FQDN\\user");
			string domainDn = "DC=" + string.Join(",DC=", parts[0].Split('.'));
			// Windows binds FQDN\user (negotiated); Mono's LDAP client binds a distinguished name, the user's entry.
			bool mono = Type.GetType("Mono.Runtime") != null;
			using (DirectoryEntry root = new DirectoryEntry("LDAP://" + dc + "/" + domainDn, mono ? "CN=" + parts[1] + ",CN=Users," + domainDn : user, pwd,
				mono ? AuthenticationTypes.None : AuthenticationTypes.Secure))
			using (DirectorySearcher searcher = new DirectorySearcher(root, "(|(objectClass=computer)(objectClass=person))"))
			{
				foreach (SearchResult r in searcher.FindAll())
				{
					Func<string, string> value = name => r.Properties.Contains(name) && r.Properties[name].Count > 0 ? r.Properties[name][0].ToString() : "";
					string dn = r.Path.Substring(r.Path.IndexOf('/', "LDAP://".Length) + 1);
					string name = value("sAMAccountName") != "" ? value("sAMAccountName").TrimEnd('$') : value("cn");
					if (r.Properties["objectClass"].Cast<object>().Any(c => c.ToString() == "computer"))
					{
						Insert(db, "ad_computers", name, dn, value("operatingSystem"));
						if (prescan)
							Insert(db, "push", name, "ad");
						else
							Insert(db, "computers", name, "", "ad");
						computers++;
					}
					else
					{
						Insert(db, "ad_users", name, dn, value("displayName"));
						if (!prescan)
							Insert(db, "users", name, value("displayName"), "ad");
						users++;
					}
				}
				// Mono's LDAP client may abort the runtime when it closes a connection bound with credentials; bound anonymously it does not.
				object conn = typeof(DirectorySearcher).GetField("_conn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(searcher);
				conn?.GetType().GetMethod("Bind", new Type[] { typeof(string), typeof(string) }).Invoke(conn, new object[] { null, null });
			}
		}

		static void Insert(SQLiteConnection db, string table, params string[] values)
		{
			using (SQLiteCommand cmd = new SQLiteCommand(db))
			{
				cmd.CommandText = "INSERT INTO " + table + " VALUES (" + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")";
				for (int i = 0; i < values.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, values[i]);
				cmd.ExecuteNonQuery();
			}
		}
	}
}
