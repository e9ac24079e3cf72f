using System;
using System.Collections.Generic;
using System.Diagnostics;
using NetworkDetectiveInspector.Threads.Tasks;
using Utility;

namespace NetworkDetectiveInspector.Threads.CollectionRunner
{
    /// <summary>
    /// Takes the collection tasks from TaskManager and runs them through the Collections classes.
    /// Shape only until issue 10 writes it.
    /// </summary>
    public class CollectionRunnerThread
    {
        public Log log = null;
        public static bool collectionCanceled = false;
        public static bool collectionTimedOut = false;

        public void Start()
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.Start");
        }

        public void Stop()
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.Stop");
        }

        public void ChangeStatusAndStats(Task task, string status)
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.ChangeStatusAndStats");
        }

        public static void StartCollectionCommonTasks(string workdir, Task task, Log log)
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.StartCollectionCommonTasks");
        }

        public static string GetElapsedTime(Stopwatch sw)
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.GetElapsedTime");
        }

        public static void SaveForSite(Task task, string workdir, Log log)
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.SaveForSite");
        }

        public static void EndCollectionWrapperGeneric(Task task, string endStatusResults = "")
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.EndCollectionWrapperGeneric");
        }

        public static void CreateFailedResultFile(Log log, Task task, string workdir, string msg)
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.CreateFailedResultFile");
        }

        public static void SaveScanForTroubleshooting(Task task, string workdir)
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.SaveScanForTroubleshooting");
        }

        public static List<string> GetFlagListFromTask(Task task)
        {
            throw new NotImplementedException("issue 10: CollectionRunnerThread.GetFlagListFromTask");
        }
    }
}
