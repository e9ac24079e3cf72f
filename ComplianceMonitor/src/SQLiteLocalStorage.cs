/*
 * Keeps benchmarks, their rules and the last collected value per rule in an SQLite file, and
 * prepares that file before use. Each data method opens the connection, runs its statements and
 * closes it in a finally block. Queries are built as strings, lookup values go through EscapeSql,
 * and benchmark types are stored and looked up with spaces removed. Failure handling differs by
 * method. LoadRules, GetBenchmark, GetPrevious and GetBenchmarkId log and return null; GetVersion
 * returns -1; SaveNewBenchmark returns false; SaveRules logs and returns normally.
 * RemoveBenchmark, AddNewValues, UpdateValues and ApplyMigration log and rethrow.
 */
using ComplianceMonitor.Mappers;
using ComplianceMonitor.Models;
using NLog;
using SQLiteWrapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ComplianceMonitor
{
    public class SQLiteLocalStorage : ILocalStorage
    {
        private readonly NLog.ILogger logger;
        private const string extension = ".s3db";
        /// <summary>
        /// FailIfMissing=True means the file must exist before the first Open, which SelfCheck
        /// ensures by copying the template.
        /// </summary>
        private const string extraDbParamsNoPwd = "FailIfMissing=True; Connection Timeout=120;Version=3;Pooling=True;Max Pool Size=200; Journal Mode=Off; Synchronous=Full;UTF16Encoding=True;";
        private readonly ISQLiteDatabase db = null;
        private readonly string dbPath;
        private const string migrationsFolder = "SQLiteMigrations";
        private const string TemplateName = "ComplainceMonitorTemplate.s3db";

        /// <summary>
        /// Adds the .s3db extension unless it is already present: "ComplianceMonitor" becomes
        /// "ComplianceMonitor.s3db", while "x.s3db" stays as it is.
        /// </summary>
        public SQLiteLocalStorage(string dbFullpath, NLog.ILogger logger = null)
        {
            this.logger = logger ?? LogManager.GetCurrentClassLogger();
            this.dbPath = dbFullpath.EndsWith(SQLiteLocalStorage.extension) ? dbFullpath : dbFullpath + SQLiteLocalStorage.extension;
            string connString = string.Format("Data Source={0};{1}", this.dbPath, SQLiteLocalStorage.extraDbParamsNoPwd);
            this.db = new SQLiteDatabase(connString);
        }

        /// <summary>
        /// Uses the injected database as given; no path or connection string is built, so dbPath is
        /// not set.
        /// </summary>
        public SQLiteLocalStorage(ISQLiteDatabase db, NLog.ILogger logger = null)
        {
            this.logger = logger ?? LogManager.GetCurrentClassLogger();
            this.db = db;
        }

        /// <summary>
        /// Returns true once the row is inserted and false if Open or the insert throws. A failure
        /// while closing is only logged and does not change the result.
        /// </summary>
        public bool SaveNewBenchmark(string benchmarkId, string benchmarkType)
        {
            bool success;
            try
            {
                this.db.Open();
                // The type is stored without spaces so it matches GetBenchmark and GetBenchmarkId,
                // which strip spaces the same way: "CIS Windows" and "CISWindows" find the same
                // row.
                Dictionary<string, string> row = new Dictionary<string, string>
                {
                  {
                    "BenchmarkId",
                    benchmarkId
                  },

                  {
                    "Type",
                    this.RemoveSpaces(benchmarkType)
                  }
                };
                this.db.InsertRow("Benchmark", row);
                success = true;
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
                success = false;
                return success;
            }
            finally
            {
                try
                {
                this.db.Close();
                }
                catch (Exception ex)
                {
                    this.logger.Error<Exception>(ex);
                }
            }
            return success;
        }

        /// <summary>
        /// Deletes a benchmark together with its rules and their collected values, and rethrows any
        /// failure, including one while closing.
        /// </summary>
        public void RemoveBenchmark(string benchmarkId)
        {
            // Rules are read before anything is deleted, because collected values are found only
            // through their rule ids. LoadRules opens and closes its own connection, so it runs
            // before this method's Open.
            List<RuleModel> rules = this.LoadRules(benchmarkId);
            try
            {
                this.db.Open();
                foreach (RuleModel ruleModel in rules)
                    this.db.DeleteRows("CollectedValues", string.Format("RuleId='{0}'", EscapeSql(ruleModel.RuleId)));
                this.db.DeleteRows("Benchmark", "BenchmarkId='" + EscapeSql(benchmarkId) + "'");
                this.db.DeleteRows("Rules", "BenchmarkId='" + EscapeSql(benchmarkId) + "'");
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
                throw;
            }
            finally
            {
                try
                {
                    this.db.Close();
                }
                catch (Exception ex)
                {
                    this.logger.Error<Exception>(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the benchmark's rules, or an empty list when none match. Returns null after
        /// logging when the query or a row conversion throws.
        /// </summary>
        public List<RuleModel> LoadRules(string benchmarkId)
        {
            try
            {
                this.db.Open();
                DataTable dataTable = this.db.GetDataTable("select * from Rules where BenchmarkId = '" + EscapeSql(benchmarkId) + "'");
                List<RuleModel> list = new List<RuleModel>();
                foreach (DataRow row in dataTable.Rows)
                    list.Add(DBHelper.ConvertDataRowToClass<RuleModel>(row));
                return list;
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
            }
            finally
            {
                try
                {
                    this.db.Close();
                }
                catch (Exception ex)
                {
                    this.logger.Error<Exception>(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first row whose type matches after spaces are removed, or null when none
        /// matches or the query fails. Returning from inside the loop still runs the finally block
        /// that closes the connection.
        /// </summary>
        public BenchmarkModel GetBenchmark(string benchmarkType)
        {
            try
            {
                this.db.Open();
                DataTable dataTable = this.db.GetDataTable("select * from Benchmark where Type = '" + EscapeSql(this.RemoveSpaces(benchmarkType)) + "'");
                foreach (DataRow row in dataTable.Rows)
                    return DBHelper.ConvertDataRowToClass<BenchmarkModel>(row);
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
            }
            finally
            {
                try
                {
                    this.db.Close();
                }
                catch (Exception ex)
                {
                    this.logger.Error<Exception>(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts one CollectedValues row per entry, all with one timestamp in the "u" universal
        /// sortable format (yyyy-MM-dd HH:mm:ssZ). A failure in the loop is logged and rethrown; a
        /// failure on close is only logged.
        /// </summary>
        public void AddNewValues(Dictionary<Guid, string> scanResults, DateTime dateTime)
        {
            string dateTimeFormatted = dateTime.ToString("u");
            try
            {
                this.db.Open();
                foreach (KeyValuePair<Guid, string> scanResult in scanResults)
                {
                    Dictionary<string, string> row = new Dictionary<string, string>
                    {
                      {
                        "RuleId",
                        scanResult.Key.ToString()
                      },
                      {
                        "Value",
                        scanResult.Value.ToString()
                      },
                      {
                        "Timestamp",
                        dateTimeFormatted
                      }
                    };
                    this.db.InsertRow("CollectedValues", row);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
                throw;
            }
            finally
            {
                try
                {
                    this.db.Close();
                }
                catch (Exception ex)
                {
                    this.logger.Error<Exception>(ex);
                }
            }
        }

        /// <summary>
        /// Inserts one Rules row per rule, without writing Id or IsDeleted. A failure stops the
        /// loop and is only logged, and the method returns normally.
        /// </summary>
        public void SaveRules(List<RuleModel> rules)
        {
            try
            {
                this.db.Open();
                foreach (RuleModel rule in rules)
                {
                    Dictionary<string, string> row = new Dictionary<string, string>
                    {
                      {
                        "RuleId",
                        rule.RuleId.ToString()
                      },
                      {
                        "Name",
                        rule.Name
                      },
                      {
                        "CheckType",
                        rule.CheckType.ToString()
                      },
                      {
                        "CheckPattern",
                        rule.CheckPattern
                      },
                      {
                        "BenchmarkId",
                        rule.BenchmarkId
                      }
                    };
                    this.db.InsertRow("Rules", row);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
            }
            finally
            {
                try
                {
                    this.db.Close();
                }
                catch (Exception ex)
                {
                    this.logger.Error<Exception>(ex);
                }
            }
        }

        /// <summary>
        /// Returns this benchmark's stored values keyed by rule GUID, found by joining
        /// CollectedValues to Rules to Benchmark. The result is empty when nothing is stored. It is
        /// null when the query, a Guid.Parse, or a duplicate rule id in ToDictionary throws. A
        /// failure in Close is not caught here.
        /// </summary>
        public Dictionary<Guid, string> GetPrevious(string benchmarkId)
        {
            Dictionary<Guid, string> previous = null;
            try
            {
                this.db.Open();
                DataTable dataTable = this.db.GetDataTable("select cv.* from CollectedValues cv inner join Rules rs on rs.RuleId = cv.RuleId inner join Benchmark bm on bm.BenchmarkId = rs.BenchmarkId where bm.BenchmarkId = '" + EscapeSql(benchmarkId) + "'");
                List<ValueModel> valueRows = new List<ValueModel>();
                foreach (DataRow row in dataTable.Rows)
                    valueRows.Add(DBHelper.ConvertDataRowToClass<ValueModel>(row));
                previous = valueRows.ToDictionary(v => Guid.Parse(v.RuleId), v => v.Value);
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
            }
            finally
            {
                this.db.Close();
            }
            return previous;
        }

        /// <summary>
        /// Rewrites RuleId, Value and Timestamp of the CollectedValues row matching each rule id,
        /// with one UpdateRows call per entry. Failures in the loop or in Close are logged and
        /// rethrown.
        /// </summary>
        public void UpdateValues(Dictionary<Guid, string> scanResults, DateTime dateTime)
        {
            try
            {
                this.db.Open();
                foreach (KeyValuePair<Guid, string> scanResult in scanResults)
                {
                    Dictionary<string, string> dictionary = new Dictionary<string, string>()
                    {
                      {
                        "RuleId",
                        scanResult.Key.ToString()
                      },
                      {
                        "Value",
                        scanResult.Value.ToString()
                      },
                      {
                        "Timestamp",
                        dateTime.ToString("u")
                      }
                    };
                    string whereStatement = "RuleId = '" + dictionary["RuleId"] + "'";
                    this.db.UpdateRows("CollectedValues", dictionary, whereStatement);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
                throw;
            }
            finally
            {
                try
                {
                    this.db.Close();
                }
                catch (Exception ex)
                {
                    this.logger.Error<Exception>(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates the database from the template when the file is missing, then brings its schema
        /// up to date with numbered scripts.
        /// </summary>
        public void SelfCheck()
        {
            if (!File.Exists(this.dbPath))
            {
                try
                {
                    string directoryName = Path.GetDirectoryName(this.dbPath);
                    if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                        Directory.CreateDirectory(directoryName);
                    // The template comes from the current directory if its path ends with
                    // "monitors", otherwise from a monitors subfolder of it.
                    string templateFolder = Directory.GetCurrentDirectory().EndsWith("monitors") ? Directory.GetCurrentDirectory() : Path.Combine(Directory.GetCurrentDirectory(), "monitors");
                    string sourceFileName = Path.Combine(templateFolder, TemplateName);
                    this.logger.Debug("Restore the database " + this.dbPath + " from the template " + sourceFileName);
                    File.Copy(sourceFileName, this.dbPath);
                }
                catch (Exception ex)
                {
                    this.logger.Error(ex, "Copy database template to " + this.dbPath + " failed.");
                    throw;
                }
            }
            // GetVersion yields -1 when the Meta table cannot be read, so every numbered script
            // then runs.
            int currentMigration = this.GetVersion();
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            path = Path.Combine(path, migrationsFolder);
            // In numeric order, so script 10 runs after script 2.
            foreach (string file in Directory.GetFiles(path).OrderBy(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out int n) ? n : int.MaxValue))
            {
                string withoutExtension = Path.GetFileNameWithoutExtension(file);
                int migrationNumber;
                // Only files named by a plain integer above the current version run. For version 3
                // and files named 1 to 5, only 4 and 5 apply. Files with other names sort last and
                // are skipped.
                if (int.TryParse(withoutExtension, out migrationNumber) && migrationNumber > currentMigration)
                {
                    string migrationCommand = string.Empty;
                    this.logger.Debug(string.Format("Apply migration {0}", migrationNumber));
                    try
                    {
                        migrationCommand = File.ReadAllText(file);
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex, "Read file " + file + " failed");
                        throw;
                    }
                    try
                    {
                        // Each script runs on its own Open and Close. A failure rethrows and stops
                        // the remaining scripts, while earlier ones stay applied.
                        this.ApplyMigration(migrationCommand);
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex, "Applying migration " + file + " failed");
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the id of the first benchmark row of that type, with spaces removed, or null
        /// when the query throws. A Close failure is not caught here.
        /// </summary>
        public string GetBenchmarkId(string benchmarkType)
        {
            string benchmarkId = null;
            try
            {
                this.db.Open();
                benchmarkId = this.db.GetSingleStringValue("select BenchmarkId from Benchmark where Type = '" + EscapeSql(this.RemoveSpaces(benchmarkType)) + "' Limit 1;");
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
            }
            finally
            {
                this.db.Close();
            }
            return benchmarkId;
        }

        private void ApplyMigration(string migrationCommand)
        {
            try
            {
                this.db.Open();
                this.db.ExecuteNonQuery(migrationCommand);
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
                throw;
            }
            finally
            {
                this.db.Close();
            }
        }

        /// <summary>
        /// Reads Version from the first Meta row. The value is unboxed as long, the integer type
        /// SQLite returns, before narrowing to int. An empty table, a missing column or any other
        /// failure gives -1.
        /// </summary>
        public int GetVersion()
        {
            try
            {
                this.db.Open();
                DataTable dataTable = this.db.GetDataTable("select * from Meta");
                DataRow row = dataTable.Rows[0];
                long version = (long)row[dataTable.Columns["Version"]];
                return (int)version;
            }
            catch (Exception ex)
            {
                this.logger.Error<Exception>(ex);
                return -1;
            }
            finally
            {
                this.db.Close();
            }
        }

        /// <summary>
        /// Removes only the space character, not tabs or other whitespace; a null input throws.
        /// </summary>
        private string RemoveSpaces(string input)
        {
            return input.Replace(" ", string.Empty);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal: a'b
        /// becomes a''b. A null value is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
