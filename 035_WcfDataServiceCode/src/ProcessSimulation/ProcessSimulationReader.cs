using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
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
