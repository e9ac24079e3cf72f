using System.Collections.Generic;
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
    }
}
