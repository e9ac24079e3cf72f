/*
 * Tests three helpers that keep dark-web result tables in a SQLite file inside a per-test temp
 * folder. Each test opens the file through SQLiteHelper's SQLiteDatabase and has a helper create,
 * fill, clear or drop its table, expecting an empty string back from each call. The rows are then
 * read back through a separate plain SQLiteConnection. Rows joins each row's columns with a pipe
 * so that whole rows compare as strings, and NULL columns show as empty fields.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using NetworkDetectiveHelper.DarkWebForCaraNoSubscription;
using NetworkDetectiveHelper.DarkWebForCaraNoSubscriptionCollectionDetails;
using NetworkDetectiveHelper.DarkWebId;
using Xunit;

namespace Security.Tests.NetworkDetectiveHelper
{
	public class DarkWebTests : IDisposable
	{
		/// <summary>
		/// The GUID in the folder name keeps tests apart, and Dispose deletes the folder
		/// recursively.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "ndh-" + Guid.NewGuid().ToString("N"));
		private readonly string dbPath;

		public DarkWebTests()
		{
			Directory.CreateDirectory(dir);
			dbPath = Path.Combine(dir, "darkweb.s3db");
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private SQLiteHelper.SQLiteDatabase OpenDb()
		{
			var db = new SQLiteHelper.SQLiteDatabase("Data Source=" + dbPath + ";Version=3;");
			db.Open();
			return db;
		}

		// Reads through a second connection, so only committed rows show.
		private List<string> Rows(string sql)
		{
			var rows = new List<string>();
			using (var c = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
			{
				c.Open();
				using (var cmd = new SQLiteCommand(sql, c))
				using (var r = cmd.ExecuteReader())
					while (r.Read())
						rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r[i].ToString())));
			}
			return rows;
		}

		[Fact]
		public void DarkWebIdTableIsCreatedFilledClearedAndDropped()
		{
			var db = OpenDb();
			var helper = new DarkWebIdHelper();
			Assert.Equal("", helper.CreateDarkWebIdTable(db));
			var list = new List<DarkWebIdObject>
			{
				new DarkWebIdObject { Email = "o'brien@example.com", EmailDomain = "example.com", Password = "p\"w", CompromiseDate = "2024-01-02", Source = "paste", FromObject = "x" },
				new DarkWebIdObject { Email = "b@example.com" }
			};
			Assert.Equal("", helper.InsertDarkWebIdRows(db, list));
			// The second object sets only Email, so its other five columns read back empty.
			Assert.Equal(new[] { "1|o'brien@example.com|example.com|p\"w|2024-01-02|paste|x", "2|b@example.com|||||" },
				Rows("SELECT id, Email, EmailDomain, Password, CompromiseDate, Source, FromObject FROM darkwebid ORDER BY id"));

			Assert.Equal("", helper.ClearDarkWebIdTable(db));
			Assert.Empty(Rows("SELECT * FROM darkwebid"));
			Assert.Equal("", helper.DropDarkWebIdTable(db));
			var names = new List<string>();
			// GetAllTableNames fills the list that is passed by ref.
			db.GetAllTableNames(ref names);
			Assert.DoesNotContain(DarkWebIdHelper.DARKWEBID_TABLE_NAME, names);
		}

		[Fact]
		public void CreateAddsMissingColumnsToAnOlderTableAndKeepsItsRows()
		{
			using (var c = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
			{
				c.Open();
				// An older table with only id and Email and one row is built first, outside the
				// helper.
				new SQLiteCommand("CREATE TABLE darkwebid (id INTEGER PRIMARY KEY NOT NULL, Email TEXT); INSERT INTO darkwebid (Email) VALUES ('old@example.com')", c).ExecuteNonQuery();
			}
			var db = OpenDb();
			var helper = new DarkWebIdHelper();
			// Create on an existing table adds the missing columns instead of replacing the table,
			// so the old row survives with an empty Source.
			Assert.Equal("", helper.CreateDarkWebIdTable(db));
			helper.InsertDarkWebIdRows(db, new List<DarkWebIdObject> { new DarkWebIdObject { Email = "new@example.com", Source = "s" } });
			Assert.Equal(new[] { "old@example.com|", "new@example.com|s" }, Rows("SELECT Email, Source FROM darkwebid ORDER BY id"));
		}

		[Fact]
		public void DarkWebForCaraNoSubscriptionTableIsCreatedFilledAndCleared()
		{
			var db = OpenDb();
			var helper = new DarkWebForCaraNoSubscriptionHelper();
			// Clearing before the table exists still reports success.
			Assert.Equal("", helper.ClearDarkWebForCaraNoSubscriptionTable(db));
			Assert.Equal("", helper.CreateDarkWebForCaraNoSubscriptionTable(db));
			var list = new List<DarkWebForCaraNoSubscriptionObject>
			{
				new DarkWebForCaraNoSubscriptionObject("example.com", "{\"hits\":2}"),
				new DarkWebForCaraNoSubscriptionObject("example.org", "")
			};
			Assert.Equal("", helper.InsertDarkWebForCaraNoSubscriptionRows(db, list));
			// The rows go into the idAgent table, and an empty result string is stored as empty.
			Assert.Equal(new[] { "example.com|{\"hits\":2}", "example.org|" }, Rows("SELECT domain, results FROM idAgent ORDER BY id"));

			Assert.Equal("", helper.ClearDarkWebForCaraNoSubscriptionTable(db));
			Assert.Empty(Rows("SELECT * FROM idAgent"));
		}

		[Fact]
		public void CollectionDetailsTableIsCreatedFilledAndCleared()
		{
			var db = OpenDb();
			var helper = new DarkWebForCaraNoSubscriptionCollectionDetailsHelper();
			Assert.Equal("", helper.CreateDarkWebForCaraNoSubscriptionCollectionDetailsTable(db));
			// The factory turns one run date into property/value objects; here that is a single
			// row keyed by the run-date property.
			var list = DarkWebForCaraNoSubscriptionCollectionDetailsObject.GetDarkWebForCaraNoSubscriptionCollectionDetailsObjects("2024-05-06 07:08:09Z");
			Assert.Equal("", helper.InsertDarkWebForCaraNoSubscriptionCollectionDetailsRows(db, list));
			Assert.Equal(new[] { "darkWebForCaraNoSubscriptionRunDateFormattedUtc|2024-05-06 07:08:09Z" },
				Rows("SELECT property, value FROM darkWebForCaraNoSubscriptionCollectionDetails"));

			Assert.Equal("", helper.ClearDarkWebForCaraNoSubscriptionCollectionDetailsTable(db));
			Assert.Empty(Rows("SELECT * FROM darkWebForCaraNoSubscriptionCollectionDetails"));
		}
	}
}
