/*
 * Implements ISQLiteDatabase over one System.Data.SQLite connection kept for the object's life.
 * Open skips reopening an open connection. Reads go through a data adapter or ExecuteScalar.
 * Writes build SQL text with string.Format, inserting table names, column names and where clauses
 * as given. InsertRow and UpdateRows bind the values as @name parameters through Execute. Errors
 * reach the caller as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace SQLiteWrapper
{
	/// <summary>
	/// ISQLiteDatabase on System.Data.SQLite. Column values go in as parameters; table names and where
	/// clauses come from the caller as they are.
	/// </summary>
	public class SQLiteDatabase : ISQLiteDatabase
	{
		private readonly SQLiteConnection connection;

		public SQLiteDatabase(string connectionString)
		{
			connection = new SQLiteConnection(connectionString);
		}

		public void Open()
		{
			if (connection.State != ConnectionState.Open)
				connection.Open();
		}

		public void Close()
		{
			connection.Close();
		}

		public DataTable GetDataTable(string sql)
		{
			DataTable table = new DataTable();
			using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, connection))
				adapter.Fill(table);
			return table;
		}

		public string GetSingleStringValue(string sql)
		{
			using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
			{
				object value = cmd.ExecuteScalar();
				// ExecuteScalar gives null when there is no row and DBNull when the first cell is
				// NULL, and both become null here.
				return value == null || value == DBNull.Value ? null : Convert.ToString(value);
			}
		}

		public int ExecuteNonQuery(string sql)
		{
			using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
				return cmd.ExecuteNonQuery();
		}

		public int InsertRow(string table, Dictionary<string, string> row)
		{
			string sql = string.Format("insert into {0} ({1}) values ({2})", table, string.Join(", ", row.Keys), string.Join(", ", row.Keys.Select(k => "@" + k)));
			return Execute(sql, row);
		}

		public int UpdateRows(string table, Dictionary<string, string> set, string where)
		{
			// For set {a:"1", b:"x"} and where "id = 3" this gives "update t set a = @a, b = @b
			// where id = 3".
			string sql = string.Format("update {0} set {1} where {2}", table, string.Join(", ", set.Keys.Select(k => k + " = @" + k)), where);
			return Execute(sql, set);
		}

		public int DeleteRows(string table, string where)
		{
			return ExecuteNonQuery(string.Format("delete from {0} where {1}", table, where));
		}

		private int Execute(string sql, Dictionary<string, string> values)
		{
			using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
			{
				foreach (KeyValuePair<string, string> value in values)
					cmd.Parameters.AddWithValue("@" + value.Key, value.Value);
				return cmd.ExecuteNonQuery();
			}
		}
	}
}
