using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace NetworkDetectiveHelper
{
    public static class SqliteHelper
    {
        /// <summary>
        /// Inserts one row into the table, one column per public instance field of the object, named as
        /// the field. Returns "" on success or the error text. The last argument is not read; every
        /// caller passes "".
        /// </summary>
        public static string ObjectToDatabase(SQLiteHelper.SQLiteDatabase db, string tableName, object row, string unused)
        {
            var cols = new Dictionary<string, string>();
            foreach (FieldInfo field in row.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                cols.Add(field.Name, field.GetValue(row)?.ToString());
            }
            int count = 0;
            return db.InsertRow(tableName, cols, ref count);
        }

        /// <summary>The column as text; "" for DBNull. trim trims it.</summary>
        public static string GetStringFromDataRow(DataRow row, string column, bool trim)
        {
            object v = row[column];
            string s = v == null || v == DBNull.Value ? "" : v.ToString();
            return trim ? s.Trim() : s;
        }

        /// <summary>The column as an int; 0 for DBNull or text that is no number.</summary>
        public static int GetIntFromDataRow(DataRow row, string column)
        {
            int i;
            int.TryParse(GetStringFromDataRow(row, column, true), out i);
            return i;
        }

        /// <summary>Opens the database file (a path with '\\' works off Windows too); it must exist.</summary>
        public static SQLiteHelper.SQLiteDatabase OpenDatabase(string path)
        {
            path = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            if (!System.IO.File.Exists(path)) throw new System.IO.FileNotFoundException("No database " + path, path);
            var db = new SQLiteHelper.SQLiteDatabase("Data Source=" + path + ";FailIfMissing=True");
            db.Open();
            return db;
        }

        /// <summary>The SQLite database file at path (not opened yet). The table the caller reads is not checked here.</summary>
        public static SQLiteHelper.SQLiteDatabase OpenDatabase(string path, string table)
        {
            return new SQLiteHelper.SQLiteDatabase("Data Source=" + path.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Unpacks a collection file (a zip holding the collection's .s3db) into tmpDir; returns the unpacked
        /// files and sets clearName to the database's path inside tmpDir ("" when there is none).
        /// </summary>
        public static List<string> ExtractS3DB(string zipped, string tmpDir, ref string clearName)
        {
            Utility.Zip.Extract(zipped, tmpDir);
            string dir = System.IO.Path.GetFullPath(tmpDir.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            List<string> files = new List<string>(System.IO.Directory.GetFiles(dir, "*", System.IO.SearchOption.AllDirectories));
            clearName = "";
            foreach (string f in files)
            {
                if (f.EndsWith(".s3db", StringComparison.OrdinalIgnoreCase))
                {
                    clearName = f.Substring(dir.Length).TrimStart(System.IO.Path.DirectorySeparatorChar);
                    break;
                }
            }
            return files;
        }
    }
}
