/*
 * Manages the darkwebid SQLite table, whose text columns mirror the fields of DarkWebIdObject:
 * methods hand its schema to the database, delete all its rows when it exists, drop it, and insert
 * a list of objects in one transaction. Clearing keeps the table and deletes only rows, while
 * dropping goes through DropTable without checking that the table exists.
 */
using System;
using System.Collections.Generic;

namespace NetworkDetectiveHelper.DarkWebId
{
    /// <summary>
    /// Each public method returns the message of an exception it catches and an empty string otherwise;
    /// the error text the SQLiteDatabase calls return is not passed on.
    /// </summary>
    public class DarkWebIdHelper
    {
        public const string DARKWEBID_TABLE_NAME = "darkwebid";

        public string CreateDarkWebIdTable(SQLiteHelper.SQLiteDatabase db)
        {
            try
            {
                var tableSchema = new Dictionary<string, Dictionary<string, string>>();

                string tableName = DARKWEBID_TABLE_NAME;
                tableSchema.Add(tableName, new Dictionary<string, string>());
                // The six TEXT columns after id have the same names as DarkWebIdObject's six
                // fields; keep the two in step when either changes.
                tableSchema[tableName].Add("id", "INTEGER PRIMARY KEY NOT NULL");
                tableSchema[tableName].Add("Email", "TEXT");
                tableSchema[tableName].Add("EmailDomain", "TEXT");
                tableSchema[tableName].Add("Password", "TEXT");
                tableSchema[tableName].Add("CompromiseDate", "TEXT");
                tableSchema[tableName].Add("Source", "TEXT");
                tableSchema[tableName].Add("FromObject", "TEXT");

                db.UpdateDatabase(tableSchema);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

        public string ClearDarkWebIdTable(SQLiteHelper.SQLiteDatabase db)
        {
            try
            {
                List<string> listTableNames = new List<string>();
                db.GetAllTableNames(ref listTableNames);
                // With this check, clearing a table not yet created runs no SQL at all and returns
                // an empty string.
                if (listTableNames.Contains(DARKWEBID_TABLE_NAME))
                {
                    int countDeleted = 0;
                    string sqlclear = "delete from " + DARKWEBID_TABLE_NAME;
                    db.ExecuteNonQuery(sqlclear, ref countDeleted);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }
        public string DropDarkWebIdTable(SQLiteHelper.SQLiteDatabase db)
        {
            try
            {
                // Unlike clearing, no existence check is made here, so the outcome for a missing
                // table rests on DropTable alone.
                db.DropTable(DARKWEBID_TABLE_NAME);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }



        public string InsertDarkWebIdRows(SQLiteHelper.SQLiteDatabase db, List<DarkWebIdObject> list)
        {
            try
            {
                // All rows go in under one transaction; an exception before the commit skips
                // CommitTransaction, rolls the transaction back and returns its message.
                using var transaction = db.GetTransaction();
                // Rows are written in list order; an empty list commits nothing and returns an
                // empty string, and a null list throws here with its message returned.
                foreach (DarkWebIdObject o in list)
                {
                    SqliteHelper.ObjectToDatabase(db, DARKWEBID_TABLE_NAME, o, "");
                }
                db.CommitTransaction(transaction);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

    }
}
