using System.Collections.Generic;
using System.Data;

namespace SQLiteWrapper
{
	/// <summary>
	/// One SQLite connection: the caller opens and closes it around each group of calls; errors are thrown.
	/// </summary>
	public interface ISQLiteDatabase
	{
		/// <summary>Does nothing when the connection is already open.</summary>
		void Open();
		void Close();
		DataTable GetDataTable(string sql);
		/// <summary>First column of the first row as text, or null when there is no row.</summary>
		string GetSingleStringValue(string sql);
		/// <summary>Runs every statement of the text; returns the rows changed.</summary>
		int ExecuteNonQuery(string sql);
		int InsertRow(string table, Dictionary<string, string> row);
		int UpdateRows(string table, Dictionary<string, string> set, string where);
		int DeleteRows(string table, string where);
	}
}
