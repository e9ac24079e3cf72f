/*
 * Keeps one SQLite table, named idAgent, with a domain and a results text per row: one method
 * hands its schema to the database, one empties it if it exists, and one writes a list of
 * DarkWebForCaraNoSubscriptionObject rows under one transaction. Failure comes back only as the
 * caught exception's message, and success as an empty string.
 */
using System;
using System.Collections.Generic;

namespace NetworkDetectiveHelper.DarkWebForCaraNoSubscription
{
    public class DarkWebForCaraNoSubscriptionHelper
    {
        public const string DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_TABLE_NAME = "idAgent";

        public string CreateDarkWebForCaraNoSubscriptionTable(SQLiteHelper.SQLiteDatabase db)
        {
            try
            {
                var tableSchema = new Dictionary<string, Dictionary<string, string>>();

                string tableName = DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_TABLE_NAME;
                tableSchema.Add(tableName, new Dictionary<string, string>());
                // The schema maps table name to column name and SQL type; a repeated column key
                // would make Dictionary.Add throw, and that message would be returned instead.
                tableSchema[tableName].Add("id", "INTEGER PRIMARY KEY NOT NULL");
                tableSchema[tableName].Add("domain", "TEXT");
                tableSchema[tableName].Add("results", "TEXT");
                db.UpdateDatabase(tableSchema);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

        public string ClearDarkWebForCaraNoSubscriptionTable(SQLiteHelper.SQLiteDatabase db)
        {
            try
            {
                List<string> listTableNames = new List<string>();
                db.GetAllTableNames(ref listTableNames);
                // Contains is case-sensitive, so a name the database reports in other casing skips
                // the delete and still returns an empty string.
                if (listTableNames.Contains(DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_TABLE_NAME))
                {
                    int countDeleted = 0;
                    string sqlclear = "delete from " + DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_TABLE_NAME;
                    db.ExecuteNonQuery(sqlclear, ref countDeleted);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

        public string InsertDarkWebForCaraNoSubscriptionRows(SQLiteHelper.SQLiteDatabase db, List<DarkWebForCaraNoSubscriptionObject> list)
        {
            try
            {
                using var transaction = db.GetTransaction();
                // An empty list commits an empty transaction; a null list throws here and its
                // message is returned.
                foreach (DarkWebForCaraNoSubscriptionObject o in list)
                {
                    SqliteHelper.ObjectToDatabase(
                        db, DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_TABLE_NAME, o, "");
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
