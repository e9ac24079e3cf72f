using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace SQLiteHelper
{
	/// <summary>
	/// One SQLite connection. The string-returning calls give "" on success and the error text on failure;
	/// they never throw.
	/// </summary>
	public class SQLiteDatabase
	{
		private SQLiteConnection connection;

		public SQLiteDatabase(string connectionString)
		{
			connection = new SQLiteConnection(connectionString);
		}

		public void Open()
		{
			if (connection.State != ConnectionState.Open)
				connection.Open();
		}

		/// <summary>Creates each missing table of the schema (table → column → SQL type) and adds missing columns to the others.</summary>
		public string UpdateDatabase(Dictionary<string, Dictionary<string, string>> schema)
		{
			List<string> tables = new List<string>();
			List<string> errors = new List<string> { GetAllTableNames(ref tables) };
			int count = 0;
			foreach (KeyValuePair<string, Dictionary<string, string>> table in schema)
			{
				if (!tables.Contains(table.Key, StringComparer.OrdinalIgnoreCase))
				{
					string cols = string.Join(", ", table.Value.Select(c => Quote(c.Key) + " " + c.Value));
					errors.Add(ExecuteNonQuery("CREATE TABLE " + Quote(table.Key) + " (" + cols + ")", ref count));
					continue;
				}
				List<string> have = GetColumnNamesForTable(table.Key);
				foreach (KeyValuePair<string, string> col in table.Value)
				{
					if (!have.Contains(col.Key, StringComparer.OrdinalIgnoreCase))
						errors.Add(ExecuteNonQuery("ALTER TABLE " + Quote(table.Key) + " ADD COLUMN " + Quote(col.Key) + " " + col.Value, ref count));
				}
			}
			return string.Join("; ", errors.Where(e => e != ""));
		}

		public string GetAllTableNames(ref List<string> names)
		{
			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection))
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						names.Add(reader.GetString(0));
				}
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>The table's column names; empty when the table is missing or cannot be read.</summary>
		public List<string> GetColumnNamesForTable(string table)
		{
			List<string> names = new List<string>();
			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA table_info(" + Quote(table) + ")", connection))
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						names.Add(reader["name"].ToString());
				}
			}
			catch { }
			return names;
		}

		public string ExecuteNonQuery(string sql, ref int count)
		{
			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
					count = cmd.ExecuteNonQuery();
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>Inserts one row; the values go in as parameters, a null value as ''.</summary>
		public string InsertRow(string table, Dictionary<string, string> cols, ref int count)
		{
			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand(connection))
				{
					List<string> names = cols.Keys.ToList();
					for (int i = 0; i < names.Count; i++)
						cmd.Parameters.AddWithValue("@p" + i, cols[names[i]] ?? "");
					cmd.CommandText = "INSERT INTO " + Quote(table) + " (" + string.Join(", ", names.Select(Quote)) + ") VALUES ("
						+ string.Join(", ", names.Select((n, i) => "@p" + i)) + ")";
					count = cmd.ExecuteNonQuery();
				}
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		public string DropTable(string table)
		{
			int count = 0;
			return ExecuteNonQuery("DROP TABLE IF EXISTS " + Quote(table), ref count);
		}

		public DbTransaction GetTransaction()
		{
			return connection.BeginTransaction();
		}

		public string CommitTransaction(DbTransaction transaction)
		{
			try
			{
				transaction.Commit();
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		public void Close()
		{
			connection.Close();
		}

		/// <summary>The first column of each row as an int; empty on error.</summary>
		public List<int> GetIntList(string sql)
		{
			List<int> list = new List<int>();
			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						list.Add(Convert.ToInt32(reader[0]));
				}
			}
			catch { }
			return list;
		}

		public string GetDataTable(string sql, ref DataTable dt)
		{
			try
			{
				dt = new DataTable();
				using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
				using (SQLiteDataReader reader = cmd.ExecuteReader())
					dt.Load(reader);
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>Adds the tables that have the column to names.</summary>
		public void GetTableNamesWithColumnName(ref List<string> names, string column)
		{
			List<string> tables = new List<string>();
			GetAllTableNames(ref tables);
			foreach (string table in tables)
			{
				if (GetColumnNamesForTable(table).Contains(column, StringComparer.OrdinalIgnoreCase))
					names.Add(table);
			}
		}

		/// <summary>Rows of the table matching where (all rows when where is empty).</summary>
		public string GetCountFromTable(string table, string where, ref int count)
		{
			try
			{
				string sql = "SELECT COUNT(*) FROM " + Quote(table) + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where);
				using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
					count = Convert.ToInt32(cmd.ExecuteScalar());
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>The column of the first row matching where; value stays as it was when there is none.</summary>
		public string GetStringFromDatabase(string table, string column, string where, ref string value)
		{
			try
			{
				string sql = "SELECT " + Quote(column) + " FROM " + Quote(table) + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where) + " LIMIT 1";
				using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
				{
					object v = cmd.ExecuteScalar();
					if (v != null && v != DBNull.Value)
						value = v.ToString();
				}
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>Sets the columns on the rows matching where; the values go in as parameters, a null value as ''.</summary>
		public string UpdateRows(string table, Dictionary<string, string> cols, string where, ref int count)
		{
			try
			{
				using (SQLiteCommand cmd = new SQLiteCommand(connection))
				{
					List<string> names = cols.Keys.ToList();
					for (int i = 0; i < names.Count; i++)
						cmd.Parameters.AddWithValue("@p" + i, cols[names[i]] ?? "");
					cmd.CommandText = "UPDATE " + Quote(table) + " SET " + string.Join(", ", names.Select((n, i) => Quote(n) + " = @p" + i))
						+ (string.IsNullOrEmpty(where) ? "" : " WHERE " + where);
					count = cmd.ExecuteNonQuery();
				}
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		private static string Quote(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}
	}
}
