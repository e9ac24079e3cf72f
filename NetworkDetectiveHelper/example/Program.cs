/*
 * Builds a fresh SQLite database at the first argument, or at a file in the temp folder, creates
 * the three dark-web tables through their helpers, and inserts sample rows. Any non-empty string
 * returned by a helper counts as an error and ends the run with exit code 1. Otherwise it reads
 * each table back over a separate SQLiteConnection and prints each row. It then writes an
 * AdminMessageMetaInfo to bytes, reads it back and prints its fields, and finally prints the
 * addresses of an IP range taken from the second and third arguments or from a default.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using NetworkDetectiveHelper.DarkWebForCaraNoSubscription;
using NetworkDetectiveHelper.DarkWebForCaraNoSubscriptionCollectionDetails;
using NetworkDetectiveHelper.DarkWebId;
using NetworkDetectiveHelper.Util;
using NetworkDetectiveHelper.Util.Appliance;

namespace NetworkDetectiveHelperExample
{
    /// <summary>
    /// Usage: NetworkDetectiveHelperExample.exe [database] [first-ip last-ip]. Creates the dark-web tables in a
    /// new database, inserts rows and prints them back; writes an AdminMessageMetaInfo to bytes and reads it back;
    /// expands an IP range.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string dbPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "darkweb-example.s3db");
            // File.Delete does not throw when the file is missing, so each run starts from an
            // empty database either way.
            File.Delete(dbPath);
            var db = new SQLiteHelper.SQLiteDatabase("Data Source=" + dbPath + ";Version=3;");
            db.Open();

            var darkWebId = new DarkWebIdHelper();
            var idAgent = new DarkWebForCaraNoSubscriptionHelper();
            var details = new DarkWebForCaraNoSubscriptionCollectionDetailsHelper();
            // All the calls sit in one concatenation, so each one runs even when an earlier one
            // fails, and their messages end up joined in a single string.
            string error = darkWebId.CreateDarkWebIdTable(db) + idAgent.CreateDarkWebForCaraNoSubscriptionTable(db)
                + details.CreateDarkWebForCaraNoSubscriptionCollectionDetailsTable(db)
                + darkWebId.InsertDarkWebIdRows(db, new List<DarkWebIdObject>
                {
                    new DarkWebIdObject { Email = "jane@example.com", EmailDomain = "example.com", Password = "s*****3", CompromiseDate = "2024-03-01", Source = "paste site" },
                    new DarkWebIdObject { Email = "o'neil@example.com", EmailDomain = "example.com", CompromiseDate = "2023-11-17", Source = "breach dump" }
                })
                + idAgent.InsertDarkWebForCaraNoSubscriptionRows(db, new List<DarkWebForCaraNoSubscriptionObject>
                {
                    new DarkWebForCaraNoSubscriptionObject("example.com", "2 compromised accounts")
                })
                + details.InsertDarkWebForCaraNoSubscriptionCollectionDetailsRows(db,
                    DarkWebForCaraNoSubscriptionCollectionDetailsObject.GetDarkWebForCaraNoSubscriptionCollectionDetailsObjects(DateTime.UtcNow.ToString("u")));
            // Only an empty total counts as success.
            if (error != "")
            {
                Console.WriteLine("Error: " + error);
                return 1;
            }

            Console.WriteLine("Database " + dbPath);
            // The rows are read back over a connection of its own rather than through the helper's
            // database object.
            using (var connection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
            {
                connection.Open();
                foreach (string table in new[] { DarkWebIdHelper.DARKWEBID_TABLE_NAME, DarkWebForCaraNoSubscriptionHelper.DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_TABLE_NAME,
                    DarkWebForCaraNoSubscriptionCollectionDetailsHelper.DARK_WEB_FOR_CARA_NO_SUBSCRIPTION_COLLECTION_DETAILS_TABLE_NAME })
                {
                    Console.WriteLine("Table " + table + ":");
                    // The table name is put in double quotes, the SQL way to quote an identifier.
                    using (var command = new SQLiteCommand("SELECT * FROM \"" + table + "\"", connection))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The row starts with one space and each field adds " name=value", so
                            // rows print indented by two spaces under their table line.
                            var row = new StringBuilder(" ");
                            for (int i = 0; i < reader.FieldCount; i++)
                                row.Append(" " + reader.GetName(i) + "=" + reader[i]);
                            Console.WriteLine(row);
                        }
                    }
                }
            }

            var metaInfo = new AdminMessageMetaInfo { MessageAlert = AdminMessageAlerts.ScanFailed, Recipients = "admin@example.com", Subject = "Scan failed", TimeSent = DateTime.UtcNow, SentError = "" };
            byte[] bytes = AdminMessageMetaInfo.MetaInfoToBytes(metaInfo);
            AdminMessageMetaInfo readBack = AdminMessageMetaInfo.BytesToMetaInfo(bytes);
            // ToUniversalTime comes before formatting because "u" prints the time as UTC and does
            // not convert it itself.
            Console.WriteLine("AdminMessageMetaInfo, " + bytes.Length + " bytes of XML, read back: " + readBack.GetMessageAlert()
                + " to " + readBack.Recipients + ", subject \"" + readBack.Subject + "\", sent " + readBack.TimeSent.ToUniversalTime().ToString("u"));

            // With fewer than three arguments the default range is used, so a single extra
            // argument is ignored. The default runs from the end of one /24 block into the start
            // of the next.
            var range = args.Length > 2 ? new StructIpRange(args[1], args[2]) : new StructIpRange("192.168.1.254", "192.168.2.3");
            Console.WriteLine("IP range " + range.Start + " - " + range.End + ": " + string.Join(", ", range.IpRange));
            return 0;
        }
    }
}
