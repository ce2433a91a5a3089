using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService.Process;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace WcfDataService.Code.ProcessSimulation
{
    /// <summary>
    /// Reads the statistics a simulation starts from out of the process's instances and steps
    /// (read once through ProcessReader and kept for the reader's lifetime).
    /// </summary>
    internal class ProcessSimulationReader
    {
        internal ProcessSimulationReader(Project project, LogWriter log)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            Project = project;
            Log = log;
        }

        private Project Project { get; set; }

        private LogWriter Log { get; set; }

        private List<ProcessInstanceItem> Instances { get; set; }

        private List<ProcessInstanceItem> GetInstances(ProcessReaderParameters parameters)
        {
            if (Instances == null)
            {
                var instanceParameters = new ProcessReaderParameters(parameters, itemKind: ProcessItemKind.InstancesWithSteps);
                // Properties are read only when asked for; these are the ones read here.
                instanceParameters.Properties.Append(ProcessMetadata.Step.Key, ProcessMetadata.Created.Key, ProcessMetadata.Changed.Key, ProcessMetadata.IsFinished.Key);
                Instances = new ProcessReader(Project, Log).GetInstancesWithSteps(instanceParameters).ToList();
            }
            return Instances;
        }

        /// <summary>
        /// The latest change of any instance, or null when the process has none.
        /// </summary>
        public DateTime? GetLastModificationTime(ProcessReaderParameters parameters)
        {
            var times = GetInstances(parameters).Where(item => item.Changed.HasValue).Select(item => item.Changed.Value).ToList();
            return times.Count == 0 ? (DateTime?)null : times.Max();
        }

        /// <summary>
        /// The instances not finished yet, with their steps.
        /// </summary>
        public IEnumerable<ProcessInstanceItem> GetSeedingValues(ProcessReaderParameters parameters, ProcessSimulationParameters simulationParameters)
        {
            return GetInstances(parameters).Where(item => !(item.IsFinished.HasValue && item.IsFinished.Value) && item.Steps.Count > 0);
        }

        /// <summary>
        /// How many open instances stand at each step now.
        /// </summary>
        public IEnumerable<ProcessStepInstances> GetCurrentThroughputs(ProcessReaderParameters parameters, ProcessSimulationParameters simulationParameters)
        {
            return GetSeedingValues(parameters, simulationParameters)
                .Where(item => item.Step.HasValue)
                .GroupBy(item => item.Step.Value)
                .Select(group => new ProcessStepInstances { Step = group.Key, Count = group.Count() })
                .ToList();
        }

        /// <summary>
        /// For each step and each weekday/hour of the history interval: how many instances left the
        /// step in that hour (a step is left when the instance's next step is reached), as the mean
        /// over the history's hours of that weekday/hour and its standard deviation.
        /// </summary>
        public IEnumerable<ProcessStepThroughput> GetThroughputs(ProcessReaderParameters parameters, ProcessSimulationParameters simulationParameters)
        {
            var interval = simulationParameters.HistoryInterval;

            // Hour starts of the history, by weekday/hour.
            var slots = new Dictionary<ProcessStepThroughputKey, List<DateTime>>();
            for (var hour = TimeIntervalUtils.HourStart(interval.From); hour < interval.To; hour = hour.AddHours(1))
                slots.GetOrAdd(new ProcessStepThroughputKey(hour.DayOfWeek, hour.Hour), () => new List<DateTime>()).Add(hour);

            // Leavings per step and hour start.
            var counts = new Dictionary<int, Dictionary<DateTime, int>>();
            foreach (var pair in GetTransitions(parameters))
            {
                var time = pair.Value.Changed.Value;
                if (time < interval.From || time >= interval.To)
                    continue;

                var stepCounts = counts.GetOrAdd(pair.Key.Step.Value, () => new Dictionary<DateTime, int>());
                var hour = TimeIntervalUtils.HourStart(time);
                int count;
                stepCounts.TryGetValue(hour, out count);
                stepCounts[hour] = count + 1;
            }

            var result = new List<ProcessStepThroughput>();
            foreach (var stepCounts in counts)
            {
                foreach (var slot in slots)
                {
                    var values = slot.Value.Select(hour =>
                    {
                        int count;
                        stepCounts.Value.TryGetValue(hour, out count);
                        return (double)count;
                    }).ToList();

                    var mean = values.Average();
                    result.Add(new ProcessStepThroughput
                    {
                        Step = stepCounts.Key,
                        StepThroughputKey = slot.Key,
                        Mean = mean,
                        Deviation = Math.Sqrt(values.Sum(value => (value - mean) * (value - mean)) / values.Count)
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// The share of the transitions out of each step (in the history interval) that went to each
        /// next step; instances starting in the interval give the rows with no StepFrom.
        /// </summary>
        public IEnumerable<ProcessStepTransitionProbability> GetTransitionProbabilities(ProcessReaderParameters parameters, ProcessSimulationParameters simulationParameters)
        {
            var interval = simulationParameters.HistoryInterval;

            var transitions = new List<KeyValuePair<int?, int>>();
            foreach (var instance in GetInstances(parameters))
            {
                var first = instance.Steps.FirstOrDefault();
                if (first != null && first.Step.HasValue && first.Changed.HasValue && first.Changed.Value >= interval.From && first.Changed.Value < interval.To)
                    transitions.Add(new KeyValuePair<int?, int>(null, first.Step.Value));
            }
            foreach (var pair in GetTransitions(parameters))
            {
                var time = pair.Value.Changed.Value;
                if (time >= interval.From && time < interval.To)
                    transitions.Add(new KeyValuePair<int?, int>(pair.Key.Step.Value, pair.Value.Step.Value));
            }

            return transitions.GroupBy(item => item.Key)
                .SelectMany(fromGroup =>
                {
                    double total = fromGroup.Count();
                    return fromGroup.GroupBy(item => item.Value).Select(toGroup => new ProcessStepTransitionProbability
                    {
                        StepFrom = fromGroup.Key,
                        StepTo = toGroup.Key,
                        Probability = toGroup.Count() / total
                    });
                })
                .ToList();
        }

        /// <summary>
        /// The process's instance counts by MetricBreakdown interval: over HistoryMetricInterval from the
        /// process's instances and, when a save result is given, over SimulationInterval from the saved
        /// simulated instances (read on the given connection, where temporary tables live).
        /// </summary>
        public List<ProcessSimulationMetricItem> ReadSimulationMetrics(ProcessReaderParameters parameters, ProcessSimulationParameters simulationParameters,
            ProcessSimulationSaveResult saveResult = null, IDbConnection connection = null)
        {
            var history = GetInstances(parameters)
                .Where(item => item.Created.HasValue)
                .Select(item => Tuple.Create(item.Created.Value,
                    item.IsFinished.HasValue && item.IsFinished.Value && item.Changed.HasValue ? item.Changed.Value : (DateTime?)null))
                .ToList();

            var result = GetMetricItems(history, simulationParameters.HistoryMetricInterval, false, parameters, simulationParameters);
            if (saveResult != null)
                result.AddRange(GetMetricItems(ReadSavedInstances(parameters, saveResult, connection), simulationParameters.SimulationInterval, true,
                    parameters, simulationParameters));
            return result;
        }

        /// <summary>
        /// One item per breakdown interval of the given interval; instances are (created, finished or null).
        /// </summary>
        private static List<ProcessSimulationMetricItem> GetMetricItems(List<Tuple<DateTime, DateTime?>> instances, DateTimeInterval interval, bool isSimulated,
            ProcessReaderParameters parameters, ProcessSimulationParameters simulationParameters)
        {
            var result = new List<ProcessSimulationMetricItem>();
            var notCompletedInterval = simulationParameters.NotComplitedInterval;
            for (var start = interval.From.IntervalStart(simulationParameters.MetricBreakdown, parameters.Calendar); start < interval.To; )
            {
                var end = start.AddInterval(simulationParameters.MetricBreakdown);
                var inProgress = instances.Where(item => item.Item1 < end && (item.Item2 == null || item.Item2.Value >= end)).ToList();
                result.Add(new ProcessSimulationMetricItem
                {
                    Time = start,
                    IsSimulated = isSimulated,
                    Started = instances.Count(item => item.Item1 >= start && item.Item1 < end),
                    Finished = instances.Count(item => item.Item2 != null && item.Item2.Value >= start && item.Item2.Value < end),
                    InProgress = inProgress.Count,
                    NotCompleted = notCompletedInterval.IsNullOrEmpty() ? 0 : inProgress.Count(item => item.Item1 + notCompletedInterval <= end)
                });
                start = end;
            }
            return result;
        }

        /// <summary>
        /// (created, finished or null) of every instance in the saved simulation's process table.
        /// </summary>
        private List<Tuple<DateTime, DateTime?>> ReadSavedInstances(ProcessReaderParameters parameters, ProcessSimulationSaveResult saveResult, IDbConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            var information = parameters.SourceId.DeployInformation();
            var metadata = MetadataService.GetProcess(Project.Processes[parameters.ObjectId]);
            // Local temporary tables on SQL Server carry the # prefix, as the saver created them.
            var table = saveResult.IsTemporary && information.DatabaseType == EDatabaseType.MS_SQL_Server
                ? SqlLayerConstants.MsSqlLocalTempTablePrefix + saveResult.ProcessTableName
                : saveResult.ProcessTableName;
            var sql = string.Format("SELECT {0}, {1}, {2} FROM {3}", ConnectionManager.QuoteParam(metadata.Created.DbName, information),
                ConnectionManager.QuoteParam(metadata.Changed.DbName, information), ConnectionManager.QuoteParam(metadata.IsFinished.DbName, information),
                ConnectionManager.QuoteParam(table, information));

            var result = new List<Tuple<DateTime, DateTime?>>();
            using (var reader = SQLQueryExecutor.DirectExecuteReader(information, sql, connection, null))
            {
                while (reader.Read())
                {
                    if (reader.IsDBNull(0))
                        continue;
                    var finished = !reader.IsDBNull(2) && Convert.ToBoolean(reader.GetValue(2)) && !reader.IsDBNull(1);
                    result.Add(Tuple.Create(Convert.ToDateTime(reader.GetValue(0)), finished ? Convert.ToDateTime(reader.GetValue(1)) : (DateTime?)null));
                }
            }
            return result;
        }

        /// <summary>
        /// Consecutive step pairs (left step, reached step) of every instance, where both have a step
        /// number and the reached one a time.
        /// </summary>
        private IEnumerable<KeyValuePair<ProcessStepItem, ProcessStepItem>> GetTransitions(ProcessReaderParameters parameters)
        {
            foreach (var instance in GetInstances(parameters))
            {
                var steps = instance.Steps;
                for (var i = 1; i < steps.Count; i++)
                {
                    if (steps[i - 1].Step.HasValue && steps[i].Step.HasValue && steps[i].Changed.HasValue)
                        yield return new KeyValuePair<ProcessStepItem, ProcessStepItem>(steps[i - 1], steps[i]);
                }
            }
        }
    }
}
