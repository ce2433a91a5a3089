using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// The aging chart's reading, and the preparation of the service's parameters for this reader.
    /// </summary>
    public sealed partial class ProcessReader
    {
        /// <summary>
        /// Turns the item kind the service asks for into the one this reader reads: the charts'
        /// default kind reads instances with their steps, the grid of non-step series reads
        /// instances and the grid of step series reads steps. The reader's own kinds stay as
        /// they are.
        /// </summary>
        /// <param name="parameters">The parameters, changed in place.</param>
        public static void ModifyParameters(ProcessReaderParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            switch (parameters.ItemKind)
            {
                case ProcessItemKind.Default:
                    parameters.ItemKind = ProcessItemKind.InstancesWithSteps;
                    break;
                case ProcessItemKind.NonStepSeries:
                    parameters.ItemKind = ProcessItemKind.Instances;
                    break;
                case ProcessItemKind.StepSeries:
                    parameters.ItemKind = ProcessItemKind.Steps;
                    break;
            }
        }

        /// <summary>
        /// Gets the aging chart's values: for each bucket of the time drill-down within the
        /// parameters' interval, the instances open at the bucket's end (or now, when earlier),
        /// counted by age segment. The age runs from the entry into the current step when
        /// <see cref="ProcessReaderParameters.ActualStepFilter"/> is given (only instances standing
        /// in that step count), else from the instance's creation. A bucket with no open instance
        /// gives one item with no segment and value 0.
        /// </summary>
        /// <param name="parameters">Reading parameters (see <see cref="ProcessReaderParameters.IsValidAgingChart"/>).</param>
        /// <returns>The items, by bucket start and segment.</returns>
        public IReadOnlyList<ProcessAgingItem> GetAgingItems(ProcessReaderParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (!parameters.IsValidAgingChart())
                throw new ArgumentException("An aging chart needs one time drill-down and its thresholds.", nameof(parameters));

            var frequency = parameters.DrillDowns.Single(item => item.Key.IsTimed).Key.Frequency;
            var thresholds = parameters.Thresholds.ToList();
            var now = DateTime.Now;
            var interval = parameters.TimeInterval;

            // Every instance created before the interval's end, with its steps (no paging: the
            // buckets are counted here); those finished before its start are never open below.
            var read = new ProcessReaderParameters(parameters, itemKind: ProcessItemKind.InstancesWithSteps)
            {
                Paging = default(PagingOptions),
                TimeInterval = new DateTimeRange(null, interval.Right),
                IntervalMatching = IxbeDor.Insight.DataDefs.Components.EIntervalMatching.Intersected,
            };
            read.Properties.Append(ProcessMetadata.Step.Key, ProcessMetadata.Created.Key, ProcessMetadata.Changed.Key, ProcessMetadata.IsFinished.Key);

            List<ProcessInstanceItem> instances;
            using (Log.StartStopwatch("ReadInstancesWithSteps"))
            {
                instances = GetInstancesWithSteps(read).Where(item => item != null && item.Steps.Count > 0).ToList();
            }

            if (!instances.Any() && interval.Left == null)
                return Array.Empty<ProcessAgingItem>();

            var graph = ProcessGraph.Create(Project.Processes[parameters.ObjectId]);
            var from = interval.Left ?? instances.Min(item => CreationTime(item));
            var to = Comparers.Min(interval.Right ?? now, now);

            var result = new List<ProcessAgingItem>();
            for (DateTime start = from.IntervalStart(frequency, parameters.Calendar), next; start < to; start = next)
            {
                next = start.AddInterval(frequency, 1);
                if (next <= start)
                    throw new ArgumentException($"The time drill-down's frequency {frequency} gives no buckets.", nameof(parameters));

                // The state at the bucket's end; the interval and now cut it.
                var end = Comparers.Min(next, to);
                var counts = new int[thresholds.Count + 1];

                foreach (var instance in instances)
                {
                    var since = AgingStart(graph, instance, end, parameters.ActualStepFilter);
                    if (since == null)
                        continue;

                    var segment = thresholds.Count(threshold => since.Value + threshold <= end);
                    counts[segment]++;
                }

                if (counts.All(count => count == 0))
                {
                    result.Add(new ProcessAgingItem(start, null, 0));
                    continue;
                }

                result.AddRange(counts.Select((count, segment) => new { count, segment })
                    .Where(item => item.count > 0)
                    .Select(item => new ProcessAgingItem(start, item.segment, item.count)));
            }

            return result.AsReadOnly();
        }

        private static DateTime CreationTime(ProcessInstanceItem instance)
        {
            return instance.Created.HasValue ? instance.Created.Value : instance.Steps[0].Changed.Value;
        }

        /// <summary>
        /// The time the instance's age runs from at the given moment, or null when it is not open
        /// then (not created yet, finished, or standing in another step than the one asked for).
        /// </summary>
        private static DateTime? AgingStart(ProcessGraph graph, ProcessInstanceItem instance, DateTime moment, int? step)
        {
            var reached = instance.Steps.Where(item => item.Changed.HasValue && item.Changed.Value <= moment).ToList();
            if (reached.Count == 0 || CreationTime(instance) > moment)
                return null;

            // A finished instance is closed from its last change on.
            var finished = instance.IsFinished.HasValue && instance.IsFinished.Value;
            if (finished && reached.Count == instance.Steps.Count)
                return null;

            if (step == null)
                return CreationTime(instance);

            var current = graph.CurrentStep(reached, item => item.Step.Value);
            if (!current.HasValue || current.Value.Step.Value != step.Value)
                return null;

            return current.Value.Changed.Value;
        }
    }
}
