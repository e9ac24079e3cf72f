/*
 * Runs the inspector either as a Windows service or in a console until Ctrl-C, and both paths
 * share StartService and StopService. StartService sets the working folder to the exe's folder and
 * creates the log and tmp folders. It then loads the Work settings and initializes Audit before
 * any thread exists. Finally it starts seven worker threads in a fixed order, and StopService
 * stops them in reverse.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using NetworkDetectiveInspector.Threads.Alerter;
using NetworkDetectiveInspector.Threads.CollectionRunner;
using NetworkDetectiveInspector.Threads.CommandRunner;
using NetworkDetectiveInspector.Threads.Reporter;
using NetworkDetectiveInspector.Threads.Tasks;
using NetworkDetectiveInspector.Threads.WebServiceConnector;
using NetworkDetectiveInspector.Threads.WindowsActivation;
using Utility;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// The service's entry: as a Windows service through InspectorService, or with -console (or
    /// when run interactively) in the foreground until Ctrl-C.
    /// </summary>
    public static class Program
    {
        /// <summary>The install folder (the exe's folder), without a trailing separator.</summary>
        public static string applicationPath = "";

        /// <summary>
        /// Held in static fields so StopService stops the same thread objects that StartService
        /// created.
        /// </summary>
        static CommandRunnerThread commandRunner;
        static CollectionRunnerThread collectionRunner;
        static TasksThread tasksThread;
        static IisConnectorThread iisConnector;
        static WindowsActivationThread windowsActivation;
        static ReporterThread reporter;
        static AlerterThread alerter;

        static void Main(string[] args)
        {
            // With -console, or in an interactive session, the program runs in the foreground. A
            // process started by the service manager is not interactive and goes to
            // ServiceBase.Run.
            if (MyUtility.ArgHave(args, "-console") || Environment.UserInteractive)
            {
                ManualResetEvent stop = new ManualResetEvent(false);
                // Setting e.Cancel keeps the process alive after Ctrl-C so StopService can still
                // run. The handler only signals the waiting main thread.
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                StartService();
                Console.WriteLine("NetworkDetectiveInspector running, Ctrl-C stops it.");
                stop.WaitOne();
                StopService();
                Console.WriteLine("NetworkDetectiveInspector stopped.");
            }
            else
            {
                ServiceBase.Run(new InspectorService());
            }
        }

        /// <summary>
        /// Working folder = install folder, log folders, Work settings, Audit, then the threads:
        /// the consumers before TasksThread (TaskManager builds collectionNames when a
        /// consumer first asks for a task).
        /// </summary>
        public static void StartService()
        {
            // Trailing separators are trimmed so that later joins add exactly one. Setting
            // CurrentDirectory makes relative paths resolve against the install folder.
            applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\', '/');
            Environment.CurrentDirectory = applicationPath;
            Directory.CreateDirectory(Path.Combine(applicationPath, "log", "previous"));
            Directory.CreateDirectory(Path.Combine(applicationPath, "tmp"));

            // Work.cwd must be set before Work.Load, and both must happen before any thread
            // starts, because the threads read their settings through Work.
            Work.cwd = applicationPath;
            Work.Load();
            Audit.Init();

            commandRunner = new CommandRunnerThread();
            commandRunner.Start();
            collectionRunner = new CollectionRunnerThread();
            collectionRunner.Start();
            tasksThread = new TasksThread();
            tasksThread.Start();
            iisConnector = new IisConnectorThread();
            iisConnector.Start();
            windowsActivation = new WindowsActivationThread();
            windowsActivation.Start();
            reporter = new ReporterThread();
            reporter.Start();
            alerter = new AlerterThread();
            alerter.Start();
        }

        /// <summary>In reverse order of StartService.</summary>
        public static void StopService()
        {
            alerter.Stop();
            reporter.Stop();
            windowsActivation.Stop();
            iisConnector.Stop();
            tasksThread.Stop();
            collectionRunner.Stop();
            commandRunner.Stop();
        }
    }

    public class InspectorService : ServiceBase
    {
        public InspectorService()
        {
            // The service name is read when the service object is built, which is before OnStart
            // calls Work.Load.
            ServiceName = Work.mainServiceName;
        }

        protected override void OnStart(string[] args)
        {
            Program.StartService();
        }

        protected override void OnStop()
        {
            Program.StopService();
        }
    }
}
