/*
 * Keeps a property and value SQLite table: one method hands the table's schema to the database,
 * one deletes every row if the table exists, and one writes a list of
 * DarkWebForCaraNoSubscriptionCollectionDetailsObject rows under one transaction. Each returns an
 * empty string on success and the caught exception's message otherwise, so no exception reaches
 * the caller and the string must be checked.
 */
using System;
using System.Collections.Generic;

namespace NetworkDetectiveHelper.DarkWebForCaraNoSubscriptionCollectionDetails
{
    public class DarkWebForCaraNoSubscriptionCollectionDetailsHelper
    {
        public const string DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_COLLECTION_DETAILS_TABLE_NAME = "darkWebForCaraNoSubscriptionCollectionDetails";

        public string CreateDarkWebForCaraNoSubscriptionCollectionDetailsTable(SQLiteHelper.SQLiteDatabase db)
        {
            try
            {
                var tableSchema = new Dictionary<string, Dictionary<string, string>>();

                string tableName = DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_COLLECTION_DETAILS_TABLE_NAME;
                tableSchema.Add(tableName, new Dictionary<string, string>());
                // Columns are given as name to SQL type; id is the integer primary key and both
                // other columns are declared TEXT, so every value goes in as a string.
                tableSchema[tableName].Add("id", "INTEGER PRIMARY KEY NOT NULL");
                tableSchema[tableName].Add("property", "TEXT");
                tableSchema[tableName].Add("value", "TEXT");
                db.UpdateDatabase(tableSchema);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

        public string ClearDarkWebForCaraNoSubscriptionCollectionDetailsTable(SQLiteHelper.SQLiteDatabase db)
        {
            try
            {
                List<string> listTableNames = new List<string>();
                db.GetAllTableNames(ref listTableNames);
                // The existence check lets clearing run before the table is created without
                // raising an error.
                if (listTableNames.Contains(
                        DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_COLLECTION_DETAILS_TABLE_NAME))
                {
                    int countDeleted = 0;
                    // The table name is spelled out in this SQL rather than taken from the
                    // constant, so the two must be kept equal.
                    string sqlclear = "delete from darkWebForCaraNoSubscriptionCollectionDetails";
                    db.ExecuteNonQuery(sqlclear, ref countDeleted);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return "";
        }

        public string InsertDarkWebForCaraNoSubscriptionCollectionDetailsRows(
            SQLiteHelper.SQLiteDatabase db,
            List<DarkWebForCaraNoSubscriptionCollectionDetailsObject> list)
        {
            try
            {
                // An exception partway through skips the commit and returns its message.
                using var transaction = db.GetTransaction();
                // A null list throws on entering the loop, after the transaction has been opened.
                foreach (DarkWebForCaraNoSubscriptionCollectionDetailsObject o in list)
                {
                    SqliteHelper.ObjectToDatabase(
                        db, DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_COLLECTION_DETAILS_TABLE_NAME,
                        o, "");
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
