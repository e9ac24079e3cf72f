// ssdc.exe: stand-in for the SQL server data collector. The database server here is PostgreSQL (Npgsql).
//   ssdc -file run.settings -workdir W -testfile connectionresult.txt   (SqlCollection; files relative to W)
//   ssdc -test -server S -port P -user U -pwd X [-database D]           (a connection test; or -test -file F)
// run.settings holds the flags one per line: -server, -port (5432), -user, -pwd, -database (postgres), -auth (sql),
// -outbase. The connection result, in the file and on stdout: "SUCCESS" or "FAILED", then the details.
// A collection writes <outbase>.ddf, an SQLite database of what the server shows: server, logins, databases,
// settings; with info.log, statusEvents.log and errorEvents.log in W.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Npgsql;

namespace Tools
{
	static class SqlCollector
	{
		public static int Run(Args a)
		{
			string workdir = Program.P(a.Get("-workdir", Environment.CurrentDirectory));
			Args flags = a;
			string file = a.Get("-file", "");
			if (file != "")
				flags = new Args(File.ReadAllLines(Rooted(workdir, file)).Select(l => l.Trim()));
			string testfile = a.Get("-testfile", "");
			bool testOnly = a.Has("-test");

			Directory.CreateDirectory(workdir);
			var info = new Log(testOnly ? null : Path.Combine(workdir, "info.log"));
			var status = new Log(testOnly ? null : Path.Combine(workdir, "statusEvents.log"));
			string server = flags.Get("-server", "");
			var csb = new NpgsqlConnectionStringBuilder
			{
				Host = server,
				Port = int.TryParse(flags.Get("-port", ""), out int port) ? port : 5432,
				Username = flags.Get("-user", ""),
				Password = flags.Get("-pwd", flags.Get("-password", "")),
				Database = flags.Get("-database", "postgres"),
				Timeout = 15,
				Pooling = false
			};
			string target = csb.Host + ":" + csb.Port + " as " + csb.Username;
			status.Write("Connecting to " + target);

			using (var conn = new NpgsqlConnection(csb.ConnectionString))
			{
				string result;
				try
				{
					if (flags.Get("-auth", "sql").ToLower() != "sql") throw new Exception("only SQL authentication (-auth sql) is available here");
					conn.Open();
					result = "SUCCESS" + Environment.NewLine + target + ": PostgreSQL " + conn.ServerVersion;
				}
				catch (Exception e)
				{
					result = "FAILED" + Environment.NewLine + target + ": " + e.Message;
				}
				if (testfile != "") File.WriteAllText(Rooted(workdir, testfile), result + Environment.NewLine);
				if (testOnly) Console.WriteLine(result);
				if (result.StartsWith("FAILED"))
				{
					if (!testOnly) new Log(Path.Combine(workdir, "errorEvents.log")).Write(result.Replace(Environment.NewLine, " "));
					status.Write("Connection failed.");
					return 1;
				}
				if (testOnly) return 0;

				string ddf = Path.Combine(workdir, flags.Get("-outbase", "sqlscan") + ".ddf");
				if (File.Exists(ddf)) File.Delete(ddf);
				SQLiteConnection.CreateFile(ddf);
				using (var db = new SQLiteConnection("Data Source=" + ddf))
				{
					db.Open();
					var queries = new Dictionary<string, string>
					{
						{ "server", "SELECT inet_server_addr()::text AS address, inet_server_port() AS port, version() AS version, current_user AS login, current_database() AS database" },
						{ "logins", "SELECT rolname AS name, rolsuper AS superuser, rolcanlogin AS can_login, rolcreaterole AS create_role, rolcreatedb AS create_db, rolreplication AS replication, rolvaliduntil AS valid_until FROM pg_roles ORDER BY rolname" },
						{ "databases", "SELECT d.datname AS name, r.rolname AS owner, pg_encoding_to_char(d.encoding) AS encoding, d.datallowconn AS allow_connections, CASE WHEN has_database_privilege(d.datname, 'CONNECT') THEN pg_database_size(d.datname) END AS size_bytes FROM pg_database d JOIN pg_roles r ON r.oid = d.datdba ORDER BY d.datname" },
						{ "settings", "SELECT name, setting AS value, category FROM pg_settings WHERE category LIKE 'Connections and Authentication%' OR name LIKE 'log%' ORDER BY name" }
					};
					foreach (var q in queries)
					{
						status.Write("Collecting " + q.Key + "...");
						int rows = Copy(conn, q.Value, db, q.Key);
						info.Write(q.Key + ": " + rows + " rows");
					}
				}
				status.Write("Collection complete: " + ddf);
			}
			return 0;
		}

		static string Rooted(string workdir, string file)
		{
			file = Program.P(file);
			return Path.IsPathRooted(file) ? file : Path.Combine(workdir, file);
		}

		/// <summary>Copies a query's rows into a new table of the same columns (as text).</summary>
		static int Copy(NpgsqlConnection src, string sql, SQLiteConnection dst, string table)
		{
			int count = 0;
			using (var cmd = new NpgsqlCommand(sql, src))
			using (var r = cmd.ExecuteReader())
			using (var tx = dst.BeginTransaction())
			{
				var cols = Enumerable.Range(0, r.FieldCount).Select(i => r.GetName(i)).ToList();
				using (var create = new SQLiteCommand("CREATE TABLE " + table + " (" + string.Join(", ", cols.Select(c => c + " TEXT")) + ")", dst))
					create.ExecuteNonQuery();
				using (var ins = new SQLiteCommand("INSERT INTO " + table + " VALUES (" + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ")", dst))
				{
					while (r.Read())
					{
						ins.Parameters.Clear();
						for (int i = 0; i < cols.Count; i++)
							ins.Parameters.AddWithValue("@p" + i, r.IsDBNull(i) ? (object)DBNull.Value : Convert.ToString(r.GetValue(i)));
						ins.ExecuteNonQuery();
						count++;
					}
				}
				tx.Commit();
			}
			return count;
		}
	}
}
