/*
 * Runs one compliance scan for an appliance and reports what changed. MonitorAppliance authorizes
 * with the backend, fetches the benchmark by passing the locally stored id, and replaces the
 * stored copy. It then reloads the benchmark from storage, so the rules come from the local
 * database even when the fetch returned nothing. The collector's changes against the stored values
 * are posted, and they are written back only after the post succeeds. All three backend calls use
 * up to MaximumRetries tries, with a growing, randomized wait through the injected delayer.
 */
using ComplianceMonitorCommunicator;
using ComplianceMonitorCommunicator.DTOs;
using ComplianceMonitorCommon;
using ComplianceMonitorDetective;
using System;
using System.Collections.Generic;
using System.Linq;
using ComplianceMonitor.Mappers;
using NLog;
using ComplianceMonitor.Models;

namespace ComplianceMonitor
{
    public class Monitor
    {
        private readonly ILogger logger;
        private readonly IComplianceMonitorCommunicator complianceMonitorCommunicator;
        private readonly ILocalStorage storage;
        private readonly IComplianceMonitorCollectorFactory collectorFactory;
        private readonly IDelayer delayer;
        /// <summary>
        /// Adds 0 to 9 seconds of jitter to each retry wait.
        /// </summary>
        private readonly Random random;

        public const int MaximumRetries = 5;
        /// <summary>
        /// The wait after failed try n is 1000 * (n * 10 + Random.Next(10)) ms. That gives 10–19 s
        /// after the first failure, 20–29 s after the second, and up to 50–59 s after the fifth.
        /// </summary>
        private const int baseDelaySeconds = 10;

        public Monitor(ILocalStorage storage, IComplianceMonitorCommunicator complianceMonitorCommunicator, IComplianceMonitorCollectorFactory collectorFactory, IDelayer delayer, ILogger logger)
        {
            this.complianceMonitorCommunicator = complianceMonitorCommunicator;
            this.storage = storage;
            random = new Random();
            this.collectorFactory = collectorFactory;
            this.delayer = delayer;
            this.logger = logger;
        }

        public Monitor(ILocalStorage storage, IComplianceMonitorCommunicator complianceMonitorCommunicator, IComplianceMonitorCollectorFactory collectorFactory, IDelayer delayer) : this(storage, complianceMonitorCommunicator, collectorFactory, delayer, LogManager.GetCurrentClassLogger()) { }

        /// <summary>
        /// Returns -1 when the backend refuses the appliance and 1 when no rules are stored.
        /// Otherwise it returns 0, even when posting the changes fails. Exceptions from backend
        /// calls, parsing or storage propagate to the caller.
        /// </summary>
        public int MonitorAppliance(string applianceId, string benchmarkType)
        {
            if (!AuthorizeAtTheBackend(applianceId))
            {
                // Cannot send data for this appliance
                return -1;
            }

            var benchmarkDto = GetBenchmarkFromExternal(benchmarkType);
            if (benchmarkDto != null)
            {
                SaveBenchmark(benchmarkDto);
            }
            // Reads back what was just saved, or the older stored copy when the fetch returned
            // null.
            benchmarkDto = LoadBenchmarkFromStorage(benchmarkType);

            // Enum.Parse and Guid.Parse throw on a stored check type or rule id that does not
            // parse, which ends the run with that exception.
            List<Rule> rules = benchmarkDto != null ? benchmarkDto.CISBenchmarkRules.Select(x => new Rule()
            {
                CheckPattern = x.CheckPattern,
                CheckType = (CheckType)Enum.Parse(typeof(CheckType), x.CheckType),
                RuleId = Guid.Parse(x.Id),
                RuleName = x.RuleName
            }).ToList() : null;

            if (rules == null || rules.Count == 0)
            {
                logger.Error("No rules to collect the data");
                return 1;
            }

            IComplianceMonitorCollector collector = collectorFactory.CreateCollector(rules);

            var scanResults = collector.Collect();
            DateTime dateTime = DateTime.UtcNow;
            Dictionary<Guid, string> previous = storage.GetPrevious(benchmarkDto.Id);
            var theChanges = collector.GetChanges(previous, scanResults, dateTime);

            // Stored values advance only after the backend accepts the post, so after a failed
            // send the next run compares against the same old values.
            if (SendTheChanges(applianceId, benchmarkDto.Id, theChanges, dateTime))
            {
                StoreTheDifferenceToResult(benchmarkDto.Id, theChanges);
            }

            return 0;
        }


        /// <summary>
        /// Returns the backend's answer from the first try that does not throw; a false answer is
        /// returned as is, not retried.
        /// </summary>
        public bool AuthorizeAtTheBackend(string applianceId)
        {
            int counter = 1;
            while (counter <= MaximumRetries)
            {
                try
                {
                    return complianceMonitorCommunicator.Authorize(applianceId);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    delayer.Delay(1000 * (counter * baseDelaySeconds + random.Next(baseDelaySeconds)));
                    counter++;
                    // After the fifth failure the exception is rethrown, but only once the last
                    // wait has run.
                    if (counter > MaximumRetries) { throw ex; }
                }
            }
            return false;
        }

        /// <summary>
        /// Passes the locally stored benchmark id, which is null when none is stored or the lookup
        /// fails.
        /// </summary>
        public CISBenchmarkDataCollectionDto GetBenchmarkFromExternal(string benchmarkType)
        {
            string id = storage.GetBenchmarkId(benchmarkType);
            int counter = 1;
            while (counter <= MaximumRetries)
            {
                try
                {
                    return complianceMonitorCommunicator.GetBenchmark(benchmarkType, id);
                }
                catch (KeyNotFoundException ex)
                {
                    logger.Error(ex);
                    throw ex;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    delayer.Delay(1000 * (counter * baseDelaySeconds + random.Next(baseDelaySeconds)));
                    counter++;
                    if (counter > MaximumRetries) { throw ex; }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces any stored benchmark of the same type. Its rules and collected values are
        /// removed first, then the new benchmark row and its rules are written. The rules are saved
        /// only if the benchmark row insert reports success.
        /// </summary>
        public void SaveBenchmark(CISBenchmarkDataCollectionDto benchmark)
        {
            if (benchmark == null)
            {
                return;
            }
            var benchmarkStored = storage.GetBenchmark(benchmark.Type);
            if (benchmarkStored != null)
            {
                storage.RemoveBenchmark(benchmarkStored.BenchmarkId);
            }
            if (storage.SaveNewBenchmark(benchmark.Id, benchmark.Type))
            {
                List<RuleModel> rules = benchmark.CISBenchmarkRules.Select(x => x.ToRuleModel(benchmark.Id)).ToList();
                storage.SaveRules(rules);
            }
        }

        public CISBenchmarkDataCollectionDto LoadBenchmarkFromStorage(string benchmarkType)
        {
            BenchmarkModel benchmarkStored = storage.GetBenchmark(benchmarkType);
            if (benchmarkStored == null)
            {
                return null;
            }
            List<RuleModel> rules = storage.LoadRules(benchmarkStored.BenchmarkId);
            return benchmarkStored.ToDto(benchmarkType, rules);
        }

        /// <summary>
        /// Returns true once the backend accepts the scan result. After MaximumRetries refused or
        /// failed posts it returns false, where the other two backend calls would throw.
        /// </summary>
        public bool SendTheChanges(string applianceId, string benchmarkId, List<TheChange> theDifferences, DateTime timestamp)
        {
            CMScanResultDto scanResult = new CMScanResultDto
            {
                ApplianceId = applianceId,
                BenchmarkId = Guid.Parse(benchmarkId),
                Rules = theDifferences.Select(d => d.ToDTO()).ToList(),
                Timestamp = timestamp
            };

            int counter = 1;
            bool successfulPost = false;
            while (counter <= MaximumRetries && !successfulPost)
            {
                try
                {
                    successfulPost = complianceMonitorCommunicator.SendConfigurationData(scanResult);
                    // A refused post counts as a failed try.
                    if (!successfulPost) { throw new Exception("The server did not accept the scan result"); }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    delayer.Delay(1000 * (counter * baseDelaySeconds + random.Next(baseDelaySeconds)));
                    counter++;
                }
            }
            return successfulPost;
        }

        /// <summary>
        /// Splits the sent changes into inserts and updates against freshly read stored values,
        /// then writes both with one UTC timestamp, separate from the one sent to the backend.
        /// Example: stored {A:"1"} with changes A="2" and B="x" gives update {A:"2"} and insert
        /// {B:"x"}.
        /// </summary>
        public void StoreTheDifferenceToResult(string benchmarkId, List<TheChange> theDifferences)
        {
            DateTime dateTime = DateTime.UtcNow;

            var previous = storage.GetPrevious(benchmarkId);
            var update = new Dictionary<Guid, string>();
            var insert = new Dictionary<Guid, string>();
            // Dictionary.Add throws if the same rule id appears twice in theDifferences.
            foreach (var theDifference in theDifferences)
            {
                if (previous.ContainsKey(theDifference.RuleId))
                {
                    // A change whose value equals the stored one is only logged, not written.
                    if (theDifference.Value != previous[theDifference.RuleId])
                    {
                        // This value differs from the previous value and we need to updated it.
                        update.Add(theDifference.RuleId, theDifference.Value);
                    }
                    else
                    {
                        logger.Debug($"Anomaly detected: ruleId={theDifference.RuleId}; PreviousValue={previous[theDifference.RuleId]}; currentValue={theDifference.Value}");
                    }
                }
                else
                {
                    // This value has not been stored before and we need to add a new one.
                    insert.Add(theDifference.RuleId, theDifference.Value);
                }
            }
            // Each rule id goes to insert or update by whether previous holds it, so the two sets
            // never share an id.
            storage.AddNewValues(insert, dateTime);
            storage.UpdateValues(update, dateTime);
        }
    }
}
