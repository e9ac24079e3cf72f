/*
 * Command-line entry point that runs one scan and turns its outcome into the exit code. With -v it
 * prints the version and exits with 0. Otherwise it reads the work directory, benchmark type,
 * backend URL and appliance id options, then opens and self-checks the local database. It wires
 * the REST communicator, collector factory and delayer into a Monitor and returns
 * MonitorAppliance's result. Any exception is logged and leaves the exit code at -1.
 */
using System;
using ComplianceMonitor.Properties;
using NLog;
using Utility;

namespace ComplianceMonitor
{
	internal class Program
	{
		private static string DbFullpath = "ComplianceMonitor";

		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		static int Main(string[] args)
		{
			if (MyUtility.ArgHave(args, "-v"))
			{
				Console.WriteLine(ComplianceMonitor.Version.version);
				return 0;
			}

			int retval = -1;
			Logger.Debug($"Scan started at {DateTime.UtcNow} with parameters: {string.Join(" ", args)}");


			try
			{
				string workDir = MyUtility.ArgGetString(args, "-workdir", "");
				string benchmarkType = MyUtility.ArgGetString(args, "-benchmarkType", "");
				string baseUrl = MyUtility.ArgGetString(args, "-baseUrl", "");
				string applianceId = MyUtility.ArgGetString(args, "-applianceId", "");

				// Without a work directory the database path is the relative name
				// ComplianceMonitor; SQLiteLocalStorage appends the .s3db extension.
				DbFullpath = string.IsNullOrEmpty(workDir) ? DbFullpath : System.IO.Path.Combine(workDir, DbFullpath);

				ILocalStorage localStorage = new SQLiteLocalStorage(DbFullpath);
				localStorage.SelfCheck();

				var complianceMonitorCommunicator = new ComplianceMonitorCommunicator.RestComplianceMonitorCommunicator(baseUrl, ComplianceMonitor.Properties.Settings.Default.SharedKey, new ComplianceMonitorCommunicator.RestSharpFactoryForIRestClient());

				Monitor monitor = new Monitor(localStorage, complianceMonitorCommunicator, new ComplianceMonitorDetective.ComplianceMonitorCollectorFactory(new ComplianceMonitorDetective.DataMiners.DataMinerFactory()), new TaskDelayer());
				retval = monitor.MonitorAppliance(applianceId, benchmarkType);
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
			finally
			{
				Logger.Debug($"Scan ended {(retval == 0 ? "with" : "without")} success at {DateTime.UtcNow}");
			}

			return retval;
		}
	}
}
